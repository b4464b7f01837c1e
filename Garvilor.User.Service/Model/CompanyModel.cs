/*
 * Request and view shapes for companies and agencies, built by inheritance: each update model adds
 * the key and the disable flag to its register model, and each view model adds nothing to its
 * update model.
 */
using System.Collections.Generic;

namespace Garvilor.User.Service.Model
{
    public class CompanyRegisterModel
    {
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string TaxCode { get; set; }
    }

    public class CompanyUpdateModel : CompanyRegisterModel
    {
        public int CompanyId { get; set; }
        public bool IsDisable { get; set; }
    }

    /// <summary>
    /// Empty subclass, so the view exposes exactly the update fields and not IsDeleted or
    /// IsGDPRRemoved.
    /// </summary>
    public class CompanyViewModel : CompanyUpdateModel
    {
    }

    public class AgencyRegisterModel
    {
        public int CompanyId { get; set; }
        public string AgencyName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
    }

    public class AgencyUpdateModel : AgencyRegisterModel
    {
        public int AgencyId { get; set; }
        public bool IsDisable { get; set; }
    }

    public class AgencyViewModel : AgencyUpdateModel
    {
    }

    /// <summary>
    /// Names one user and the agencies of one company to grant to that user.
    /// </summary>
    public class AgencyUserRegisterModel
    {
        public int CompanyId { get; set; }
        public int UserId { get; set; }
        public List<int> AgencyIds { get; set; }
    }
}
