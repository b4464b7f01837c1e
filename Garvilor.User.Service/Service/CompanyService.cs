/*
 * Handles adding, reading, updating, soft-deleting and anonymising company records through the
 * database context and mapper inherited from ServiceBase. Delete, Update and GDPRRemoved look up
 * the row by id, change the tracked entity in place and persist it with SaveChanges. They return a
 * not-found result when no row matches and a default result otherwise. Flagged rows stay in the
 * table, and GetAll hides those marked deleted.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Garvilor.User.Infrastructure.Data;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service.ActionResult;
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Interface;
using System.Collections.Generic;
using System.Linq;

namespace Garvilor.User.Service.Service
{
    public class CompanyService : ServiceBase, ICompanyService
    {
        public CompanyService(GarvilorContext context, IMapper mapper) : base(context, mapper)
        {
        }
        public GarvilorActionResult Add(CompanyRegisterModel model)
        {
            GarvilorActionResult result = new GarvilorActionResult();
            // The mapped entity is saved as given, with no check for an existing company holding
            // the same data.
            Company company = _mapper.Map<Company>(model);
            _context.Companys.Add(company);
            _context.SaveChanges();
            return result;
        }

        public GarvilorActionResult Delete(int id)
        {
            GarvilorActionResult result = new GarvilorActionResult();
            Company company = _context.Companys.Find(id);
            if (company == null)
            {
                result = GarvilorActionResultUtil.NotFound();
                return result;
            }
            // Soft delete: both flags are set and the row is kept, so GetAll no longer lists it
            // but Get by id still finds it.
            company.IsDisable = true;
            company.IsDeleted = true;
            _context.SaveChanges();
            return result;
        }

        public CompanyViewModel Get(int id)
        {
            // Unlike GetAll, this lookup ignores IsDeleted, so soft-deleted and anonymised
            // companies are still returned.
            Company company = _context.Companys.Find(id);
            return _mapper.Map<CompanyViewModel>(company);
        }

        public IEnumerable<CompanyViewModel> GetAll()
        {
            // The query is read-only, so tracking is skipped.
            var companys = _context.Companys.AsNoTracking().Where(x => !x.IsDeleted).ToList();
            var companyModels = _mapper.Map<List<CompanyViewModel>>(companys);

            return companyModels.AsEnumerable();
        }

        public GarvilorActionResult Update(CompanyUpdateModel model)
        {
            GarvilorActionResult result = new GarvilorActionResult();
            Company company = _context.Companys.Find(model.CompanyId);
            if (company == null)
            {
                result = GarvilorActionResultUtil.NotFound();
                return result;
            }
            // IsDeleted is left as it is, while IsDisable is taken from the model, so an update
            // can re-enable a disabled company.
            company.CompanyName = model.CompanyName;
            company.Address = model.Address;
            company.Phone = model.Phone;
            company.Fax = model.Fax;
            company.Email = model.Email;
            company.TaxCode = model.TaxCode;
            company.IsDisable = model.IsDisable;
            _context.SaveChanges();

            return result;
        }

        public GarvilorActionResult GDPRRemoved(int id)
        {
            GarvilorActionResult result = new GarvilorActionResult();
            // Include loads the Agencies in the same query so the loop below can overwrite them.
            Company company = _context.Companys.Where(x => x.CompanyId == id).Include(x => x.Agencies).FirstOrDefault();
            if (company == null)
            {
                result = GarvilorActionResultUtil.NotFound();
                return result;
            }
            company.CompanyName = "**";
            company.Address = "**";
            company.Phone = "**";
            company.Fax = "**";
            company.Email = "**";
            company.TaxCode = "**";
            company.IsDisable = true;
            company.IsDeleted = true;
            company.IsGDPRRemoved = true;

            // Agencies are masked and disabled but not marked deleted.
            foreach (var agency in company.Agencies)
            {
                agency.Address = "**";
                agency.AgencyName = "**";
                agency.Fax = "**";
                agency.Phone = "**";
                agency.IsDisable = true;
                agency.IsGDPRRemoved = true;
            }
            // A single save writes the company and all of its agency changes together.
            _context.SaveChanges();
            return result;
        }
    }
}
