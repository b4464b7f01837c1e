/*
 * User shapes: three read views of an ApplicationUser at different depths (basic, full, clinic), a
 * profile update and two upload inputs that carry images as bytes, a list of clinic ids, and a
 * device-token registration.
 */
using System;
using System.Collections.Generic;

namespace Garvilor.User.Service.Model
{
    /// <summary>
    /// Int Id, unlike UserViewModel, whose Id is a string.
    /// </summary>
    public class UserBasicViewModel
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Avatar { get; set; }
        public string Barcode { get; set; }
    }

    /// <summary>
    /// Filled by the profile's map: each location arrives as an id and a name, and Id is the user's
    /// int key as text.
    /// </summary>
    public class UserViewModel
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string WardId { get; set; }
        public string Ward { get; set; }
        public string DistrictId { get; set; }
        public string District { get; set; }
        public string ProvinceId { get; set; }
        public string Province { get; set; }
        public string National { get; set; }
        /// <summary>
        /// Not nullable while the entity's BirthDay is, so a user without a birthday maps to the
        /// default DateTime.
        /// </summary>
        public DateTime BirthDay { get; set; }
        public short Gender { get; set; }
        public string Avatar { get; set; }
        public string PersonalNumber { get; set; }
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
        /// <summary>
        /// ApplicationUser has no Token member, so mapping leaves this null.
        /// </summary>
        public string Token { get; set; }
    }

    public class UserUpdateModel
    {
        public string FullName { get; set; }
        public short Gender { get; set; }
        public DateTime? BirthDay { get; set; }
        public string PersonalNumber { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string Ward { get; set; }
        public string District { get; set; }
        public string Province { get; set; }
        public string National { get; set; }
        /// <summary>
        /// Images arrive as bytes while ApplicationUser keeps Avatar, IDFront and IDBack as
        /// strings, so these cannot be copied across directly.
        /// </summary>
        public byte[] Avatar { get; set; }
        public byte[] IdCardFront { get; set; }
        public byte[] IdCardBack { get; set; }
    }

    public class UserUploadAvatarModel
    {
        public byte[] Avatar { get; set; }
    }

    public class UserUploadPersonalCardModel
    {
        public byte[] FrontPersonalCard { get; set; }
        public byte[] BackPersonalCard { get; set; }
    }

    public class ClinicRequestModel
    {
        /// <summary>
        /// ClinicViewModel is mapped from ApplicationUser, so these are user ids.
        /// </summary>
        public List<int> ClinicIds { get; set; }
    }

    /// <summary>
    /// Public subset of ApplicationUser: identity, address, type, specialty, rating and counters.
    /// </summary>
    public class ClinicViewModel
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string Avatar { get; set; }
        public string Address { get; set; }
        public short UserType { get; set; }
        public string Specialist { get; set; }
        public double Rating { get; set; }
        public int TotalView { get; set; }
        public int TotalLike { get; set; }
        public int TotalShare { get; set; }
    }

    public class CreateDeviceTokenInput
    {
        public string DeviceToken { get; set; }
        public string AppId { get; set; }
        public bool Actived { get; set; }
    }
}
