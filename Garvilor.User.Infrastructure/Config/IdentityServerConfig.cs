namespace Garvilor.User.Infrastructure.Config
{
    public static class IdentityServerConfig
    {
        /// <summary>
        /// The scope of the tokens that UsersService issues, also their client id and audience.
        /// </summary>
        public const string GARVILOR_SCOPE_DEFAULT = "garvilor.app";
    }
}
