using Microsoft.AspNetCore.Http;

namespace Garvilor.User.Service.Service.Base
{
    public static class UserUtils
    {
        /// <summary>
        /// The "id" claim of the current request's user; 0 without one.
        /// </summary>
        public static int GetUserId()
        {
            var claim = new HttpContextAccessor().HttpContext?.User?.FindFirst("id");
            return int.TryParse(claim?.Value, out var id) ? id : 0;
        }

        /// <summary>
        /// The one form phone numbers are stored in: 0912345678 and 84912345678 give +84912345678.
        /// </summary>
        public static string GetPhoneNumber(string phoneNumber)
        {
            var phone = phoneNumber?.Trim();
            if (phone == null || !long.TryParse(phone, out _))
            {
                return phoneNumber;
            }
            if (phone.StartsWith("0"))
            {
                return "+84" + phone.Substring(1);
            }
            return phone.StartsWith("84") ? "+" + phone : phoneNumber;
        }

        public static string GenerateBarCode(string prefix, int id)
        {
            return prefix + id.ToString("D10");
        }
    }
}
