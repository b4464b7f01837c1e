/*
 * Identity user with an int key, extended with the company and application it belongs to, personal
 * and ID-card data, a ward/district/province address, rating and counters, external-login ids and
 * flags, deactivation and GDPR flags, and audit stamps. The three location strings are foreign
 * keys to the string ids of Ward, District and Province, and each user owns a list of UserAction
 * rows.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Garvilor.User.Infrastructure.Entity
{
    public class ApplicationUser : IdentityUser<int>
    {
        public int CompanyId { get; set; }
        public int ApplicationId { get; set; }
        public string FullName { get; set; }
        public short Gender { get; set; }
        public DateTime? BirthDay { get; set; }
        public string PersonalNumber { get; set; }
        public string Address { get; set; }
        // Ids of the ward, district and province that the objects below point at.
        public string Ward { get; set; }
        public string District { get; set; }
        public string Province { get; set; }
        /// <summary>
        /// ForeignKey on a navigation names the key property, so Ward holds a Ward.Id and
        /// WardObject is the row it points at; the next two pairs work the same way.
        /// </summary>
        [ForeignKey(nameof(Ward))]
        public Ward WardObject { get; set; }
        [ForeignKey(nameof(District))]
        public District DistrictObject { get; set; }
        [ForeignKey(nameof(Province))]
        public Province ProvinceObject { get; set; }
        public string National { get; set; }
        public string Avatar { get; set; }
        public string Barcode { get; set; }
        public string IDFront { get; set; }
        public string IDBack { get; set; }
        public double Rating { get; set; }
        public int NotifyUnread { get; set; }
        public bool IsEmployee { get; set; }
        public short UserType { get; set; }
        public string Specialist { get; set; }
        public int TotalView { get; set; }
        public int TotalLike { get; set; }
        public int TotalShare { get; set; }
        public string FaceBookId { get; set; }
        public string ZaloId { get; set; }
        public bool IsFacebookUser { get; set; }
        public bool IsZaloUser { get; set; }
        public bool IsGoogleUser { get; set; }
        public bool InActive { get; set; }
        public DateTime? InActiveOn { get; set; }
        public bool IsGDPRRemoved { get; set; }
        public DateTime? CreateOn { get; set; }
        public int CreateBy { get; set; }
        public DateTime? ChangeOn { get; set; }
        public int ChangeBy { get; set; }
        /// <summary>
        /// On a collection the attribute names the dependent's property, so each UserAction whose
        /// ClinicId equals this user's Id belongs to this list; it starts empty so a new user needs
        /// no null check.
        /// </summary>
        [ForeignKey(nameof(UserAction.ClinicId))]
        public ICollection<UserAction> UserActions { get; set; } = new List<UserAction>();
    }
}
