// STAND-IN, not the real services. Facebook Graph /me, Zalo /me, the SMS brand-name gateway
// (/api/SendSms) and Google Identity Toolkit (sendVerificationCode, verifyPhoneNumber) can't be
// reached here; this serves all four on 127.0.0.1 and answers from what it is sent: a profile per
// access token it was given (an error for an unknown one), every SMS it is asked to send kept for
// the caller to read, and the code of each phone verification session.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Garvilor.User.Stubs
{
    public class OutsideServicesStub : IAsyncDisposable
    {
        private const string IdentityToolkit = "/identitytoolkit/v3/relyingparty";
        private readonly WebApplication _app;

        public string BaseUrl => _app.Urls.First();
        public string FacebookUrl => BaseUrl + "/facebook";
        public string ZaloUrl => BaseUrl + "/zalo/";
        // Access token -> the profile /me answers with.
        public ConcurrentDictionary<string, object> FacebookProfiles { get; } = new();
        public ConcurrentDictionary<string, object> ZaloProfiles { get; } = new();
        public ConcurrentQueue<(string Phone, string Message)> SentSms { get; } = new();
        // Session info -> the phone and the code sent to it.
        public ConcurrentDictionary<string, (string Phone, string Code)> VerificationSessions { get; } = new();
        private readonly ConcurrentDictionary<string, string> _verifiedPhones = new();

        private OutsideServicesStub(WebApplication app)
        {
            _app = app;
            app.MapGet("/facebook/me", (string access_token) => FacebookProfiles.TryGetValue(access_token ?? "", out var profile)
                ? Results.Json(profile)
                : Results.Json(new { error = new { message = "Invalid OAuth access token." } }, statusCode: 400));
            app.MapGet("/zalo/me", (string access_token) => ZaloProfiles.TryGetValue(access_token ?? "", out var profile)
                ? Results.Json(profile)
                : Results.Json(new { error = 452, message = "Access token is invalid or has expired." }));
            app.MapGet("/api/SendSms", (string phoneNumber, string message) =>
            {
                SentSms.Enqueue((phoneNumber, message));
                return Results.Json(new { SmsPerMessage = (message.Length + 159) / 160, Code = 106, Message = "Sent" });
            });
            app.MapPost(IdentityToolkit + "/sendVerificationCode", (SendVerificationCodeInput input) =>
            {
                var sessionInfo = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                VerificationSessions[sessionInfo] = (input.PhoneNumber, RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"));
                return Results.Json(new { sessionInfo });
            });
            app.MapPost(IdentityToolkit + "/verifyPhoneNumber", (VerifyPhoneNumberInput input) =>
            {
                if (input.SessionInfo == null || !VerificationSessions.TryGetValue(input.SessionInfo, out var session) || session.Code != input.Code)
                {
                    return Results.Json(new { error = new { code = 400, message = "INVALID_CODE" } }, statusCode: 400);
                }
                VerificationSessions.TryRemove(input.SessionInfo, out _);
                var isNewUser = !_verifiedPhones.ContainsKey(session.Phone);
                var localId = _verifiedPhones.GetOrAdd(session.Phone, _ => Guid.NewGuid().ToString("N"));
                return Results.Json(new
                {
                    idToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
                    refreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
                    expiresIn = "3600",
                    localId,
                    isNewUser,
                    phoneNumber = session.Phone
                });
            });
        }

        public static async Task<OutsideServicesStub> StartAsync()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var stub = new OutsideServicesStub(builder.Build());
            await stub._app.StartAsync();
            return stub;
        }

        public ValueTask DisposeAsync() => _app.DisposeAsync();

        private record SendVerificationCodeInput(string PhoneNumber);

        private record VerifyPhoneNumberInput(string SessionInfo, string Code);
    }
}
