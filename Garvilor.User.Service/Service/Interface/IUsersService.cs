/*
 * Contract of the user service, covering account reads and existence checks, profile updates and
 * uploads, Google, Facebook and Zalo login, clinic counters, contacts, device tokens, password and
 * OTP flows, and issuing client tokens. Most members return a GarvilorActionResult;
 * GetUserByPhoneNumber returns the entity, the entity-taking upload overload and both
 * SaveDeviceToken overloads return nothing, and IssueClientJwtToken returns the token body
 * directly.
 */
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service.ActionResult;
using Garvilor.User.Service.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garvilor.User.Service.Service.Interface
{
    public interface IUsersService
    {
        GarvilorActionResult InActive(int id);
        GarvilorActionResult Delete(int id);
        GarvilorActionResult GetUser(int id);
        GarvilorActionResult GetUsers(List<int> userIds);
        GarvilorActionResult GetUsers();
        GarvilorActionResult Update(int userId, UserUpdateModel model);
        GarvilorActionResult IsExistsUserName(string userName);
        GarvilorActionResult IsExistsEmail(string email);
        GarvilorActionResult IsExistsPhoneNumber(string phoneNumber);
        GarvilorActionResult GetUserBasicByPhoneNumber(string phoneNumber);
        GarvilorActionResult GetUserBasicById(int id);
        ApplicationUser GetUserByPhoneNumber(string phoneNumber);
        GarvilorActionResult UploadAvarta(UserUploadAvatarModel model);
        GarvilorActionResult UploadPersonalCard(UserUploadPersonalCardModel model);
        /// <summary>
        /// Overload that works on a user the caller already holds and returns nothing.
        /// </summary>
        void UploadPersonalCard(ApplicationUser user, UserUploadPersonalCardModel model);
        Task<GarvilorActionResult> GoogleLoginAsync(UserExternalLoginRequestModel loginModel);
        Task<GarvilorActionResult> FacebookLoginAsync(UserExternalLoginRequestModel loginModel);
        Task<GarvilorActionResult> ZaloLoginAsync(UserExternalLoginRequestModel loginModel);
        GarvilorActionResult GetClinics(ClinicRequestModel model);
        GarvilorActionResult UpdateTotalView(int clinicId, short value);
        GarvilorActionResult UpdateTotalLike(int clinicId, short value);
        GarvilorActionResult UpdateTotalShare(int clinicId, short value);
        GarvilorActionResult AddContact(ContactRegisterModel model);
        GarvilorActionResult UpdateContact(int contactId, ContactModelBase model);
        GarvilorActionResult GetContact(string barcode);
        GarvilorActionResult GetContact(int id);
        GarvilorActionResult DeleteContact(int id);
        GarvilorActionResult GetMyContact();
        GarvilorActionResult GetContacts(string name);
        /// <summary>
        /// One overload takes the user and application ids directly; the other takes a request
        /// model with the device token, app id and active flag.
        /// </summary>
        void SaveDeviceToken(int userId, int applicationId, string token);
        void SaveDeviceToken(CreateDeviceTokenInput model);
        /// <summary>
        /// On success Data holds a UserTokenResponse, as the example's cast expects.
        /// </summary>
        Task<GarvilorActionResult> Login(UserLoginModel model);
        Task<GarvilorActionResult> ForgotPassword(UserForgetPasswordModel model);
        Task<GarvilorActionResult> SendSMSOTP(UserSMSOTPModel model);
        GarvilorActionResult VerifyOTP(UserIdTokenInput model);
        Task<UserTokenResponse> IssueClientJwtToken(ApplicationUser user, int companyId, int application);
    }
}
