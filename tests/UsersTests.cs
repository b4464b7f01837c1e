/*
 * Exercises the user service against a data context that each test seeds itself. Each test adds
 * entities through Context, calls SaveChanges, and then calls the service from Get. It checks the
 * response's Data, StatusCode or Message, or reads the context and the upload folder directly.
 * SignIn sets the current user and must come before calls that act on the signed-in account, such
 * as GetMyContact, UploadAvarta and UploadPersonalCard.
 */
using Garvilor.User.Base;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Garvilor.User.Tests
{
    public class UsersTests : TestBase
    {
        /// <summary>
        /// Upload payloads; the tests expect files stored from Png to end in .png and from Jpg in
        /// .jpg, with bytes read back equal to the array.
        /// </summary>
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };
        private static readonly byte[] Jpg = { 0xFF, 0xD8, 0xFF, 0xE0, 4, 5, 6 };

        private IUsersService Users => Get<IUsersService>();

        [Fact]
        public void GetUser_GivesTheNamesOfWardDistrictAndProvince()
        {
            // Ward, district and province codes chain through DistrictId and ProvinceId, so the
            // user stores only codes and the view must resolve each to its name.
            Context.Provinces.Add(new Province { Id = "79", Name = "Hồ Chí Minh" });
            Context.District.Add(new District { Id = "760", Name = "Quận 1", ProvinceId = "79" });
            Context.Wards.Add(new Ward { Id = "26734", Name = "Bến Nghé", DistrictId = "760" });
            var user = CreateUser("an", "+84912345678");
            user.Ward = "26734";
            user.District = "760";
            user.Province = "79";
            Context.SaveChanges();

            var view = (UserViewModel)Users.GetUser(user.Id).Data;

            Assert.Equal(("26734", "Bến Nghé", "Quận 1", "Hồ Chí Minh"), (view.WardId, view.Ward, view.District, view.Province));
            // An unknown id yields null Data rather than an error status.
            Assert.Null(Users.GetUser(999).Data);
        }

        [Fact]
        public void Lookups_FindUsersByIdsPhoneNameAndEmail()
        {
            var active = CreateUser("active", "+84912345678");
            var locked = CreateUser("locked", "+84912345679");
            Users.InActive(locked.Id);
            active.Email = "an@mail.vn";
            active.NormalizedEmail = "AN@MAIL.VN";
            Context.SaveChanges();

            var byIds = (List<UserBasicViewModel>)Users.GetUsers(new List<int> { active.Id, locked.Id }).Data;
            Assert.Equal(active.Id, Assert.Single(byIds).Id);
            // An empty id list is rejected with BadRequest instead of returning an empty list.
            Assert.Equal(HttpStatusCode.BadRequest, Users.GetUsers(new List<int>()).StatusCode);
            Assert.Equal(2, ((List<UserViewModel>)Users.GetUsers().Data).Count);
            Assert.Equal("active", ((UserBasicViewModel)Users.GetUserBasicById(active.Id).Data).UserName);
            // The stored number is "+84912345678", yet both the leading-zero local form and the
            // form without the plus sign must find it.
            Assert.Equal(active.Id, ((UserBasicViewModel)Users.GetUserBasicByPhoneNumber("0912345678").Data).Id);
            Assert.Equal(active.Id, ((UserBasicViewModel)Users.GetUserBasicByPhoneNumber("84912345678").Data).Id);
            Assert.Null(Users.GetUserBasicByPhoneNumber("0900000000").Data);

            // The existence checks return Found when the value is taken and OK when it is free;
            // "ACTIVE" matching "active" shows the user name check ignores case.
            Assert.Equal(HttpStatusCode.Found, Users.IsExistsUserName("ACTIVE").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Users.IsExistsUserName("nobody").StatusCode);
            Assert.Equal(HttpStatusCode.Found, Users.IsExistsEmail("an@mail.vn").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Users.IsExistsEmail("other@mail.vn").StatusCode);
            Assert.Equal(HttpStatusCode.Found, Users.IsExistsPhoneNumber("0912345678").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Users.IsExistsPhoneNumber("0900000000").StatusCode);
        }

        [Fact]
        public void Update_StoresUploadsAndKeepsTheOwnContactInStep()
        {
            var user = CreateUser("an", "+84912345678");
            var other = CreateUser("binh", "+84912345679");
            other.Email = "binh@mail.vn";
            other.NormalizedEmail = "BINH@MAIL.VN";
            Context.SaveChanges();
            SignIn(user.Id);

            // The email differs from the other user's only in case, and Conflict is still
            // returned, so the uniqueness check compares case-insensitively.
            var conflict = Users.Update(user.Id, new UserUpdateModel { Email = "Binh@mail.vn" });
            Assert.Equal(HttpStatusCode.Conflict, conflict.StatusCode);

            Users.Update(user.Id, new UserUpdateModel { FullName = "Nguyễn An", Email = "an@mail.vn", PhoneNumber = "0912345678", Avatar = Png, IdCardFront = Jpg, IdCardBack = Png });
            // The second update sends no images, and the assertions below check that files and
            // names from the first update stay in place. The local phone form is stored as
            // "+84912345678".
            var updated = Users.Update(user.Id, new UserUpdateModel { FullName = "Nguyễn Văn An", Email = "an@mail.vn", PhoneNumber = "0912345678" });

            var view = (UserViewModel)updated.Data;
            Assert.Equal(("Nguyễn Văn An", "+84912345678"), (view.FullName, view.PhoneNumber));
            Assert.Equal(Png, File.ReadAllBytes(Path.Combine(UploadFolder, view.Avatar)));
            Assert.Equal(Jpg, File.ReadAllBytes(Path.Combine(UploadFolder, $"personal_card_{user.Id}_front.jpg")));
            Assert.Equal($"personal_card_{user.Id}_back.png", view.IDBack);
            var contact = (ContactModel)Users.GetMyContact().Data;
            // Barcode is "11" plus the contact id padded to ten digits, e.g. id 7 gives
            // "110000000007".
            Assert.Equal(("Nguyễn Văn An", "11" + contact.Id.ToString("D10")), (contact.FullName, contact.Barcode));
            // Two successful updates leave one contact, so the own contact is updated in place
            // rather than added again.
            Assert.Single(Context.Contacts);
            Assert.Equal(HttpStatusCode.NotFound, Users.Update(999, new UserUpdateModel()).StatusCode);
        }

        [Fact]
        public void Uploads_AreStoredForTheCurrentUser()
        {
            var user = CreateUser("an", "+84912345678");
            SignIn(user.Id);

            Users.UploadAvarta(new UserUploadAvatarModel { Avatar = Jpg });
            Users.UploadPersonalCard(new UserUploadPersonalCardModel { FrontPersonalCard = Png });

            // Reload so the assertions see what the service saved, not the copy the context
            // already tracks.
            Context.Entry(user).Reload();
            Assert.Equal(($"avatar_{user.Id}.jpg", $"personal_card_{user.Id}_front.png"), (user.Avatar, user.IDFront));
            Assert.True(File.Exists(Path.Combine(UploadFolder, user.IDFront)));
            // An avatar one byte over the limit throws ArgumentException rather than returning a
            // status.
            Assert.Throws<ArgumentException>(() => Users.UploadAvarta(new UserUploadAvatarModel { Avatar = new byte[Constants.IMAGE_MAX_SIZE_AVATAR + 1] }));
            // A signed-in id with no stored user makes uploads return NotFound.
            SignIn(999);
            Assert.Equal(HttpStatusCode.NotFound, Users.UploadAvarta(new UserUploadAvatarModel { Avatar = Jpg }).StatusCode);
        }

        [Fact]
        public void InActiveAndDelete_LockAndBlankTheAccount()
        {
            var locked = CreateUser("locked", "+84912345678");
            var removed = CreateUser("removed", "+84912345679");

            // A repeated InActive or Delete does not fail; it returns a different message from the
            // first call.
            Assert.Equal("Thực hiện thành công.", Users.InActive(locked.Id).Message);
            Assert.Equal("Tài khoản đã được chuyển trạng thái tạm khóa.", Users.InActive(locked.Id).Message);
            Assert.Equal("Thực hiện thành công.", Users.Delete(removed.Id).Message);
            Assert.Equal("Tài khoản đã được xóa.", Users.Delete(removed.Id).Message);
            // Locking an already deleted account returns Gone.
            Assert.Equal(HttpStatusCode.Gone, Users.InActive(removed.Id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Users.InActive(999).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Users.Delete(999).StatusCode);

            var blanked = Context.ApplicationUsers.Single(x => x.Id == removed.Id);
            Assert.True(blanked.IsGDPRRemoved && blanked.InActive);
            // Delete overwrites the name, phone number and password hash with "**" and sets both
            // the removed and inactive flags.
            Assert.Equal(("**", "**", "**"), (blanked.FullName, blanked.PhoneNumber, blanked.PasswordHash));
            Assert.True(Context.ApplicationUsers.Single(x => x.Id == locked.Id).InActive);
        }
    }
}
