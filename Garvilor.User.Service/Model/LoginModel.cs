/*
 * Inputs and outputs of the login flows: password login, external-provider token login, the
 * OAuth-style token response, a Zalo profile body, OTP request and check, and password reset.
 */
namespace Garvilor.User.Service.Model
{
    public class UserLoginModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public int CompanyId { get; set; }
        public int ApplicationId { get; set; }
        public string DeviceToken { get; set; }
    }

    public class UserExternalLoginRequestModel
    {
        public string Token { get; set; }
        public int CompanyId { get; set; }
        public int ApplicationId { get; set; }
    }

    public class UserTokenResponse
    {
        /// <summary>
        /// Lower-case names give the OAuth 2.0 token response fields exactly as written; expires_in
        /// counts seconds.
        /// </summary>
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
    }

    /// <summary>
    /// Lower-case members match the profile JSON, where the picture url sits at picture.data.url.
    /// </summary>
    public class UserLoginZaloResponseModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string birthday { get; set; }
        public string gender { get; set; }
        public ZaloPicture picture { get; set; }

        public class ZaloPicture
        {
            public ZaloPictureData data { get; set; }
        }

        public class ZaloPictureData
        {
            public string url { get; set; }
        }
    }

    public class UserSMSOTPModel
    {
        public string PhoneNumber { get; set; }
    }

    public class UserIdTokenInput
    {
        public string PhoneNumber { get; set; }
        public string OTP { get; set; }
    }

    public class UserForgetPasswordModel
    {
        public string PhoneNumber { get; set; }
        public string Token { get; set; }
        public string Password { get; set; }
    }
}
