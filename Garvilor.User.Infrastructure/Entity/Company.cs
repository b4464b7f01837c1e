/*
 * Company and Agency form a one-to-many pair through Agency.CompanyId, and UserAgency joins users
 * to agencies by plain ids without navigations.
 */
using System.Collections.Generic;

namespace Garvilor.User.Infrastructure.Entity
{
    public class Company
    {
        /// <summary>
        /// Named after the type plus Id, so EF Core takes it as the key; AgencyId works the same
        /// way on Agency.
        /// </summary>
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string TaxCode { get; set; }
        public bool IsDisable { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsGDPRRemoved { get; set; }
        /// <summary>
        /// Starts empty so agencies can be added to a new company without a null check.
        /// </summary>
        public ICollection<Agency> Agencies { get; set; } = new List<Agency>();
    }

    public class Agency
    {
        public int AgencyId { get; set; }
        public int CompanyId { get; set; }
        public string AgencyName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public bool IsDisable { get; set; }
        public bool IsGDPRRemoved { get; set; }
    }

    public class UserAgency
    {
        public int Id { get; set; }
        public int ApplicationUserId { get; set; }
        public int AgencyId { get; set; }
    }
}
