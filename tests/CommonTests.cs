/*
 * Tests the settings loader and ICommonService. Rows in the AppSettings table are copied into the
 * process-wide AppSettingsUtil, reference lists are read by name from a data folder, and
 * provinces, districts and wards are looked up. Each test seeds rows through Context and then
 * reads them back through a service.
 */
using Garvilor.User.Base.Utils;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Garvilor.User.Tests
{
    public class CommonTests : TestBase
    {
        [Fact]
        public void LoadAppSettings_FillsAppSettingsUtilFromTheTable()
        {
            Context.AppSettings.Add(new AppSetting { Key = "SMS_BRANDNAME", Value = "GARVILOR" });
            Context.SaveChanges();

            // LoadAppSettings fills AppSettingsUtil from the table, so the seeded key becomes
            // readable and a key missing from the table reads as null.
            Get<IAppSettingsService>().LoadAppSettings();

            Assert.Equal("GARVILOR", AppSettingsUtil.GetAppSettingString("SMS_BRANDNAME"));
            Assert.Null(AppSettingsUtil.GetAppSettingString("MISSING"));
        }

        [Fact]
        public void GetDataValues_ReadsTheDataFolderAndRefusesPathsOutsideIt()
        {
            var common = Get<ICommonService>();

            // "Nationals" names a list in the data folder. Each entry is read as a string map, and
            // one of them has Id "VN".
            var values = (List<Dictionary<string, string>>)common.GetDataValues<Dictionary<string, string>>("Nationals").Data;
            Assert.Contains(values, x => x["Id"] == "VN");

            // A name that climbs out of the folder with ".." gets BadRequest instead of a read.
            Assert.Equal(HttpStatusCode.BadRequest, common.GetDataValues<object>("../../secret").StatusCode);
        }

        [Fact]
        public void Locations_AreListedAndGroupedByParent()
        {
            Context.Provinces.AddRange(new Province { Id = "79", Name = "Hồ Chí Minh", Ordering = 2 }, new Province { Id = "01", Name = "Hà Nội", Ordering = 1 });
            Context.District.AddRange(new District { Id = "760", Name = "Quận 1", ProvinceId = "79" }, new District { Id = "001", Name = "Ba Đình", ProvinceId = "01" });
            Context.Wards.Add(new Ward { Id = "26734", Name = "Bến Nghé", DistrictId = "760" });
            Context.SaveChanges();
            var common = Get<ICommonService>();

            var provinces = ((IEnumerable<ProvinceModel>)common.GetProvinces().Data).Select(x => x.Id);
            // The provinces come back as "79" then "01", although "01" has the lower Ordering
            // value.
            Assert.Equal(new[] { "79", "01" }, provinces);
            // With no province id, GetDistricts returns every district. With "79" it returns only
            // Quận 1, and an unknown id gives an empty list rather than an error.
            Assert.Equal(2, ((IEnumerable<DistrictModel>)common.GetDistricts().Data).Count());
            Assert.Equal("Quận 1", Assert.Single((List<DistrictModel>)common.GetDistricts("79").Data).Name);
            Assert.Empty((List<DistrictModel>)common.GetDistricts("99").Data);
            Assert.Equal("Bến Nghé", Assert.Single((List<WardModel>)common.GetWards("760").Data).Name);
            // Wards are grouped by DistrictId. "001" has no ward, so its list is empty.
            Assert.Empty((List<WardModel>)common.GetWards("001").Data);
        }
    }
}
