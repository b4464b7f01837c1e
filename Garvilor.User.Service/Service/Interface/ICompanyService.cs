/*
 * Contract for companies: writes and GDPR removal return a GarvilorActionResult, while the two
 * reads return view models directly.
 */
using Garvilor.User.Service.ActionResult;
using Garvilor.User.Service.Model;
using System.Collections.Generic;

namespace Garvilor.User.Service.Service.Interface
{
    public interface ICompanyService
    {
        GarvilorActionResult Add(CompanyRegisterModel model);
        GarvilorActionResult Delete(int id);
        CompanyViewModel Get(int id);
        IEnumerable<CompanyViewModel> GetAll();
        GarvilorActionResult Update(CompanyUpdateModel model);
        GarvilorActionResult GDPRRemoved(int id);
    }
}
