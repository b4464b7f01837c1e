namespace Garvilor.User.Infrastructure.Config
{
    public static class IdentityServerConfig
    {
        /// <summary>
        /// The client id put in the tokens that UsersService issues.
        /// </summary>
        public const string GARVILOR_SCOPE_DEFAULT = "garvilor.app";
    }
}
