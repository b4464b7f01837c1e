/*
 * Manages agency records in the Entity Framework context: adding, disabling, reading, listing per
 * company, updating, and setting which of a company's agencies a user is linked to. Each write
 * method starts from an empty GarvilorActionResult. It returns a NotFound or BadRequest result
 * from GarvilorActionResultUtil when a check fails, and otherwise calls SaveChanges once before
 * returning. AutoMapper converts between models and entities in both directions.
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
using System.Linq.Expressions;

namespace Garvilor.User.Service.Service
{
    public class AgencyService : ServiceBase, IAgencyService
    {
        public AgencyService(GarvilorContext context, IMapper mapper) : base(context, mapper)
        {
        }

        public GarvilorActionResult Add(AgencyRegisterModel model)
        {
            var result = new GarvilorActionResult();
            var agency = _mapper.Map<Agency>(model);

            _context.Agencies.Add(agency);
            _context.SaveChanges();

            return result;
        }

        public GarvilorActionResult Delete(int id)
        {
            var result = new GarvilorActionResult();
            var agency = _context.Agencies.Find(id);
            if (agency == null)
            {
                result = GarvilorActionResultUtil.NotFound();
                return result;
            }

            // The row is kept; deleting only sets IsDisable, the same flag Update writes.
            agency.IsDisable = true;
            _context.SaveChanges();

            return result;
        }

        public AgencyViewModel Get(int id)
        {
            var agency = _context.Agencies.Find(id);
            // AutoMapper maps a null source to null by default, so an unknown id yields null
            // instead of an error result.
            var result = _mapper.Map<AgencyViewModel>(agency);

            return result;
        }

        public IEnumerable<AgencyViewModel> GetAll(int companyId)
        {
            // GDPR-removed agencies are excluded while disabled ones are still listed;
            // AsNoTracking suits this read-only query.
            var agencies = _context.Agencies
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && !x.IsGDPRRemoved)
                .ToList();

            var result = _mapper.Map<List<AgencyViewModel>>(agencies);

            return result.AsEnumerable();
        }

        public GarvilorActionResult Update(AgencyUpdateModel model)
        {
            var result = new GarvilorActionResult();
            var agency = _context.Agencies.Find(model.AgencyId);
            if (agency == null)
            {
                result = GarvilorActionResultUtil.NotFound();
                return result;
            }

            // Only these five fields are copied, so CompanyId and any other columns keep their
            // stored values.
            agency.AgencyName = model.AgencyName;
            agency.Address = model.Address;
            agency.Phone = model.Phone;
            agency.Fax = model.Fax;
            agency.IsDisable = model.IsDisable;

            _context.SaveChanges();

            return result;
        }

        public GarvilorActionResult GrandUserPermission(AgencyUserRegisterModel model)
        {
            var result = new GarvilorActionResult();

            // existing holds every agency id of the model's company; it is both the set of allowed
            // ids and the scope of the links this call may change.
            var existing = _context.Agencies
                .AsNoTracking()
                .Where(x => x.CompanyId == model.CompanyId)
                .Select(x => x.AgencyId)
                .ToList();

            if(existing == null)
            {
                result = GarvilorActionResultUtil.NotFound();
                return result;
            }

            // Any id outside the company rejects the whole request before anything changes, e.g.
            // company agencies {1,2} with request {2,5} gives BadRequest.
            if (model.AgencyIds.Any(x => !existing.Contains(x)))
            {
                result = GarvilorActionResultUtil.BadRequest();
                return result;
            }


            // The user's links to agencies of other companies are not loaded, so this call leaves
            // them as they are.
            var userAgency = _context.UserAgencies
                .Where(x => x.ApplicationUserId == model.UserId && existing.Contains(x.AgencyId))
                .ToList();

            // Example: current links {1,2}, requested {2,3}: removes holds 1, adds holds 3, and
            // the link to 2 is untouched.
            var removes = userAgency.Where(x => !model.AgencyIds.Contains(x.AgencyId));
            if (removes.Any())
            {
                foreach (var u in removes)
                {
                    _context.UserAgencies.Remove(u);
                }
            }

            // Each occurrence of an id in AgencyIds that has no current link produces its own new
            // UserAgency, so a duplicated id yields two adds.
            var adds = model.AgencyIds.Where(x => !userAgency.Any(a => a.AgencyId == x));
            if (adds.Any())
            {
                foreach (var u in adds)
                {
                    _context.UserAgencies.Add(new UserAgency
                    {
                        ApplicationUserId = model.UserId,
                        AgencyId = u
                    });
                }
            }

            // Removals and additions are committed together by this one SaveChanges.
            _context.SaveChanges();

            return result;
        }
    }
}
