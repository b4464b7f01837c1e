/*
 * Shared compile-time values: cache and AppSettings key strings, upload byte limits and three
 * short-backed enums. Being const, they are copied into other assemblies at build time, so those
 * assemblies need a rebuild when a value changes.
 */
namespace Garvilor.User.Base
{
    public static class Constants
    {
        public const string CACHE_KEY_RESOURCE_FILE = "resource_file";
        public const string CACHE_KEY_DATABASES = "databases";

        // Keys of rows in the AppSettings table.
        public const string APPSETTINGS_FILEUPLOAD_IMAGE_URL = "FILEUPLOAD_IMAGE_URL";
        public const string APPSETTINGS_EXTERNAL_FACEBOOK_API_URL = "EXTERNAL_FACEBOOK_API_URL";
        public const string APPSETTINGS_EXTERNAL_ZALO_API_URL = "EXTERNAL_ZALO_API_URL";
        /// <summary>
        /// AppSettingsUtil.GetAppSettingString returns null for any of these keys missing from the
        /// loaded rows.
        /// </summary>
        public const string APPSETTINGS_SMS_BASE_URL = "SMS_BASE_URL";
        public const string APPSETTINGS_SMS_BRANDNAME = "SMS_BRANDNAME";
        public const string APPSETTINGS_SMS_USERNAME = "SMS_USERNAME";
        public const string APPSETTINGS_SMS_PASSWORD = "SMS_PASSWORD";
        public const string APPSETTINGS_SMS_OTP_TEMPLATE = "SMS_OTP_TEMPLATE";

        // Largest upload, in bytes.
        public const int IMAGE_MAX_SIZE_AVATAR = 2 * 1024 * 1024;
        /// <summary>
        /// The avatar limit works out to 2,097,152 bytes and this one to 5,242,880.
        /// FileUtils.UploadImage rejects only content longer than the maxSize it receives, so a
        /// file of exactly the limit passes.
        /// </summary>
        public const int IMAGE_MAX_SIZE_PERSONAL_CARD = 5 * 1024 * 1024;
    }

    /// <summary>
    /// With 0 as its only member, default(RelationShip) is NA.
    /// </summary>
    public enum RelationShip : short
    {
        NA = 0
    }

    /// <summary>
    /// Numbering starts at 1, so an unset field (0) matches no named member.
    /// </summary>
    public enum UserType : short
    {
        PharmacyClinic = 1,
        SchoolPharmacyClinic = 2,
        MilitarySchoolPharmacyClinic = 3,
        HospitalPharmacyClinic = 4
    }

    public enum ClinicActionType : short
    {
        View = 1,
        Like = 2,
        Share = 3
    }
}
