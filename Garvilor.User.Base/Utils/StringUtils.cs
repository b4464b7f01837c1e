/*
 * Turns an empty string into null so both read as absent.
 */
namespace Garvilor.User.Base.Utils
{
    public static class StringUtils
    {
        public static string GetNullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
