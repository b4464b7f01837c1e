/*
 * Implements the user-account side of the service over the shared Entity Framework context:
 * lookups, profile edits, deactivation and anonymising removal, password and social logins, SMS
 * one-time codes, per-user contacts, clinic counters and device tokens. Most public methods read
 * or change rows through `_context` and return a `GarvilorActionResult` that carries a status, a
 * message and data. The login paths resolve or create an `ApplicationUser`, then call
 * `IssueClientJwtToken` for a seven-day bearer token and then `SaveDeviceToken`, in that order.
 * Password reset depends on an earlier `SendSMSOTP` and `VerifyOTP` for the same phone, because
 * `ForgotPassword` checks an id token against the stored SMSOTP row.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Google.Apis.Auth;
using Google.Apis.Auth.OAuth2;
using IdentityServer4;
using IdentityServer4.Configuration;
using IdentityServer4.Extensions;
using IdentityServer4.Models;
using IdentityServer4.Services;
using IdentityServer4.Stores;
using IdentityServer4.Test;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using Garvilor.User.Base;
using Garvilor.User.Base.Utils;
using Garvilor.User.Infrastructure.Config;
using Garvilor.User.Infrastructure.Data;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service.ActionResult;
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Base;
using Garvilor.User.Service.Service.Interface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace Garvilor.User.Service.Service
{
    /// <summary>
    /// Inherits `_context` and `_mapper` from `ServiceBase`. Many methods act on "the current user"
    /// through `UserUtils.GetUserId()` and not through a parameter.
    /// </summary>
    public class UsersService : ServiceBase, IUsersService
    {
        /// <summary>
        /// HTTP helper used only by the Facebook and Zalo logins to call their profile endpoints
        /// with the client's access token.
        /// </summary>
        private readonly Garvilor.User.Base.RequestProvider.IRequestProvider _requestProvider;

        /// <summary>
        /// ASP.NET Identity manager, used for password checks, security stamps, roles and password
        /// resets. These calls persist through the same store as `_context`.
        /// </summary>
        private readonly UserManager<ApplicationUser> _userManager;

        /// <summary>
        /// IdentityServer helper that signs the client JWTs built in `IssueClientJwtToken`.
        /// </summary>
        private readonly IdentityServerTools _tools;

        /// <summary>
        /// Context and mapper go to the base class. The other three dependencies are stored for the
        /// login, identity and external-provider methods.
        /// </summary>
        public UsersService(GarvilorContext context,
            IMapper mapper,
            UserManager<ApplicationUser> userManager,
            IdentityServerTools tools,
            Garvilor.User.Base.RequestProvider.IRequestProvider requestProvider) : base(context, mapper)
        {
            _userManager = userManager;
            _tools = tools;
            _requestProvider = requestProvider;
        }
        /// <summary>
        /// Suspends an account without erasing data. It returns NotFound for an unknown id and Gone
        /// for an already removed account. It does not fail on an account that is already
        /// suspended, and in that case it makes no change.
        /// </summary>
        public GarvilorActionResult InActive(int id)
        {
            var actionResult = new GarvilorActionResult();
            // `Find` looks in the tracked entities first and then the database. The entity it
            // returns is tracked, so the later `SaveChanges` persists the flags set by
            // `UpdateInActive`.
            var user = _context.ApplicationUsers.Find(id);
            if (user == null)
            {
                actionResult = GarvilorActionResultUtil.NotFound();
                return actionResult;
            }
            // The removal check comes before the suspension check, because `Delete` also sets
            // InActive. A removed account therefore reports Gone and not merely "already
            // suspended".
            if (user.IsGDPRRemoved)
            {
                actionResult.StatusCode = HttpStatusCode.Gone;
                actionResult.Message = "Thực hiện không thành công: Tài khoản đã bị hủy trước đó.";
                return actionResult;
            }
            // Returns early with the default status and only a message, so a repeated call does
            // not overwrite InActiveOn.
            if (user.InActive)
            {
                actionResult.Message = "Tài khoản đã được chuyển trạng thái tạm khóa.";
                return actionResult;
            }
            // `UpdateInActive` only sets fields. The `SaveChanges` on the next line is what stores
            // them.
            UpdateInActive(user);
            _context.SaveChanges();
            actionResult.Message = "Thực hiện thành công.";
            return actionResult;
        }

        /// <summary>
        /// Anonymises an account in place instead of deleting the row. Personal fields are
        /// overwritten, the GDPR flag is set and the account is suspended, so rows that reference
        /// the user id stay valid.
        /// </summary>
        public GarvilorActionResult Delete(int id)
        {
            var actionResult = new GarvilorActionResult();
            var user = _context.ApplicationUsers.Find(id);
            if (user == null)
            {
                actionResult = GarvilorActionResultUtil.NotFound();
                return actionResult;
            }
            // A PasswordHash of "**" is the marker this method writes below. Finding it means the
            // account was already anonymised, so the call returns early with only a message. It
            // does not check IsGDPRRemoved.
            if (user.PasswordHash == "**")
            {
                actionResult.Message = "Tài khoản đã được xóa.";
                return actionResult;
            }

            // Email, name, phone and password hash get the "**" placeholder, while the optional
            // fields below are emptied. Overwriting PasswordHash means `CheckPasswordAsync` can no
            // longer match any password for this user.
            user.Email = "**";
            user.NormalizedEmail = "**";
            user.FullName = "**";
            user.PhoneNumber = "**";
            user.PasswordHash = "**";
            // Uploaded image URLs, identity numbers and social ids are cleared. Clearing
            // FaceBookId and ZaloId stops the social logins from finding this row again.
            user.Avatar = string.Empty;
            user.Address = string.Empty;
            user.Barcode = string.Empty;
            user.IDBack = string.Empty;
            user.IDFront = string.Empty;
            user.PersonalNumber = string.Empty;
            user.FaceBookId = string.Empty;
            user.ZaloId = string.Empty;
            // Sets the flag that `InActive`, `GetUsers(List<int>)` and `Login` check to exclude
            // removed accounts.
            user.IsGDPRRemoved = true;
            UpdateInActive(user);
            _context.SaveChanges();
            actionResult.Message = "Thực hiện thành công.";
            return actionResult;
        }
        /// <summary>
        /// Returns one user's full profile, or null Data when the id does not exist. No status is
        /// set in either case.
        /// </summary>
        public GarvilorActionResult GetUser(int id)
        {
            // The `Select` projection runs in SQL, so Ward, District and Province names come from
            // joins on the navigation objects. A null BirthDay is reported as `DateTime.MinValue`
            // because the view model field is not nullable.
            var user = _context.ApplicationUsers.Where(x => x.Id == id).Select(x => new UserViewModel
            {
                Id = x.Id.ToString(),
                UserName = x.UserName,
                FullName = x.FullName,
                Email = x.Email,
                PhoneNumber = x.PhoneNumber,
                Address = x.Address,
                WardId = x.Ward,
                Ward = x.WardObject.Name,
                DistrictId = x.District,
                District = x.DistrictObject.Name,
                ProvinceId = x.Province,
                Province = x.ProvinceObject.Name,
                National = x.National,
                BirthDay = x.BirthDay == null ? DateTime.MinValue : x.BirthDay.Value,
                Gender = x.Gender,
                Avatar = x.Avatar,
                PersonalNumber = x.PersonalNumber,
                Barcode = x.Barcode,
                IDFront = x.IDFront,
                IDBack = x.IDBack,
                Rating = x.Rating,
                NotifyUnread = x.NotifyUnread,
                IsEmployee = x.IsEmployee,
                UserType = x.UserType,
                Specialist = x.Specialist,
                TotalView = x.TotalView,
                TotalLike = x.TotalLike,
                TotalShare = x.TotalShare,
            })
                .FirstOrDefault();

            // No check for inactive or removed accounts is made here, unlike the list lookup
            // below.
            var result = new GarvilorActionResult
            {
                Data = user
            };

            return result;
        }

        /// <summary>
        /// Batch lookup of basic profiles. A null or empty id list is rejected with BadRequest
        /// before any query runs.
        /// </summary>
        public GarvilorActionResult GetUsers(List<int> userIds)
        {
            if (userIds == null || userIds.Count == 0)
            {
                return GarvilorActionResultUtil.BadRequest();
            }
            // `Contains` on the list becomes an SQL IN clause. Suspended or removed users are left
            // out silently, so the result can be shorter than `userIds`. For example, ids [1, 2,
            // 3] where 2 is suspended return two entries.
            var users = _context.ApplicationUsers.Where(x => userIds.Contains(x.Id) && !(x.InActive || x.IsGDPRRemoved))
                .AsNoTracking()
                .ToList();

            var result = new GarvilorActionResult
            {
                Data = _mapper.Map<List<UserBasicViewModel>>(users)
            };

            return result;
        }

        /// <summary>
        /// Returns every user, including suspended and removed ones, mapped to the full view model.
        /// </summary>
        public GarvilorActionResult GetUsers()
        {

            // The whole table is loaded untracked before mapping, because only a read is needed.
            var users = _context.ApplicationUsers
                .AsNoTracking()
                .ToList();

            var result = new GarvilorActionResult
            {
                Data = _mapper.Map<List<UserViewModel>>(users)
            };

            return result;
        }
        /// <summary>
        /// Replaces the profile of `userId` from `model`, uploads any new avatar or ID card images,
        /// stores the changes, then mirrors them into the user's own contact. The updated profile
        /// is returned as Data.
        /// </summary>
        public GarvilorActionResult Update(int userId, UserUpdateModel model)
        {
            var actionResult = new GarvilorActionResult();
            var user = _context.ApplicationUsers.Find(userId);
            if (user == null)
            {
                actionResult = GarvilorActionResultUtil.NotFound();
                return actionResult;
            }
            var normalizedEmail = model.Email?.Trim()?.ToUpper();
            // The uniqueness query runs only when a non-empty email differs from the current one.
            // Keeping the same email, or sending none, skips it.
            if (!string.IsNullOrEmpty(model.Email) && normalizedEmail != user.NormalizedEmail)
            {
                var userByEmail = _context.ApplicationUsers
                    .FirstOrDefault(x => x.NormalizedEmail == normalizedEmail);
                // The id comparison lets the user keep their own address. Any other user holding
                // it yields Conflict before anything is changed.
                if (userByEmail != null && user.Id != userByEmail.Id)
                {
                    actionResult.StatusCode = HttpStatusCode.Conflict;
                    actionResult.Message = "Email đã được sử dụng. Vui lòng nhập email khác.";
                    return actionResult;
                }
            }

            // The card upload helper takes its own model, so the two card images are moved into
            // one.
            var uploadPersonalCard = new UserUploadPersonalCardModel
            {
                FrontPersonalCard = model.IdCardFront,
                BackPersonalCard = model.IdCardBack,
            };

            // Both helpers only set URL fields on the tracked user. Empty images leave the stored
            // URLs unchanged, and the single `SaveChanges` below persists everything together.
            UploadAvarta(user, new UserUploadAvatarModel { Avatar = model.Avatar });
            UploadPersonalCard(user, uploadPersonalCard);

            user.FullName = model.FullName;
            user.Gender = model.Gender;
            user.BirthDay = model.BirthDay;
            user.PersonalNumber = model.PersonalNumber;
            // Every profile field is overwritten, so a null in `model` clears the stored value. A
            // null Email clears both Email and NormalizedEmail.
            user.Email = model.Email?.Trim();
            user.NormalizedEmail = normalizedEmail;
            // The phone is stored in the form produced by `UserUtils.GetPhoneNumber`, the same
            // form that `GetUserByPhoneNumber` and `Login` compare against.
            user.PhoneNumber = UserUtils.GetPhoneNumber(model.PhoneNumber);
            user.Address = model.Address;
            // Empty strings for the location ids become null, so the optional Ward, District and
            // Province references hold null and not "".
            user.Ward = StringUtils.GetNullIfEmpty(model.Ward);
            user.District = StringUtils.GetNullIfEmpty(model.District);
            user.Province = StringUtils.GetNullIfEmpty(model.Province);
            user.National = model.National;
            user.ChangeOn = DateTime.Now;
            user.ChangeBy = UserUtils.GetUserId();
            // The user row is saved before the contact sync, so a failure in `AddOrUpdateContact`
            // does not undo the profile change.
            _context.SaveChanges();
            // Keeps the user's own contact entry (Self = true) consistent with the profile just
            // saved.
            AddOrUpdateContact(user);
            actionResult.Message = "Cập nhật thành công.";
            actionResult.Data = _mapper.Map<UserViewModel>(user);
            return actionResult;
        }

        /// <summary>
        /// Upserts the single Self contact created by `user` and copies the profile fields into it.
        /// `SingleOrDefault` throws if more than one Self contact exists for the user.
        /// </summary>
        private void AddOrUpdateContact(ApplicationUser user)
        {
            // A contact counts as the user's own when it was created by that user and flagged
            // Self. `DeleteContact` refuses to remove such a contact, so it persists.
            var contact = _context.Contacts.Where(x => x.CreateBy == user.Id && x.Self).SingleOrDefault();
            if (contact == null)
            {
                // A new self contact starts with no attachments and the NA relationship. The
                // profile fields are filled in by the shared assignments below for both the new
                // and the existing case.
                contact = new Contact
                {
                    Self = true,
                    CreateBy = user.Id,
                    Pharmacys = string.Empty,
                    RelationShip = (short)RelationShip.NA,
                };
                _context
                    .Contacts
                    .Add(contact);
            }

            // Only these seven fields are mirrored. Other contact fields, such as RelationShip,
            // are left as they are on an existing contact.
            contact.FullName = user.FullName;
            contact.BirthDay = user.BirthDay;
            contact.PhoneNumber = user.PhoneNumber;
            contact.Gender = user.Gender;
            contact.PersonalNumber = user.PersonalNumber;
            contact.Email = user.Email;
            contact.Address = user.Address;
            // The first save gives a new contact its database Id, which the barcode is built from.
            _context.SaveChanges();
            // A barcode is generated only once, so an existing contact keeps its code across
            // profile updates. Contacts use prefix "11"; externally created users use "10".
            if (string.IsNullOrEmpty(contact.Barcode))
            {
                contact.Barcode = UserUtils.GenerateBarCode("11", contact.Id);
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// Reports whether a user name is taken by comparing against the upper-cased
        /// NormalizedUserName. A null `userName` throws at `ToUpper`.
        /// </summary>
        public GarvilorActionResult IsExistsUserName(string userName)
        {
            var actionResult = new GarvilorActionResult();
            // Upper-casing here matches the normalized column. For example, "john" and "JOHN" both
            // match a stored "JOHN".
            var userNameUpper = userName.ToUpper();
            var user = _context.ApplicationUsers
                .FirstOrDefault(x => x.NormalizedUserName == userNameUpper);
            if (user != null)
            {
                // A taken name is signalled with 302 Found and not with an error. A free name
                // leaves the default status and sets only a message.
                actionResult.StatusCode = HttpStatusCode.Found;
                actionResult.Message = "Tên đăng nhập đã được sử dụng.";
                return actionResult;
            }
            actionResult.Message = "Tên đăng nhập chưa được sử dụng.";
            return actionResult;
        }

        /// <summary>
        /// Same pattern as `IsExistsUserName` but against NormalizedEmail. The input is upper-cased
        /// and not trimmed, so surrounding spaces prevent a match.
        /// </summary>
        public GarvilorActionResult IsExistsEmail(string email)
        {
            var actionResult = new GarvilorActionResult();
            var emailUpper = email.ToUpper();
            var user = _context.ApplicationUsers
                .FirstOrDefault(x => x.NormalizedEmail == emailUpper);
            if (user != null)
            {
                actionResult.StatusCode = HttpStatusCode.Found;
                actionResult.Message = "Email đã được sử dụng.";
                return actionResult;
            }
            actionResult.Message = "Email chưa được sử dụng.";
            return actionResult;
        }

        /// <summary>
        /// Same pattern again, using `GetUserByPhoneNumber` so either the raw or the normalized
        /// phone form counts as taken.
        /// </summary>
        public GarvilorActionResult IsExistsPhoneNumber(string phoneNumber)
        {
            var actionResult = new GarvilorActionResult();
            var user = GetUserByPhoneNumber(phoneNumber);
            if (user != null)
            {
                actionResult.StatusCode = HttpStatusCode.Found;
                actionResult.Message = "Số phone đã được sử dụng.";
                return actionResult;
            }
            actionResult.Message = "Số phone chưa được sử dụng.";
            return actionResult;
        }

        /// <summary>
        /// Returns the basic profile for a phone, or null Data if none matches, without setting a
        /// failure status.
        /// </summary>
        public GarvilorActionResult GetUserBasicByPhoneNumber(string phoneNumber)
        {
            var actionResult = new GarvilorActionResult();
            var user = GetUserByPhoneNumber(phoneNumber);
            actionResult.Data = user != null ? _mapper.Map<UserBasicViewModel>(user) : null;
            return actionResult;
        }
        /// <summary>
        /// Returns the basic profile for an id, or null Data. Suspended or removed users are still
        /// returned here.
        /// </summary>
        public GarvilorActionResult GetUserBasicById(int id)
        {
            var actionResult = new GarvilorActionResult();
            var user = _context.ApplicationUsers.FirstOrDefault(x=>x.Id == id);
            actionResult.Data = user != null ? _mapper.Map<UserBasicViewModel>(user) : null;
            return actionResult;
        }
        /// <summary>
        /// Finds a user whose stored phone equals either the input exactly or its form from
        /// `UserUtils.GetPhoneNumber`, so callers may pass either form. `FirstOrDefault` returns
        /// the first match if several rows share a number.
        /// </summary>
        public ApplicationUser GetUserByPhoneNumber(string phoneNumber)
        {
            var nationPhoneNumber = UserUtils.GetPhoneNumber(phoneNumber);
            return _context.ApplicationUsers
                .FirstOrDefault(x => x.PhoneNumber == phoneNumber || x.PhoneNumber == nationPhoneNumber);
        }

        /// <summary>
        /// Public avatar upload for the current user. It returns NotFound when the user id from
        /// `UserUtils.GetUserId()` has no row, and otherwise saves even when no image was supplied.
        /// </summary>
        public GarvilorActionResult UploadAvarta(UserUploadAvatarModel model)
        {
            var actionResult = new GarvilorActionResult();
            var userId = UserUtils.GetUserId();
            var user = _context.ApplicationUsers.Find(userId);
            if (user == null)
            {
                actionResult = GarvilorActionResultUtil.NotFound();
                return actionResult;
            }
            // Delegates to the private overload, which does nothing for an empty image, so the
            // save that follows may have nothing to write.
            UploadAvarta(user, model);
            _context.SaveChanges();
            return actionResult;
        }

        /// <summary>
        /// Uploads a non-empty avatar image and stores the URL that `FileUtils.UploadImage` returns
        /// in `user.Avatar`. It does not save. Callers own the `SaveChanges`.
        /// </summary>
        private void UploadAvarta(ApplicationUser user, UserUploadAvatarModel model)
        {
            // Null or zero-length data means "keep the current avatar", which lets `Update` call
            // this unconditionally.
            if (model.Avatar == null || model.Avatar?.Length == 0)
            {
                return;
            }
            // The file name depends only on the user id and image type. For user 42 and a "png"
            // extension it is "avatar_42.png", so a new upload of the same type reuses that name.
            var fileName = string.Format("avatar_{0}.{1}", user.Id, ImageUtil.GetImageFileExtension(model.Avatar));
            var folderName = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_FILEUPLOAD_IMAGE_URL);

            // `Constants.IMAGE_MAX_SIZE_AVATAR` is passed as the size limit. How it is enforced is
            // up to `FileUtils.UploadImage`.
            user.Avatar = FileUtils.UploadImage(model.Avatar, folderName, fileName, Constants.IMAGE_MAX_SIZE_AVATAR);
        }

        /// <summary>
        /// Public ID card upload for the current user. It saves only when at least one side carried
        /// data. For example, a front image with a null back still saves, while two empty images
        /// skip the save.
        /// </summary>
        public GarvilorActionResult UploadPersonalCard(UserUploadPersonalCardModel model)
        {
            var actionResult = new GarvilorActionResult();
            var userId = UserUtils.GetUserId();
            var user = _context.ApplicationUsers.Find(userId);
            if (user == null)
            {
                actionResult = GarvilorActionResultUtil.NotFound();
                return actionResult;
            }
            UploadPersonalCard(user, model);
            // The `?? 0` treats a null array as length zero, matching the checks inside the
            // overload below.
            if ((model.FrontPersonalCard?.Length ?? 0) != 0 || (model.BackPersonalCard?.Length ?? 0) != 0)
            {
                _context.SaveChanges();
            }
            return actionResult;
        }
        /// <summary>
        /// Uploads the front and back card images independently and sets `IDFront` or `IDBack` only
        /// for the sides that are present. It does not save.
        /// </summary>
        public void UploadPersonalCard(ApplicationUser user, UserUploadPersonalCardModel model)
        {
            // The folder setting is read once and shared by both sides.
            var folderName = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_FILEUPLOAD_IMAGE_URL);
            if (model.FrontPersonalCard != null && model.FrontPersonalCard.Length != 0)
            {
                // Names follow "personal_card_{id}_front.{ext}". For user 42 with "jpg" that is
                // "personal_card_42_front.jpg", so a side is replaced by a new upload of the same
                // type.
                var fileName = string.Format("personal_card_{0}_front.{1}", user.Id, ImageUtil.GetImageFileExtension(model.FrontPersonalCard));
                var url = FileUtils.UploadImage(model.FrontPersonalCard, folderName, fileName, Constants.IMAGE_MAX_SIZE_PERSONAL_CARD);
                user.IDFront = url;
            }

            if (model.BackPersonalCard != null && model.BackPersonalCard.Length != 0)
            {
                var fileName = string.Format("personal_card_{0}_back.{1}", user.Id, ImageUtil.GetImageFileExtension(model.BackPersonalCard));
                var url = FileUtils.UploadImage(model.BackPersonalCard, folderName, fileName, Constants.IMAGE_MAX_SIZE_PERSONAL_CARD);
                user.IDBack = url;
            }
        }

        /// <summary>
        /// Signs in with a Google ID token. It validates the token, matches a user by normalized
        /// email or creates one, then returns the profile with a fresh JWT and records a device
        /// token.
        /// </summary>
        public async Task<GarvilorActionResult> GoogleLoginAsync(UserExternalLoginRequestModel loginModel)
        {
            var result = new GarvilorActionResult();
            // `ValidateAsync` with default settings throws for an invalid or expired token. The
            // exception is not caught here, so it propagates to the caller.
            var payload = await GoogleJsonWebSignature.ValidateAsync(loginModel.Token, new GoogleJsonWebSignature.ValidationSettings());
            // Google accounts are matched by email, unlike Facebook and Zalo, which match by
            // provider id.
            var userEmail = payload.Email.ToUpper();
            var user = _context.ApplicationUsers.FirstOrDefault(x => x.NormalizedEmail == userEmail);
            if (user == null)
            {
                // A new account gets company and application from the request and name and picture
                // from Google. `CreateExternalLoginUserAsync` saves it, assigns the barcode and
                // adds the "Basic" role.
                user = new ApplicationUser();
                user.CompanyId = loginModel.CompanyId;
                user.ApplicationId = loginModel.ApplicationId;
                user.Email = payload.Email;
                user.NormalizedEmail = payload.Email.ToUpper();
                // The name is built family name first, then given name.
                user.FullName = payload.FamilyName + " " + payload.GivenName;
                user.Avatar = payload.Picture;
                user.IsGoogleUser = true;
                await CreateExternalLoginUserAsync(user);
            }
            else
            {
                // A suspended account is reported as NotFound with the generic "does not exist or
                // not activated" message.
                if (user.InActive)
                {
                    result.StatusCode = HttpStatusCode.NotFound;
                    result.Message = "Tài khoản không tồn tại hoặc chưa được kích hoạt.";
                    return result;
                }
                // `updated` is true when the account has no user name or is not a Zalo account.
                // For example, a password account (UserName set) that is also a Zalo user gives
                // false, so no `SaveChanges` is issued here for the flag change.
                bool updated = string.IsNullOrEmpty(user.UserName) || user.IsZaloUser == false;
                // Name and avatar are refreshed from the provider only for accounts without a user
                // name, meaning accounts created by social login. Password accounts keep their own
                // profile.
                if (string.IsNullOrEmpty(user.UserName))
                {
                    user.FullName = payload.FamilyName + " " + payload.GivenName;
                    user.Avatar = payload.Picture;
                }
                user.IsGoogleUser = true;
                if (updated)
                {
                    _context.SaveChanges();
                }
            }

            // The view model is built with the token's `access_token` only, unlike `Login`, which
            // returns the whole token response.
            result.Data = await GetExternalLoginUserAsync(user, loginModel);
            // The value passed as the device token is `loginModel.Token`. An empty value makes
            // `SaveDeviceToken` a no-op.
            SaveDeviceToken(user.Id, loginModel.ApplicationId, loginModel.Token);
            return result;
        }
        /// <summary>
        /// Signs in with a Facebook access token. It fetches the profile through
        /// `_requestProvider`, matches by FaceBookId or creates a user, then follows the same flow
        /// as the Google login.
        /// </summary>
        public async Task<GarvilorActionResult> FacebookLoginAsync(UserExternalLoginRequestModel loginModel)
        {
            var result = new GarvilorActionResult();
            var url = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_EXTERNAL_FACEBOOK_API_URL);
            // Requests id, names, email and a 200x200 picture. Only id, names and picture are used
            // below; email is not copied to the user.
            var fields = "fields=id,first_name,last_name,email,picture.width(200).height(200)";
            // The result is dynamic, so missing JSON members surface as runtime binder exceptions
            // at the property accesses below, not as compile errors. A null result means the call
            // failed and becomes FailedDependency.
            var fbUser = await _requestProvider.GetAsync<dynamic>($"{url}/me?access_token={loginModel.Token}&{fields}", loginModel.Token);
            if (fbUser == null)
            {
                result.StatusCode = HttpStatusCode.FailedDependency;
                result.Message = "Đăng nhập không thành công.";
                return result;
            }
            // Converting the dynamic id to a string before the query keeps the `Where` lambda
            // translatable by EF.
            string facebookId = fbUser.id;
            // Facebook users are identified only by provider id, so the same person signing in
            // with Google by email gets a separate account.
            var user = _context.ApplicationUsers.FirstOrDefault(x => x.FaceBookId == facebookId);
            if (user == null)
            {
                user = new ApplicationUser();
                user.CompanyId = loginModel.CompanyId;
                user.ApplicationId = loginModel.ApplicationId;
                user.FullName = $"{fbUser.last_name} {fbUser.first_name}";
                user.Avatar = fbUser.picture.data.url;
                user.IsFacebookUser = true;
                user.FaceBookId = fbUser.id;
                await CreateExternalLoginUserAsync(user);
            }
            else
            {
                if (user.InActive)
                {
                    result.StatusCode = HttpStatusCode.NotFound;
                    result.Message = "Tài khoản không tồn tại hoặc chưa được kích hoạt.";
                    return result;
                }
                // Same save rule as the Google path: changes are saved when the account has no
                // user name or is not a Zalo account.
                bool updated = string.IsNullOrEmpty(user.UserName) || user.IsZaloUser == false;
                if (string.IsNullOrEmpty(user.UserName))
                {
                    user.FullName = $"{fbUser.last_name} {fbUser.first_name}";
                    user.Avatar = fbUser.picture.data.url;
                }
                user.IsFacebookUser = true;
                if (updated)
                {
                    _context.SaveChanges();
                }
            }

            result.Data = await GetExternalLoginUserAsync(user, loginModel);
            SaveDeviceToken(user.Id, loginModel.ApplicationId, loginModel.Token);
            return result;
        }
        /// <summary>
        /// Signs in with a Zalo access token, matching users by ZaloId. Unlike the other providers
        /// it also copies birthday and gender from the profile.
        /// </summary>
        public async Task<GarvilorActionResult> ZaloLoginAsync(UserExternalLoginRequestModel loginModel)
        {
            var result = new GarvilorActionResult();
            var url = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_EXTERNAL_ZALO_API_URL);
            var fields = "fields=id,name,birthday,gender,picture,email";
            // The URL is built as `{url}me?...` without a slash, so the configured base must end
            // with one. An empty string is passed as the helper's second argument, where Facebook
            // passes the token.
            var zaloUser = await _requestProvider.GetAsync<UserLoginZaloResponseModel>($"{url}me?{fields}&access_token={loginModel.Token}", "");
            if (zaloUser == null)
            {
                result.StatusCode = HttpStatusCode.FailedDependency;
                result.Message = "Đăng nhập không thành công.";
                return result;
            }
            // A response with no id is treated as an expired session, separate from a failed call
            // (null).
            if (string.IsNullOrEmpty(zaloUser.id))
            {
                result.StatusCode = HttpStatusCode.FailedDependency;
                result.Message = "Phiên đăng nhập hết hiệu lực. Vui lòng đăng nhập lại.";
                return result;
            }
            // `ZaloId` is compared with the provider id, so an account erased by `Delete` (ZaloId
            // emptied) is never matched and a new account would be created.
            var user = _context.ApplicationUsers.FirstOrDefault(x => x.ZaloId == zaloUser.id);
            // The vi-VN culture parses the birthday with the day before the month.
            // `DateTime.Parse` throws if Zalo returns an empty or unparseable birthday.
            var cultureInfo = new CultureInfo("vi-VN", true);
            if (user == null)
            {
                user = new ApplicationUser();
                user.CompanyId = loginModel.CompanyId;
                user.ApplicationId = loginModel.ApplicationId;
                user.BirthDay = DateTime.Parse(zaloUser.birthday, cultureInfo);
                // "male" maps to gender 1 and every other value, including null, maps to 0. Going
                // through a string and `short.Parse` yields the same numbers.
                user.Gender = short.Parse(zaloUser.gender == "male" ? "1" : "0");
                user.FullName = zaloUser.name;
                user.Avatar = zaloUser.picture.data.url;
                user.ZaloId = zaloUser.id;
                user.IsZaloUser = true;
                await CreateExternalLoginUserAsync(user);
            }
            else
            {
                if (user.InActive)
                {
                    result.StatusCode = HttpStatusCode.NotFound;
                    result.Message = "Tài khoản không tồn tại hoặc chưa được kích hoạt.";
                    return result;
                }
                // Same save rule as the other providers. For an existing Zalo user with a user
                // name it is false, and the IsZaloUser assignment below is already true.
                bool updated = string.IsNullOrEmpty(user.UserName) || user.IsZaloUser == false;
                if (string.IsNullOrEmpty(user.UserName))
                {
                    user.BirthDay = DateTime.Parse(zaloUser.birthday, cultureInfo);
                    user.Gender = short.Parse(zaloUser.gender == "male" ? "1" : "0");
                    user.FullName = zaloUser.name;
                    user.Avatar = zaloUser.picture.data.url;
                }
                user.IsZaloUser = true;
                if (updated)
                {
                    _context.SaveChanges();
                }
            }

            result.Data = await GetExternalLoginUserAsync(user, loginModel);
            SaveDeviceToken(user.Id, loginModel.ApplicationId, loginModel.Token);
            return result;
        }

        /// <summary>
        /// Marks a user suspended and stamps who changed it and when, using the caller from
        /// `UserUtils.GetUserId()`. It does not save; `InActive` and `Delete` call `SaveChanges`
        /// afterwards.
        /// </summary>
        private void UpdateInActive(ApplicationUser user)
        {
            user.InActive = true;
            user.InActiveOn = DateTime.Now;
            user.ChangeBy = UserUtils.GetUserId();
            user.ChangeOn = DateTime.Now;
        }

        /// <summary>
        /// Returns active users whose ids are in `model.ClinicIds` and whose UserType is one of the
        /// four clinic kinds. Suspended clinics and ids of other user types are dropped silently.
        /// </summary>
        public GarvilorActionResult GetClinics(ClinicRequestModel model)
        {
            var result = new GarvilorActionResult();
            // The type list is converted to short values so that `Contains` translates to an SQL
            // IN on the `UserType` column.
            var clinicTypes = new List<short>
                    {
                        (short)UserType.PharmacyClinic,
                        (short)UserType.SchoolPharmacyClinic,
                        (short)UserType.MilitarySchoolPharmacyClinic,
                        (short)UserType.HospitalPharmacyClinic
                    };
            // Unlike `GetUsers(List<int>)`, the removed-account flag is not part of this filter.
            var users = _context.ApplicationUsers
                .Where(x => model.ClinicIds.Contains(x.Id)
                        && clinicTypes.Contains(x.UserType))
                .Where(x => x.InActive == false);
            // `ProjectTo` returns a deferred query. It runs only when Data is enumerated, so the
            // context must still be alive at that point.
            result.Data = _mapper.ProjectTo<ClinicViewModel>(users);
            return result;
        }
        /// <summary>
        /// Adds `value` (which may be negative) to a clinic's view count and logs a View action by
        /// the current user. A negative total is rejected before anything is saved.
        /// </summary>
        public GarvilorActionResult UpdateTotalView(int clinicId, short value)
        {
            var result = new GarvilorActionResult();
            var user = _context.ApplicationUsers
                .FirstOrDefault(x => x.Id == clinicId);
            if (user == null)
            {
                result.StatusCode = HttpStatusCode.NotFound;
                result.Message = "Có lỗi trong quá trình xử lý.";
                return result;
            }
            // For example, a TotalView of 3 with value -5 gives -2 and returns BadRequest. The
            // tracked entity still holds -2 in memory, but this method does not save it.
            user.TotalView += value;
            if (user.TotalView < 0)
            {
                result.StatusCode = HttpStatusCode.BadRequest;
                result.Message = "Có lỗi trong quá trình xử lý.";
                return result;
            }

            // Adding through the navigation collection links the action to this user row. It is
            // stored by the `SaveChanges` below together with the new total.
            user.UserActions.Add(new UserAction
            {
                ClinicId = clinicId,
                ActionType = (short)ClinicActionType.View,
                ByUserId = UserUtils.GetUserId(),
                CreateOn = DateTime.Now
            });

            _context.SaveChanges();
            return result;
        }

        /// <summary>
        /// Same as `UpdateTotalView` but for TotalLike, logging a Like action.
        /// </summary>
        public GarvilorActionResult UpdateTotalLike(int clinicId, short value)
        {
            var result = new GarvilorActionResult();
            var user = _context.ApplicationUsers
                .FirstOrDefault(x => x.Id == clinicId);
            if (user == null)
            {
                result.StatusCode = HttpStatusCode.NotFound;
                result.Message = "Có lỗi trong quá trình xử lý.";
                return result;
            }
            user.TotalLike += value;
            if (user.TotalLike < 0)
            {
                result.StatusCode = HttpStatusCode.BadRequest;
                result.Message = "Có lỗi trong quá trình xử lý.";
                return result;
            }
            user.UserActions.Add(new UserAction
            {
                ClinicId = clinicId,
                ActionType = (short)ClinicActionType.Like,
                ByUserId = UserUtils.GetUserId(),
                CreateOn = DateTime.Now
            });
            _context.SaveChanges();
            return result;
        }

        /// <summary>
        /// Same as `UpdateTotalView` but for TotalShare, logging a Share action.
        /// </summary>
        public GarvilorActionResult UpdateTotalShare(int clinicId, short value)
        {
            var result = new GarvilorActionResult();
            var user = _context.ApplicationUsers
                .FirstOrDefault(x => x.Id == clinicId);
            if (user == null)
            {
                result.StatusCode = HttpStatusCode.NotFound;
                result.Message = "Có lỗi trong quá trình xử lý.";
                return result;
            }
            user.TotalShare += value;
            if (user.TotalShare < 0)
            {
                result.StatusCode = HttpStatusCode.BadRequest;
                result.Message = "Có lỗi trong quá trình xử lý.";
                return result;
            }
            user.UserActions.Add(new UserAction
            {
                ClinicId = clinicId,
                ActionType = (short)ClinicActionType.Share,
                ByUserId = UserUtils.GetUserId(),
                CreateOn = DateTime.Now
            });
            _context.SaveChanges();
            return result;
        }

        /// <summary>
        /// Creates a contact owned by the current user, uploads any attached files and stores their
        /// names as a JSON array. The new contact id is returned as Data.
        /// </summary>
        public GarvilorActionResult AddContact(ContactRegisterModel model)
        {
            var actionResult = new GarvilorActionResult();
            var userId = UserUtils.GetUserId();
            var pharmacys = new List<string>();
            // A null file list is allowed and gives an empty Pharmacys string.
            if (model.Pharmacys != null)
            {
                string fileName = string.Empty,
                   folderName = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_FILEUPLOAD_IMAGE_URL);
                foreach (var file in model.Pharmacys)
                {
                    // Zero-length files are skipped and do not appear in the JSON list.
                    if (file.FileContent.Length == 0)
                        continue;
                    // The extension is the text after the last dot, so "scan.final.jpg" gives
                    // "jpg". A name with no dot gives the whole name.
                    var fileType = file.FileName.Split(".").Last();
                    // The timestamp has ten-thousandths of a second, for example
                    // "contact_42_20xx...1234.jpg", so files uploaded in one call get distinct
                    // names unless two fall in the same tick.
                    fileName = $"contact_{userId}_{DateTime.Now.ToString("yyyyMMddHHmmssffff")}.{fileType}";
                    // The stored value is whatever `FileUtils.UploadFile` returns, not the name
                    // built above.
                    fileName = FileUtils.UploadFile(file.FileContent, folderName, fileName);
                    pharmacys.Add(fileName);
                }
            }
            var contact = _mapper.Map<Contact>(model);
            contact.CreateBy = userId;
            // Two uploaded files give a JSON array such as ["a","b"]. No files give an empty
            // string, not "[]".
            contact.Pharmacys = pharmacys.Any() ? JsonConvert.SerializeObject(pharmacys) : string.Empty;
            _context.Contacts.Add(contact);
            // The first save assigns `contact.Id`, which the barcode is derived from, so a second
            // save is needed.
            _context.SaveChanges();
            // Contacts use barcode prefix "11", the same as the self contacts in
            // `AddOrUpdateContact`.
            contact.Barcode = UserUtils.GenerateBarCode("11", contact.Id);
            _context.SaveChanges();
            actionResult.Data = contact.Id;
            actionResult.Message = "Thêm thành công.";
            return actionResult;
        }

        /// <summary>
        /// Updates a contact only when it belongs to the current user. A contact of another user
        /// returns NotFound, the same as a missing one.
        /// </summary>
        public GarvilorActionResult UpdateContact(int contactId, ContactModelBase model)
        {
            var result = new GarvilorActionResult();
            var userId = UserUtils.GetUserId();
            // The owner filter is part of the query, so ownership and existence are checked
            // together.
            var contact = _context.Contacts.Where(x => x.Id == contactId
                    && x.CreateBy == userId)
                .FirstOrDefault();
            if (contact == null)
            {
                return GarvilorActionResultUtil.NotFound();
            }

            // `model.Map` copies the model's fields onto the tracked contact, and the save below
            // persists them.
            model.Map(contact);
            _context.SaveChanges();
            result.Data = contact.Id;
            result.Message = "Cập nhật thành công.";
            return result;
        }

        /// <summary>
        /// Looks a contact up by barcode alone, with no owner check, so any caller with a barcode
        /// can read that contact.
        /// </summary>
        public GarvilorActionResult GetContact(string barcode)
        {

            var contact = _context.Contacts
                .FirstOrDefault(x => x.Barcode == barcode);
            var model = _mapper.Map<ContactModel>(contact);
            var result = new GarvilorActionResult
            {
                Data = model
            };

            return result;
        }

        /// <summary>
        /// Reads one contact by id, limited to contacts created by the current user. Others return
        /// NotFound.
        /// </summary>
        public GarvilorActionResult GetContact(int id)
        {
            var createdBy = UserUtils.GetUserId();
            var contact = _context.Contacts
                .Where(x => x.Id == id && x.CreateBy == createdBy)
                .FirstOrDefault();
            if (contact == null)
            {
                return GarvilorActionResultUtil.NotFound();
            }

            var model = _mapper.Map<ContactModel>(contact);
            var result = new GarvilorActionResult
            {
                Data = model
            };

            return result;
        }

        /// <summary>
        /// Deletes one of the current user's contacts. The Self contact is kept and BadRequest is
        /// returned, because `AddOrUpdateContact` relies on it existing.
        /// </summary>
        public GarvilorActionResult DeleteContact(int id)
        {
            var createdBy = UserUtils.GetUserId();
            var contact = _context.Contacts
                .Where(x => x.Id == id && x.CreateBy == createdBy)
                .FirstOrDefault();
            if (contact == null)
            {
                return GarvilorActionResultUtil.NotFound();
            }

            var result = new GarvilorActionResult();
            // For a Self contact nothing is removed, and the method still reaches the common
            // return with the BadRequest status.
            if (contact.Self)
            {
                result.StatusCode = HttpStatusCode.BadRequest;
                result.Message = "không thể xóa thông tin cá nhân.";
            }
            else
            {
                _context.Remove(contact);
                _context.SaveChanges();
            }

            return result;
        }

        /// <summary>
        /// Returns the current user's Self contact, or null Data if none has been created yet, for
        /// example before the first profile `Update`.
        /// </summary>
        public GarvilorActionResult GetMyContact()
        {
            var userId = UserUtils.GetUserId();
            var contact = _context.Contacts
                .Where(x => x.CreateBy == userId && x.Self)
                .FirstOrDefault();
            var model = contact == null ? null : _mapper.Map<ContactModel>(contact);
            var result = new GarvilorActionResult
            {
                Data = model
            };

            return result;
        }

        /// <summary>
        /// Lists the current user's contacts, optionally filtered by a name substring, with the
        /// Self contact first.
        /// </summary>
        public GarvilorActionResult GetContacts(string name)
        {
            var createdBy = UserUtils.GetUserId();
            var contactsQuery = _context.Contacts
                .Where(x => x.CreateBy == createdBy);
            if (!string.IsNullOrEmpty(name))
            {
                // An empty or null name skips the filter. `Contains` becomes an SQL LIKE, so case
                // handling follows the database collation.
                contactsQuery = contactsQuery.Where(x => x.FullName.Contains(name));
            }
            // Sorting the boolean Self descending puts true first, so the user's own contact leads
            // the list.
            contactsQuery = contactsQuery.OrderByDescending(x => x.Self);

            // Deferred projection: the query runs when Data is enumerated.
            var contacts = _mapper.ProjectTo<ContactModel>(contactsQuery);

            var result = new GarvilorActionResult
            {
                Data = contacts
            };

            return result;
        }

        /// <summary>
        /// Overload for the login paths, which have no app id. It passes null, so reactivating an
        /// existing token clears its stored AppId.
        /// </summary>
        public void SaveDeviceToken(int userId, int applicationId, string token)
        {
            SaveDeviceToken(userId, applicationId, token, null);
        }
        /// <summary>
        /// Keeps at most one active token per user and application from this call: every active
        /// token for the pair is deactivated, then the given token is reactivated or added.
        /// </summary>
        private void SaveDeviceToken(int userId, int applicationId, string token, string appId)
        {
            // An empty token leaves all existing device rows untouched, so logins without a device
            // token do not deactivate anything.
            if (string.IsNullOrEmpty(token))
            {
                return;
            }
            // `ToList` never returns null, so the `??` fallback is never used.
            var userDevices = _context.DeviceTokens
                .Where(x => x.UserId == userId && x.ApplicationId == applicationId).ToList() ?? new List<DeviceToken>();
            // Deactivating first means that a user who signs in on a new device loses
            // notifications on the previous one. Only rows that were active get a new LastUpdate.
            foreach (var userDevice in userDevices)
            {
                if (userDevice.IsActive)
                {
                    userDevice.IsActive = false;
                    userDevice.LastUpdate = DateTime.Now;
                }
            }
            // The match is found among the rows just loaded, so a token already registered for
            // this user and application is reused and not duplicated.
            var device = userDevices.FirstOrDefault(x => x.Token == token);
            if (device != null)
            {
                device.IsActive = true;
                device.AppId = appId;
                device.LastUpdate = DateTime.Now;
            }
            else
            {
                // A token unseen for this pair gets a new active row.
                _context
                    .DeviceTokens
                    .Add(new DeviceToken
                    {
                        UserId = userId,
                        ApplicationId = applicationId,
                        AppId = appId,
                        IsActive = true,
                        IsDeleted = false,
                        LastUpdate = DateTime.Now,
                        Token = token
                    });
            }
            _context.SaveChanges();
        }
        /// <summary>
        /// Registers or unregisters a device token for the current user, using the application id
        /// stored on the user. `First` throws if the current user id has no row.
        /// </summary>
        public void SaveDeviceToken(CreateDeviceTokenInput model)
        {
            var userId = UserUtils.GetUserId();
            var user = _context
                .ApplicationUsers
                .Where(x => x.Id == userId)
                .Select(x => new { x.ApplicationId })
                .First();
            // Activation reuses the full rule of the private overload, so other tokens for the
            // same application are deactivated.
            if (model.Actived)
            {
                SaveDeviceToken(userId, user.ApplicationId, model.DeviceToken, model.AppId);
                return;
            }

            // Deactivation touches only the one matching token. Other devices keep their state,
            // and an unknown token is ignored without an error.
            var token = _context
                .DeviceTokens
                .Where(x => x.UserId == userId
                    && x.ApplicationId == user.ApplicationId
                    && x.Token == model.DeviceToken)
                .FirstOrDefault();
            if (token != null)
            {
                token.IsActive = false;
                token.LastUpdate = DateTime.Now;
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// Inserts a new social-login user and completes the setup that needs its database Id. It
        /// then refreshes the security stamp and gives the "Basic" role.
        /// </summary>
        private async Task<UserViewModel> CreateExternalLoginUserAsync(ApplicationUser user)
        {
            UserViewModel result = null;
            // The first save assigns `user.Id`, which the barcode and CreateBy below depend on.
            _context.ApplicationUsers.Add(user);
            _context.SaveChanges();
            // Users get barcode prefix "10", which keeps their codes apart from contact codes with
            // prefix "11".
            user.Barcode = UserUtils.GenerateBarCode("10", user.Id);
            user.CreateOn = DateTime.Now;
            user.CreateBy = user.Id;
            _context.SaveChanges();
            // The user needs a security stamp before the Identity role and token operations.
            await _userManager.UpdateSecurityStampAsync(user);
            await _userManager.AddToRoleAsync(user, "Basic");
            _context.SaveChanges();
            return result;
        }

        /// <summary>
        /// Maps the user to the profile view model and attaches only the access token string from
        /// `IssueClientJwtToken`.
        /// </summary>
        private async Task<UserViewModel> GetExternalLoginUserAsync(ApplicationUser user, UserExternalLoginRequestModel loginModel)
        {
            var userModel = _mapper.Map<UserViewModel>(user);
            // The company and application ids come from the login request, not from the user row,
            // and end up in the cid and aid claims.
            userModel.Token = (await IssueClientJwtToken(user, loginModel.CompanyId, loginModel.ApplicationId)).access_token;
            return userModel;
        }

        /// <summary>
        /// Password login. The identifier may be a user name or a phone number; on success Data is
        /// the full token response and the device token is recorded.
        /// </summary>
        public async Task<GarvilorActionResult> Login(UserLoginModel model)
        {
            // The trimmed, upper-cased identifier is compared with NormalizedUserName. For
            // example, " Ann " matches a stored "ANN".
            var userName = model.UserName.Trim().ToUpper();
            // The same raw input is also normalized as a phone, so "Ann" or a phone number are
            // tried in one query.
            var phoneNumber = UserUtils.GetPhoneNumber(model.UserName);
            // `FirstOrDefault` takes the first row where either condition holds, so a user name
            // that equals another user's phone can resolve to either account.
            var user = _context.ApplicationUsers.FirstOrDefault(x => x.NormalizedUserName == userName || x.PhoneNumber == phoneNumber);
            var result = new GarvilorActionResult();

            // Missing, suspended and removed accounts all get the same NotFound response. A wrong
            // password is told apart only by its message.
            if (user == null || user.InActive || user.IsGDPRRemoved)
            {
                result.StatusCode = HttpStatusCode.NotFound;
                result.Message = "Tài khoản không tồn tại hoặc chưa được kích hoạt.";
                return result;
            }
            // The password is trimmed before the check, so leading or trailing spaces typed by the
            // user are ignored.
            if (false == (await _userManager.CheckPasswordAsync(user, model.Password.Trim())))
            {
                result.StatusCode = HttpStatusCode.NotFound;
                result.Message = "Mật khẩu đăng nhập không đúng.";
                return result;
            }
            // Refreshing the security stamp on each login changes the value Identity uses to
            // invalidate stamp-based sessions.
            await _userManager.UpdateSecurityStampAsync(user);
            result.Data = await IssueClientJwtToken(user, model.CompanyId, model.ApplicationId);
            // Uses the device token from the request. An empty one leaves the device rows
            // unchanged.
            SaveDeviceToken(user.Id, model.ApplicationId, model.DeviceToken);
            return result;
        }

        /// <summary>
        /// Resets a password without the old one. The caller proves ownership of the phone with an
        /// id token from the OTP flow, and the new password is applied through a reset token
        /// generated and used immediately.
        /// </summary>
        public async Task<GarvilorActionResult> ForgotPassword(UserForgetPasswordModel model)
        {
            var result = new GarvilorActionResult();
            // Accepts either phone form through `GetUserByPhoneNumber`. A removed account can
            // still match here if its stored phone were ever real, but `Delete` sets it to "**".
            var user = GetUserByPhoneNumber(model.PhoneNumber);
            if (user == null)
            {
                result.StatusCode = HttpStatusCode.NotFound;
                result.Message = "Không tìm thấy thông tin người dùng.";
                return result;
            }
            // A suspended account is refused with 451 before any token work is done.
            if (user.InActive)
            {
                result.StatusCode = HttpStatusCode.UnavailableForLegalReasons;
                result.Message = "Tài khoản đang tạm khóa. Vui lòng liên hệ bộ phận chăm sóc khách hàng.";
                return result;
            }
            // Every exception in the block, including any thrown while `VerifyIdToken` looks up
            // the SMSOTP row, becomes the generic BadRequest failure.
            try
            {
                // `VerifyIdToken` returns both the validity and the phone encoded in the token.
                // The phone is checked separately below.
                if (false == VerifyIdToken(model.Token, out var verifiedPhone))
                {
                    result.StatusCode = HttpStatusCode.BadRequest;
                    result.Message = "Token không hợp lệ.";
                    return result;
                }
                // The token's phone must belong to this user in raw or normalized form. For
                // example, a valid token for another number is rejected even though the token
                // itself verifies.
                var isVerified = !string.IsNullOrEmpty(verifiedPhone) && (verifiedPhone == user.PhoneNumber
                    || UserUtils.GetPhoneNumber(verifiedPhone) == user.PhoneNumber);
                if (!isVerified)
                {
                    result.StatusCode = HttpStatusCode.BadRequest;
                    result.Message = "Token không hợp lệ.";
                    return result;
                }
                // Generating and consuming the reset token in one step lets Identity's password
                // validators run on the new password without any email link. A failed validation
                // gives BadRequest.
                var resetToken = await _userManager.GeneratePasswordResetTokenAsync(user);
                var resetResult = await _userManager.ResetPasswordAsync(user, resetToken, model.Password.Trim());
                if (resetResult.Succeeded)
                {
                    result.StatusCode = HttpStatusCode.OK;
                    result.Message = "Đổi mật khẩu thành công";
                }
                else
                {
                    result.StatusCode = HttpStatusCode.BadRequest;
                    result.Message = "Cập nhật mật khẩu mới không thành công.";
                }
            }
            catch (Exception)
            {
                result.StatusCode = HttpStatusCode.BadRequest;
                result.Message = "Cập nhật mật khẩu mới không thành công.";
            }
            return result;
        }

        /// <summary>
        /// Sends an SMS one-time code to `model.PhoneNumber`. Any failure, such as missing SMS
        /// settings or a gateway error, is logged and reported as BadRequest.
        /// </summary>
        public async Task<GarvilorActionResult> SendSMSOTP(UserSMSOTPModel model)
        {
            var result = new GarvilorActionResult();
            try
            {
                await SendOTP(model.PhoneNumber);
                result.StatusCode = HttpStatusCode.OK;
                result.Message = "Gửi OTP thành công.";
                return result;
            }
            catch (Exception ex)
            {
                // The exception is logged with Serilog's static logger and not rethrown, so the
                // caller sees only the generic message.
                Log.Error(ex, ex.Message);
            }
            result.StatusCode = HttpStatusCode.BadRequest;
            result.Message = "Không thể gửi otp vui lòng liên hệ admin";
            return result;
        }

        /// <summary>
        /// Builds the SMS gateway client from app settings. It throws `ArgumentNullException` when
        /// brand name, user name or password is missing, and falls back to a built-in base URL when
        /// none is set.
        /// </summary>
        private SMSBrandNameServiceProxy initSMSBrandNameServiceProxy()
        {
            var brandName = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_SMS_BRANDNAME);
            var apiKey = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_SMS_USERNAME);
            var secretKey = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_SMS_PASSWORD);
            // The settings named USERNAME and PASSWORD are passed as the client's API key and
            // secret key.
            if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(secretKey) || string.IsNullOrEmpty(brandName))
            {
                throw new ArgumentNullException();
            }
            var baseUrl = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_SMS_BASE_URL);
            return new SMSBrandNameServiceProxy(apiKey, secretKey, brandName, string.IsNullOrEmpty(baseUrl) ? "https://api.abenla.com" : baseUrl);
        }

        /// <summary>
        /// Creates or refreshes the one SMSOTP row per phone and stores it, then texts the code
        /// using the configured template or a default sentence.
        /// </summary>
        private async Task SendOTP(string phone)
        {
            // `SingleOrDefault` throws if two rows share a phone, so the row-per-phone rule is
            // kept by reusing the existing row.
            var smsOtp = _context.SMSOTP.Where(x => x.Phone == phone).SingleOrDefault();
            if (smsOtp == null)
            {
                smsOtp = new SMSOTP
                {
                    Id = Guid.NewGuid(),
                    Phone = phone
                };
                _context.SMSOTP.Add(smsOtp);
            }
            // The code is generated and saved before sending, so a failed send still leaves the
            // new code stored.
            smsOtp.GenerateOTPToken();
            _context.SaveChanges();
            // A non-empty template must contain "##OTP##", which is replaced by the code. Without
            // a template the fixed default text is used.
            var template = AppSettingsUtil.GetAppSettingString(Constants.APPSETTINGS_SMS_OTP_TEMPLATE);
            var content = "Ma truy cap cua ban la " + smsOtp.OTP;
            if (!string.IsNullOrEmpty(template))
            {
                var place = "##OTP##";
                content = template.Replace(place, smsOtp.OTP);
            }
            // A fresh Guid is passed with each send, so repeated sends for the same phone carry
            // different values.
            await initSMSBrandNameServiceProxy()
                .SendCode(phone, Guid.NewGuid(), content);
        }

        /// <summary>
        /// Checks an OTP for a phone. On success, Data is the phone value returned by
        /// `SMSOTP.VerifyOTP`; unknown phones and wrong or expired codes give the same BadRequest.
        /// </summary>
        public GarvilorActionResult VerifyOTP(UserIdTokenInput model)
        {
            var smsOtp = _context.SMSOTP.Where(x => x.Phone == model.PhoneNumber).SingleOrDefault();
            var result = new GarvilorActionResult();
            if (smsOtp == null)
            {
                result.StatusCode = HttpStatusCode.BadRequest;
                result.Message = "OTP không hợp lệ hoặc đã hết hạn";
                return result;
            }
            string phone;
            // The out value is what the caller receives as Data. Its exact form is decided by
            // `SMSOTP.VerifyOTP`.
            var success = smsOtp.VerifyOTP(model.PhoneNumber, model.OTP, out phone);
            // Saved whether or not verification succeeded, so any state that `VerifyOTP` changes
            // on the row, successful or not, is stored.
            _context.SaveChanges();
            if (success)
            {
                result.Data = phone;
                result.StatusCode = HttpStatusCode.OK;
                return result;
            }
            result.StatusCode = HttpStatusCode.BadRequest;
            result.Message = "OTP không hợp lệ hoặc đã hết hạn";
            return result;
        }

        /// <summary>
        /// Decodes the phone from an id token with `SMSOTP.ConvertIdTokenToPhone`, returns it
        /// through `phoneNumber`, and asks that phone's SMSOTP row to validate the token.
        /// </summary>
        private bool VerifyIdToken(string idToken, out string phoneNumber)
        {
            // The phone is returned even when verification fails, because it is assigned before
            // the lookup.
            var phone = SMSOTP.ConvertIdTokenToPhone(idToken);
            phoneNumber = phone;
            // When no row exists for the decoded phone, `SingleOrDefault` yields null and the
            // method call on it throws. `ForgotPassword` catches this.
            return _context.SMSOTP.Where(x => x.Phone == phone)
                .SingleOrDefault()
                .VerifyIdToken(idToken);
        }

        /// <summary>
        /// Builds and signs the client JWT for a user, valid for seven days, with identity,
        /// company, application, agency and role claims. Returns it in the OAuth-style response
        /// shape with token_type "Bearer".
        /// </summary>
        public async Task<UserTokenResponse> IssueClientJwtToken(ApplicationUser user, int companyId, int application)
        {
            // Get Claims 
            var agencies = _context.UserAgencies.Where(x => x.ApplicationUserId == user.Id)
                    .Select(x => x.AgencyId)
                    .ToList();
            // Null email or phone become empty claim values. The agency claim joins the agency ids
            // with commas; for example, agencies 3 and 7 give "3,7", and none give "".
            var claims = new List<Claim>
            {
                new Claim("id", user.Id.ToString()),
                new Claim("email", user.Email ?? string.Empty),
                new Claim("phone_number", user.PhoneNumber ?? string.Empty),
                new Claim("cid", companyId.ToString()),
                new Claim("aid", application.ToString()),
                new Claim("unique_name", user.FullName),
                new Claim("isele", user.IsEmployee.ToString()),
                new Claim("agency", String.Join(",", agencies))
            };
            // Each role becomes its own "role" claim, so a user with "Basic" and one more role
            // gets two claims.
            var roles = await _userManager.GetRolesAsync(user);
            foreach (var role in roles)
            {
                claims.Add(new Claim("role", role));
            }

            // Seven days is 7 × 86400 = 604800 seconds. The same number is used for the token
            // lifetime and the returned expires_in.
            var expire = Convert.ToInt32(TimeSpan.FromDays(7).TotalSeconds);
            // The token is issued for the default scope client. Its audiences include both the
            // OpenID scope name and the default scope.
            var token = await _tools.IssueClientJwtAsync(
                clientId: IdentityServerConfig.GARVILOR_SCOPE_DEFAULT,
                lifetime: expire,
                audiences: new string[] { IdentityServerConstants.StandardScopes.OpenId, IdentityServerConfig.GARVILOR_SCOPE_DEFAULT },
                scopes: new string[] { IdentityServerConfig.GARVILOR_SCOPE_DEFAULT },
                additionalClaims: claims);
            // The property names use snake_case so that serialized responses follow the OAuth
            // token response fields.
            return new UserTokenResponse
            {
                access_token = token,
                expires_in = expire,
                token_type = "Bearer"
            };
        }
    }
}
