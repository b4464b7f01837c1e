/*
 * Read shapes for the three location levels, the same as the entities but without
 * Province.Ordering.
 */
namespace Garvilor.User.Service.Model
{
    public class ProvinceModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class DistrictModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ProvinceId { get; set; }
    }

    public class WardModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DistrictId { get; set; }
    }
}
