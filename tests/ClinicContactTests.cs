/*
 * Exercises IUsersService on the per-test SQLite database from TestBase, covering device-token
 * registration, the clinic list with its view, like and share counters, and the contact book. Each
 * test creates users with CreateUser and then calls SignIn, so the service treats that user id as
 * the current caller. Several asserts read rows back through Context rather than through the
 * service.
 */
using Garvilor.User.Base;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Garvilor.User.Tests
{
    public class ClinicContactTests : TestBase
    {
        private IUsersService Users => Get<IUsersService>();

        [Fact]
        public void SaveDeviceToken_KeepsOneActiveTokenPerUserAndApplication()
        {
            var user = CreateUser("an", "+84912345678");
            SignIn(user.Id);

            Users.SaveDeviceToken(new CreateDeviceTokenInput { DeviceToken = "phone", AppId = "ios", Actived = true });
            Users.SaveDeviceToken(new CreateDeviceTokenInput { DeviceToken = "tablet", Actived = true });
            // The "tablet" call carries no AppId, yet afterwards it is the only active row, so the
            // earlier ios "phone" row has been switched off.
            Assert.Equal("tablet", Context.DeviceTokens.Single(x => x.IsActive).Token);

            Users.SaveDeviceToken(new CreateDeviceTokenInput { DeviceToken = "phone", AppId = "ios", Actived = true });
            // Registering "phone" for ios again makes that row active once more and turns "tablet"
            // off.
            Assert.Equal(("phone", "ios"), Context.DeviceTokens.Where(x => x.IsActive).Select(x => ValueTuple.Create(x.Token, x.AppId)).Single());

            Users.SaveDeviceToken(new CreateDeviceTokenInput { DeviceToken = "phone", Actived = false });
            // There are two rows after four calls, so a repeated token updates its existing row
            // instead of adding one. Actived = false then leaves no row active at all.
            Assert.Equal(2, Context.DeviceTokens.Count());
            Assert.DoesNotContain(Context.DeviceTokens, x => x.IsActive);
        }

        [Fact]
        public void Clinics_AreListedAndTheirCountersRecordUserActions()
        {
            var clinic = CreateUser("clinic", "+84912345678");
            var closed = CreateUser("closed", "+84912345679");
            var patient = CreateUser("patient", "+84912345670");
            // The clinic types and the InActive flag are set after creation and saved, so
            // GetClinics sees them on the stored rows.
            clinic.UserType = (short)UserType.HospitalPharmacyClinic;
            closed.UserType = (short)UserType.PharmacyClinic;
            closed.InActive = true;
            Context.SaveChanges();
            SignIn(patient.Id);

            var clinics = (IEnumerable<ClinicViewModel>)Users.GetClinics(new ClinicRequestModel { ClinicIds = new List<int> { clinic.Id, closed.Id, patient.Id } }).Data;
            // Of the three ids asked for, only the active clinic comes back. The inactive clinic
            // and the patient, which has no clinic type, are both left out.
            Assert.Equal(clinic.Id, Assert.Single(clinics).Id);

            Users.UpdateTotalView(clinic.Id, 2);
            Users.UpdateTotalLike(clinic.Id, 1);
            Users.UpdateTotalShare(clinic.Id, 1);
            Assert.Equal(HttpStatusCode.OK, Users.UpdateTotalLike(clinic.Id, -1).StatusCode);
            Context.Entry(clinic).Reload();
            // A view of 2, a like of 1 and a share of 1, followed by a like of -1, leave the
            // counters at (2, 0, 1). Reload is needed because the tracked entity still holds the
            // values it had before the calls.
            Assert.Equal((2, 0, 1), (clinic.TotalView, clinic.TotalLike, clinic.TotalShare));
            var actions = Context.Set<UserAction>().Where(x => x.ClinicId == clinic.Id).ToList();
            // Each call adds one UserAction row, so there are four rows. Both like calls share one
            // action type, which is why that type appears twice in the sorted list.
            Assert.Equal(new short[] { 1, 2, 2, 3 }, actions.Select(x => x.ActionType).OrderBy(x => x));
            // ByUserId on every action is the caller set by SignIn, not the clinic being counted.
            Assert.All(actions, x => Assert.Equal(patient.Id, x.ByUserId));

            // The same -1 that succeeded on the clinic is refused here with BadRequest. The target
            // is the patient, which has no clinic type and whose counters are still zero.
            Assert.Equal(HttpStatusCode.BadRequest, Users.UpdateTotalView(patient.Id, -1).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Users.UpdateTotalLike(patient.Id, -1).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Users.UpdateTotalShare(patient.Id, -1).StatusCode);
            // An id with no user behind it gives NotFound for all three counters.
            Assert.Equal(HttpStatusCode.NotFound, Users.UpdateTotalView(999, 1).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Users.UpdateTotalLike(999, 1).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Users.UpdateTotalShare(999, 1).StatusCode);
        }

        [Fact]
        public void Contacts_AreAddedFoundUpdatedAndDeleted()
        {
            var user = CreateUser("an", "+84912345678");
            SignIn(user.Id);
            // The user's own contact later lists this updated FullName, so Update carries the name
            // over to the contact.
            Users.Update(user.Id, new UserUpdateModel { FullName = "Nguyễn An" });

            // One of the two files has zero bytes. Only the file with content is stored, as the
            // Single assert on Pharmacys shows.
            var contactId = (int)Users.AddContact(new ContactRegisterModel
            {
                FullName = "Trần Bình",
                PhoneNumber = "0912000000",
                Pharmacys = new List<ContactFileModel>
                {
                    new ContactFileModel { FileName = "prescription.pdf", FileContent = new byte[] { 1, 2 } },
                    new ContactFileModel { FileName = "empty.pdf", FileContent = new byte[0] }
                }
            }).Data;

            var byId = (ContactModel)Users.GetContact(contactId).Data;
            // Pharmacys holds a JSON array of stored file names. Each name is relative to
            // UploadFolder and keeps the ".pdf" extension.
            var file = Assert.Single(JsonConvert.DeserializeObject<List<string>>(byId.Pharmacys));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(UploadFolder, file)));
            Assert.EndsWith(".pdf", file);
            // The Barcode returned by the id lookup finds the same contact through the GetContact
            // overload that takes a barcode.
            Assert.Equal(contactId, ((ContactModel)Users.GetContact(byId.Barcode).Data).Id);

            Users.UpdateContact(contactId, new ContactModelBase { FullName = "Trần Văn Bình", PhoneNumber = "0912000001" });
            Assert.Equal("0912000001", ((ContactModel)Users.GetContact(contactId).Data).PhoneNumber);

            var all = ((IEnumerable<ContactModel>)Users.GetContacts(null).Data).ToList();
            // With no search text, GetContacts returns every contact, including the caller's own,
            // whose name comes from Update.
            Assert.Equal(new[] { "Nguyễn An", "Trần Văn Bình" }, all.Select(x => x.FullName));
            // Searching for "Bình" matches only the added contact.
            Assert.Equal(contactId, Assert.Single((IEnumerable<ContactModel>)Users.GetContacts("Bình").Data).Id);

            var self = (ContactModel)Users.GetMyContact().Data;
            // Deleting the caller's own contact is refused with BadRequest. The other contact is
            // deleted, and the caller's own contact is the single row left.
            Assert.Equal(HttpStatusCode.BadRequest, Users.DeleteContact(self.Id).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Users.DeleteContact(contactId).StatusCode);
            Assert.Equal(self.Id, Assert.Single(Context.Contacts).Id);

            SignIn(CreateUser("binh", "+84912345679").Id);
            // A different signed-in user gets NotFound for the first user's contact and has no
            // contact of their own yet, so GetMyContact returns null Data.
            Assert.Equal(HttpStatusCode.NotFound, Users.GetContact(self.Id).StatusCode);
            Assert.Null(Users.GetMyContact().Data);
        }
    }
}
