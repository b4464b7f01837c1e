/*
 * Location tables keyed by strings, each level pointing at its parent's Id through ProvinceId or
 * DistrictId, plus a key-value settings table.
 */
using System.ComponentModel.DataAnnotations;

namespace Garvilor.User.Infrastructure.Entity
{
    public class Province
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Ordering { get; set; }
    }

    public class District
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ProvinceId { get; set; }
    }

    public class Ward
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DistrictId { get; set; }
    }

    public class AppSetting
    {
        /// <summary>
        /// Needed because the type has neither Id nor AppSettingId, so convention would find no
        /// key.
        /// </summary>
        [Key]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
