/*
 * Contract for lookup data: values read as T from a named file, and provinces, districts (all, or
 * one province's) and one district's wards.
 */
using Garvilor.User.Service.ActionResult;

namespace Garvilor.User.Service.Service.Interface
{
    public interface ICommonService
    {
        GarvilorActionResult GetDataValues<T>(string fileName);
        GarvilorActionResult GetProvinces();
        GarvilorActionResult GetDistricts(string provinceId);
        GarvilorActionResult GetDistricts();
        GarvilorActionResult GetWards(string districtId);
    }
}
