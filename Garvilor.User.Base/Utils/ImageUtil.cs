/*
 * Infers an image extension from the leading content bytes, testing the signatures in a fixed
 * order and returning the first match.
 */
using System.Linq;
using System.Text;

namespace Garvilor.User.Base.Utils
{
    public static class ImageUtil
    {
        /// <summary>
        /// Tells the file extension from the image's own header; null when it is no known image.
        /// </summary>
        public static string GetImageFileExtension(byte[] content)
        {
            if (StartsWith(content, 0x89, 0x50, 0x4E, 0x47)) return "png";
            if (StartsWith(content, 0xFF, 0xD8, 0xFF)) return "jpg";
            if (StartsWith(content, Encoding.ASCII.GetBytes("GIF8"))) return "gif";
            if (StartsWith(content, Encoding.ASCII.GetBytes("BM"))) return "bmp";
            // RIFF alone marks a generic container, so bytes 8 to 11 must also read WEBP. The
            // length check keeps GetString inside the array.
            if (StartsWith(content, Encoding.ASCII.GetBytes("RIFF")) && content.Length >= 12
                && Encoding.ASCII.GetString(content, 8, 4) == "WEBP") return "webp";
            return null;
        }

        private static bool StartsWith(byte[] content, params byte[] header)
        {
            // Content shorter than the header never matches, so an empty array falls through every
            // test to null.
            return content.Length >= header.Length && content.Take(header.Length).SequenceEqual(header);
        }
    }
}
