/*
 * Wraps the Identity Toolkit phone sign-in calls. SendVerificationCode posts a phone number and
 * reCAPTCHA token and gets back a session string. VerifyPhoneNumber posts that session string with
 * the received code to obtain the user's tokens. Both go through the base class's PostAsync, which
 * prefixes each path with PrefixUrl and sends the input as JSON, with the API key passed in the
 * query string.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Garvilor.User.Service
{
    public class GoogleServiceProxy : ServiceProxyBase
    {
        private readonly string _apiKey;

        public GoogleServiceProxy(string apiKey, string baseUrl = "https://www.googleapis.com") : base(baseUrl)
        {
            _apiKey = apiKey;
        }

        public async Task<SendVerificationCodeResult> SendVerificationCode(SendVerificationCodeInput model)
        {
            // The base class throws UnauthorizedAccessException on a 401, so callers get either a
            // result or an exception for that status.
            return await PostAsync<SendVerificationCodeResult>($"/sendVerificationCode?key=" + _apiKey, model);
        }

        public async Task<VerifyPhoneNumberResult> VerifyPhoneNumber(VerifyPhoneNumberInput model)
        {
            return await PostAsync<VerifyPhoneNumberResult>($"/verifyPhoneNumber?key=" + _apiKey, model);
        }

        /// <summary>
        /// The body is read as the payload itself rather than as a JsonResult envelope, and the
        /// wrapper keeps the constructor defaults of success true and a null message.
        /// </summary>
        protected override JsonResult<TResult> DeserializeResponse<TResult>(string body)
        {
            return new JsonResult<TResult>(JsonConvert.DeserializeObject<TResult>(body));
        }

        /// <summary>
        /// The base class concatenates this with each relative path, giving PrefixUrl +
        /// "/sendVerificationCode?key=..." for the first call.
        /// </summary>
        protected override string PrefixUrl { get; set; } = "/identitytoolkit/v3/relyingparty";

        /// <summary>
        /// Serialized by Newtonsoft with default settings, so property names are sent exactly as
        /// written here.
        /// </summary>
        public class SendVerificationCodeInput
        {
            public string PhoneNumber { get; set; }
            public string RecaptchaToken { get; set; }
        }

        public class SendVerificationCodeResult
        {
            public string SessionInfo { get; set; }
        }

        public class VerifyPhoneNumberInput
        {
            public string SessionInfo { get; set; }
            public string Code { get; set; }
        }

        /// <summary>
        /// Newtonsoft matches JSON keys to these properties case-insensitively, so camelCase keys
        /// in the response still fill them.
        /// </summary>
        public class VerifyPhoneNumberResult
        {
            public string IdToken { get; set; }
            public string RefreshToken { get; set; }
            public string ExpiresIn { get; set; }
            public string LocalId { get; set; }
            public bool IsNewUser { get; set; }
            public string PhoneNumber { get; set; }
        }
    }
}
