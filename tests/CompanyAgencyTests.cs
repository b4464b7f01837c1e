/*
 * Tests ICompanyService and IAgencyService on the SQLite database, covering company and agency
 * create, update, soft delete and GDPR blanking, and granting a user access to agencies. The
 * helpers create rows through the service and then find the new id by looking the name up in
 * GetAll, so names must be unique within a test.
 */
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Garvilor.User.Tests
{
    public class CompanyAgencyTests : TestBase
    {
        private ICompanyService Companies => Get<ICompanyService>();
        private IAgencyService Agencies => Get<IAgencyService>();

        private int AddCompany(string name)
        {
            Companies.Add(new CompanyRegisterModel { CompanyName = name, Email = name + "@mail.vn" });
            // Single throws if two listed companies share the name, or if the new company is not
            // listed.
            return Companies.GetAll().Single(x => x.CompanyName == name).CompanyId;
        }

        private int AddAgency(int companyId, string name)
        {
            Agencies.Add(new AgencyRegisterModel { CompanyId = companyId, AgencyName = name, Phone = "028" });
            // The agency id is looked up among the company's listed agencies only.
            return Agencies.GetAll(companyId).Single(x => x.AgencyName == name).AgencyId;
        }

        [Fact]
        public void Companies_AreAddedUpdatedAndSoftDeleted()
        {
            var keptId = AddCompany("Kept");
            var deletedId = AddCompany("Deleted");

            Companies.Update(new CompanyUpdateModel { CompanyId = keptId, CompanyName = "Renamed", TaxCode = "0301" });
            Assert.Equal(HttpStatusCode.OK, Companies.Delete(deletedId).StatusCode);

            var all = Companies.GetAll().ToList();
            Assert.Equal("Renamed", Assert.Single(all).CompanyName);
            Assert.Equal("0301", Companies.Get(keptId).TaxCode);
            // Delete is soft. GetAll leaves the deleted company out, but Get by id still returns
            // it with its name unchanged.
            Assert.Equal("Deleted", Companies.Get(deletedId).CompanyName);

            // Update, Delete and GDPRRemoved on the unknown id 999 all answer NotFound.
            Assert.Equal(HttpStatusCode.NotFound, Companies.Update(new CompanyUpdateModel { CompanyId = 999 }).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Companies.Delete(999).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Companies.GDPRRemoved(999).StatusCode);
        }

        [Fact]
        public void GDPRRemoved_BlanksCompanyAndItsAgencies()
        {
            var companyId = AddCompany("Gdpr");
            AddAgency(companyId, "Branch 1");
            AddAgency(companyId, "Branch 2");

            Assert.Equal(HttpStatusCode.OK, Companies.GDPRRemoved(companyId).StatusCode);

            // GDPRRemoved overwrites the name with "**" and drops the company from GetAll. Get by
            // id still finds it.
            Assert.Equal("**", Companies.Get(companyId).CompanyName);
            Assert.Empty(Companies.GetAll());
            Assert.Empty(Agencies.GetAll(companyId));
            // Assert.All over every agency row holds here only because this database contains just
            // this company's two agencies. Each of them must end with the name "**", IsDisable set
            // and IsGDPRRemoved set.
            Assert.All(Context.Agencies.ToList(), a => Assert.True(a.AgencyName == "**" && a.IsDisable && a.IsGDPRRemoved));
        }

        [Fact]
        public void Agencies_AreAddedUpdatedAndDisabled()
        {
            var companyId = AddCompany("Owner");
            var agencyId = AddAgency(companyId, "Branch");

            var updated = Agencies.Update(new AgencyUpdateModel { AgencyId = agencyId, AgencyName = "Main branch", Address = "Q1" });
            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
            Assert.Equal("Main branch", Agencies.Get(agencyId).AgencyName);

            Agencies.Delete(agencyId);
            // Deleting an agency only disables it, so Get by id still returns it with IsDisable
            // true.
            Assert.True(Agencies.Get(agencyId).IsDisable);
            // A company created afterwards starts with an empty agency list.
            Assert.Empty(Agencies.GetAll(AddCompany("Other")));

            // Update and Delete on the unknown id 999 answer NotFound.
            Assert.Equal(HttpStatusCode.NotFound, Agencies.Update(new AgencyUpdateModel { AgencyId = 999 }).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Agencies.Delete(999).StatusCode);
        }

        [Fact]
        public void GrandUserPermission_AddsAndRemovesAgenciesOfTheCompanyOnly()
        {
            var companyId = AddCompany("Owner");
            var first = AddAgency(companyId, "A");
            var second = AddAgency(companyId, "B");
            var otherCompanyId = AddCompany("Other");
            var foreign = AddAgency(otherCompanyId, "C");
            var user = CreateUser("staff", "+84900000001");

            Agencies.GrandUserPermission(new AgencyUserRegisterModel { CompanyId = otherCompanyId, UserId = user.Id, AgencyIds = new List<int> { foreign } });
            Agencies.GrandUserPermission(new AgencyUserRegisterModel { CompanyId = companyId, UserId = user.Id, AgencyIds = new List<int> { first } });
            Agencies.GrandUserPermission(new AgencyUserRegisterModel { CompanyId = companyId, UserId = user.Id, AgencyIds = new List<int> { second } });
            // A grant for a company replaces the user's agencies in that company: "first" is gone
            // once "second" is granted. The grant for the other company is kept. Ordering by id
            // gives "second" before "foreign" because "second" was created first.
            Assert.Equal(new[] { second, foreign }, Context.UserAgencies.Where(x => x.ApplicationUserId == user.Id).Select(x => x.AgencyId).OrderBy(x => x).ToList());

            var refused = Agencies.GrandUserPermission(new AgencyUserRegisterModel { CompanyId = companyId, UserId = user.Id, AgencyIds = new List<int> { foreign } });
            // Asking, under one company, for an agency that belongs to another company is refused
            // with BadRequest.
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        }
    }
}
