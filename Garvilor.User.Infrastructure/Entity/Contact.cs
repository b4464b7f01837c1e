/*
 * Three standalone entities: contacts, push device tokens per user and app, and UserAction rows
 * tied to a user through ClinicId.
 */
using System;

namespace Garvilor.User.Infrastructure.Entity
{
    public class Contact
    {
        public int Id { get; set; }
        public bool Self { get; set; }
        public string FullName { get; set; }
        public DateTime? BirthDay { get; set; }
        public string PhoneNumber { get; set; }
        public short Gender { get; set; }
        public string PersonalNumber { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public short RelationShip { get; set; }
        // JSON list of the uploaded file names.
        public string Pharmacys { get; set; }
        public string Barcode { get; set; }
        public int CreateBy { get; set; }
    }

    public class DeviceToken
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ApplicationId { get; set; }
        public string AppId { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// IsActive and IsDeleted are separate flags, so a token can be inactive without being
        /// deleted.
        /// </summary>
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime LastUpdate { get; set; }
    }

    public class UserAction
    {
        public int Id { get; set; }
        /// <summary>
        /// Foreign key to ApplicationUser.Id, set by the ForeignKey attribute on
        /// ApplicationUser.UserActions rather than by a navigation here.
        /// </summary>
        public int ClinicId { get; set; }
        public short ActionType { get; set; }
        public int ByUserId { get; set; }
        public DateTime CreateOn { get; set; }
    }
}
