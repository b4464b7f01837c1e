/*
 * Contract for agencies: writes return a GarvilorActionResult, the two reads return view models
 * directly, GetAll lists one company's agencies, and GrandUserPermission assigns agencies to a
 * user.
 */
using Garvilor.User.Service.ActionResult;
using Garvilor.User.Service.Model;
using System.Collections.Generic;

namespace Garvilor.User.Service.Service.Interface
{
    public interface IAgencyService
    {
        GarvilorActionResult Add(AgencyRegisterModel model);
        GarvilorActionResult Delete(int id);
        AgencyViewModel Get(int id);
        IEnumerable<AgencyViewModel> GetAll(int companyId);
        GarvilorActionResult Update(AgencyUpdateModel model);
        GarvilorActionResult GrandUserPermission(AgencyUserRegisterModel model);
    }
}
