/*
 * Sends an SMS through a brand-name gateway with a single GET request. The query string carries
 * the login, credentials, brand name, recipient, a caller-supplied message id and the URL-encoded
 * text. The base class puts PrefixUrl in front of the path, and this class's DeserializeResponse
 * reads the body directly as the requested type.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;
using static Garvilor.User.Service.GoogleServiceProxy;

namespace Garvilor.User.Service
{
    public class SMSBrandNameServiceProxy : ServiceProxyBase
    {
        private readonly string _userName;
        private readonly string _password;
        private readonly string _brandName;

        public SMSBrandNameServiceProxy(string userName, string password, string brandName, string baseUrl = "https://api.abenla.com") : base(baseUrl)
        {
            _userName = userName;
            _password = password;
            _brandName = brandName;
        }

        /// <summary>
        /// The result type is object, so Newtonsoft returns a JSON token rather than a typed
        /// result.
        /// </summary>
        public async Task<object> SendCode(string phoneNumber, Guid messageId, string message)
        {
            // Only the message text is encoded; the phone number and other values enter the query
            // string as given and must already be URL-safe.
            message = WebUtility.UrlEncode(message);
            return await GetAsync<object>($"/SendSms?loginName={_userName}&sign={_password}&serviceTypeId=30&brandName={_brandName}&phoneNumber={phoneNumber}&smsGuid={messageId}&message={message}");
        }

        protected override JsonResult<TResult> DeserializeResponse<TResult>(string body)
        {
            return new JsonResult<TResult>(JsonConvert.DeserializeObject<TResult>(body));
        }

        protected override string PrefixUrl { get; set; } = "/api";

        public class SMSSendMessageResult
        {
            public int SmsPerMessage { get; set; }
            public int Code { get; set; }
            public string Message { get; set; }
        }
    }
}
