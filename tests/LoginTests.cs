/*
 * Drives the login paths of IUsersService (password, Facebook, Zalo, Google and SMS one-time
 * codes) and GoogleServiceProxy. The outside services are served by an OutsideServicesStub on a
 * loopback port, one per test. InitializeAsync starts it and points the Facebook, Zalo and SMS
 * settings at it, and DisposeAsync stops it. Tests fill the stub's profile maps before calling the
 * service, then read SentSms or VerificationSessions to learn the code that was sent.
 */
using Garvilor.User.Base;
using Garvilor.User.Base.Utils;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service;
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Interface;
using Garvilor.User.Stubs;
using Google.Apis.Auth;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Garvilor.User.Tests
{
    public class LoginTests : TestBase, IAsyncLifetime
    {
        private OutsideServicesStub _stub;

        private IUsersService Users => Get<IUsersService>();

        public async Task InitializeAsync()
        {
            // xUnit runs the TestBase constructor before InitializeAsync. This map therefore takes
            // the place of the one TestBase set, and it is the map the service reads for the rest
            // of the test.
            _stub = await OutsideServicesStub.StartAsync();
            AppSettingsUtil.SetAppSettings(new Dictionary<string, string>
            {
                [Constants.APPSETTINGS_EXTERNAL_FACEBOOK_API_URL] = _stub.FacebookUrl,
                [Constants.APPSETTINGS_EXTERNAL_ZALO_API_URL] = _stub.ZaloUrl,
                [Constants.APPSETTINGS_SMS_BASE_URL] = _stub.BaseUrl,
                [Constants.APPSETTINGS_SMS_BRANDNAME] = "GARVILOR",
                [Constants.APPSETTINGS_SMS_USERNAME] = "garvilor",
                [Constants.APPSETTINGS_SMS_PASSWORD] = "secret",
                [Constants.APPSETTINGS_SMS_OTP_TEMPLATE] = "Ma OTP Garvilor: ##OTP##"
            });
        }

        public async Task DisposeAsync() => await _stub.DisposeAsync();

        /// <summary>
        /// ReadJwtToken only parses the token and does not check its signature, which is enough for
        /// reading claims.
        /// </summary>
        private static JwtSecurityToken ReadToken(string token) => new JwtSecurityTokenHandler().ReadJwtToken(token);

        [Fact]
        public async Task Login_ByUserNameOrPhone_IssuesAJwtAndSavesTheDevice()
        {
            var user = CreateUser("an", "+84912345678");
            // The "role" claim on the token comes from this role membership.
            await Get<UserManager<ApplicationUser>>().AddToRoleAsync(user, "Basic");

            // " AN " still finds the user "an", and the local form "0912345678" finds the stored
            // "+84912345678". CompanyId 3 ends up as the "cid" claim.
            var byName = await Users.Login(new UserLoginModel { UserName = " AN ", Password = "Pass@word1", CompanyId = 3, ApplicationId = 2, DeviceToken = "device" });
            var byPhone = await Users.Login(new UserLoginModel { UserName = "0912345678", Password = "Pass@word1" });

            var jwt = ReadToken(((UserTokenResponse)byName.Data).access_token);
            // The expected issuer matches the scheme and host that SignIn put on the current
            // request.
            Assert.Equal("https://localhost", jwt.Issuer);
            Assert.Equal(user.Id.ToString(), jwt.Claims.Single(x => x.Type == "id").Value);
            Assert.Equal(("3", "Basic", "garvilor.app"), (jwt.Claims.Single(x => x.Type == "cid").Value, jwt.Claims.Single(x => x.Type == "role").Value, jwt.Claims.Single(x => x.Type == "client_id").Value));
            Assert.Equal(HttpStatusCode.OK, byPhone.StatusCode);
            // Only the user-name login sent a device token, so there is exactly one row, and it
            // holds ApplicationId 2.
            Assert.Equal((2, "device"), Context.DeviceTokens.Select(x => ValueTuple.Create(x.ApplicationId, x.Token)).Single());

            Assert.Equal("Mật khẩu đăng nhập không đúng.", (await Users.Login(new UserLoginModel { UserName = "an", Password = "wrong" })).Message);
            Assert.Equal(HttpStatusCode.NotFound, (await Users.Login(new UserLoginModel { UserName = "nobody", Password = "x" })).StatusCode);
            Users.InActive(user.Id);
            // After InActive, even the right password gets the not-found-or-not-activated message.
            Assert.Equal("Tài khoản không tồn tại hoặc chưa được kích hoạt.", (await Users.Login(new UserLoginModel { UserName = "an", Password = "Pass@word1" })).Message);
        }

        [Fact]
        public async Task FacebookAndZalo_CreateOrUpdateTheUserAndReturnAToken()
        {
            _stub.FacebookProfiles["fb-token"] = new { id = "fb-1", first_name = "An", last_name = "Nguyễn", picture = new { data = new { url = "https://img/fb.png" } } };
            _stub.ZaloProfiles["zalo-token"] = new { id = "zl-1", name = "Trần Bình", birthday = "25/12/1990", gender = "male", picture = new { data = new { url = "https://img/zl.png" } } };
            var login = new UserExternalLoginRequestModel { Token = "fb-token", CompanyId = 1, ApplicationId = 1 };

            var facebook = (UserViewModel)(await Users.FacebookLoginAsync(login)).Data;
            // A second login with the same Facebook token updates the existing user instead of
            // adding one, which is why only two users exist afterwards.
            await Users.FacebookLoginAsync(login);
            login.Token = "zalo-token";
            var zalo = (UserViewModel)(await Users.ZaloLoginAsync(login)).Data;

            // FullName is built as last_name, a space, then first_name: "Nguyễn" + " " + "An".
            Assert.Equal(("Nguyễn An", "https://img/fb.png"), (facebook.FullName, facebook.Avatar));
            Assert.Equal((facebook.Id, "Basic"), (ReadToken(facebook.Token).Claims.Single(x => x.Type == "id").Value, ReadToken(facebook.Token).Claims.Single(x => x.Type == "role").Value));
            // The Zalo birthday "25/12/1990" is read day first, giving year 1990 and month 12.
            // Gender "male" is stored as 1.
            Assert.Equal(("Trần Bình", 1990, 12, (short)1), (zalo.FullName, zalo.BirthDay.Year, zalo.BirthDay.Month, zalo.Gender));
            var users = Context.ApplicationUsers.ToList();
            Assert.Equal(2, users.Count);
            Assert.True(await Get<UserManager<ApplicationUser>>().IsInRoleAsync(users.Single(x => x.FaceBookId == "fb-1"), "Basic"));

            Users.InActive(users.Single(x => x.ZaloId == "zl-1").Id);
            var locked = await Users.ZaloLoginAsync(login);
            // An inactive Zalo user gets NotFound with no user data, even though the token is
            // valid.
            Assert.Equal((HttpStatusCode.NotFound, null), (locked.StatusCode, locked.Data));

            login.Token = "unknown";
            Assert.Equal(HttpStatusCode.FailedDependency, (await Users.FacebookLoginAsync(login)).StatusCode);
            var expired = await Users.ZaloLoginAsync(login);
            // For the unknown token, Facebook answers 400 while Zalo answers 200 with error 452.
            // The service turns both into FailedDependency, and Zalo also gets the expired-session
            // message.
            Assert.Equal((HttpStatusCode.FailedDependency, "Phiên đăng nhập hết hiệu lực. Vui lòng đăng nhập lại."), (expired.StatusCode, expired.Message));
        }

        [Fact]
        public async Task GoogleLogin_RefusesAnInvalidToken()
        {
            // The Google token is validated with Google.Apis.Auth, and a malformed one throws
            // instead of returning a response.
            await Assert.ThrowsAsync<InvalidJwtException>(() => Users.GoogleLoginAsync(new UserExternalLoginRequestModel { Token = "not-a-jwt" }));
        }

        [Fact]
        public async Task SMSOTP_VerifiedTokenResetsThePassword()
        {
            CreateUser("an", "+84912345678");
            Assert.Equal(HttpStatusCode.OK, (await Users.SendSMSOTP(new UserSMSOTPModel { PhoneNumber = "0912345678" })).StatusCode);
            var sms = Assert.Single(_stub.SentSms);
            // The ##OTP## placeholder in the template is replaced by six digits, which the regex
            // pulls out of the message.
            var otp = Regex.Match(sms.Message, @"^Ma OTP Garvilor: (\d{6})$").Groups[1].Value;
            Assert.Equal("0912345678", sms.Phone);

            // The wrong code is picked so that it always differs from the real one.
            Assert.Equal(HttpStatusCode.BadRequest, Users.VerifyOTP(new UserIdTokenInput { PhoneNumber = "0912345678", OTP = otp == "000000" ? "111111" : "000000" }).StatusCode);
            var token = (string)Users.VerifyOTP(new UserIdTokenInput { PhoneNumber = "0912345678", OTP = otp }).Data;
            // Reusing a code that was already verified is refused.
            Assert.Equal(HttpStatusCode.BadRequest, Users.VerifyOTP(new UserIdTokenInput { PhoneNumber = "0912345678", OTP = otp }).StatusCode);

            var bad = new UserForgetPasswordModel { PhoneNumber = "0912345678", Token = "0912345678.forged", Password = "New@Pass1" };
            // A token that merely starts with the phone number is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await Users.ForgotPassword(bad)).StatusCode);
            var reset = await Users.ForgotPassword(new UserForgetPasswordModel { PhoneNumber = "0912345678", Token = token, Password = "New@Pass1" });
            Assert.Equal("Đổi mật khẩu thành công", reset.Message);
            Assert.Equal(HttpStatusCode.OK, (await Users.Login(new UserLoginModel { UserName = "an", Password = "New@Pass1" })).StatusCode);
            // After the reset, the old password no longer logs in.
            Assert.Equal(HttpStatusCode.NotFound, (await Users.Login(new UserLoginModel { UserName = "an", Password = "Pass@word1" })).StatusCode);
        }

        [Fact]
        public async Task SMSOTP_ExpiredOTPOrMissingGatewaySettingsAreRefused()
        {
            await Users.SendSMSOTP(new UserSMSOTPModel { PhoneNumber = "0912345678" });
            // No user exists for this number, yet SendSMSOTP still writes one SMSOTP row.
            var row = Context.SMSOTP.Single();
            // Moving the expiry ten minutes earlier makes even the correct code fail.
            row.OTPExpiredOn = row.OTPExpiredOn.AddMinutes(-10);
            Context.SaveChanges();
            Assert.Equal(HttpStatusCode.BadRequest, Users.VerifyOTP(new UserIdTokenInput { PhoneNumber = "0912345678", OTP = row.OTP }).StatusCode);

            AppSettingsUtil.SetAppSettings(new Dictionary<string, string>());
            Assert.Equal(HttpStatusCode.BadRequest, (await Users.SendSMSOTP(new UserSMSOTPModel { PhoneNumber = "0912345678" })).StatusCode);
            // With the gateway settings cleared, the send is refused before any request reaches
            // the gateway, so SentSms still holds only the first message.
            Assert.Single(_stub.SentSms);
        }

        [Fact]
        public async Task GoogleServiceProxy_SendsAndVerifiesThePhoneCode()
        {
            using var proxy = new GoogleServiceProxy("api-key", _stub.BaseUrl);

            var session = await proxy.SendVerificationCode(new GoogleServiceProxy.SendVerificationCodeInput { PhoneNumber = "+84912345678" });
            var code = _stub.VerificationSessions[session.SessionInfo].Code;
            // A wrong code makes the stub answer 400, and the proxy returns a result with a null
            // IdToken instead of throwing. The session is removed only on success, so the right
            // code still works afterwards.
            var wrong = await proxy.VerifyPhoneNumber(new GoogleServiceProxy.VerifyPhoneNumberInput { SessionInfo = session.SessionInfo, Code = code == "000000" ? "111111" : "000000" });
            var verified = await proxy.VerifyPhoneNumber(new GoogleServiceProxy.VerifyPhoneNumberInput { SessionInfo = session.SessionInfo, Code = code });

            Assert.Null(wrong.IdToken);
            Assert.Equal("+84912345678", verified.PhoneNumber);
            // IsNewUser is true because this phone had not been verified before in this stub.
            Assert.True(verified.IsNewUser);
            Assert.NotEmpty(verified.IdToken);
        }
    }
}
