using System;
using System.IO;

namespace Garvilor.User.Base.Utils
{
    public static class FileUtils
    {
        public static string UploadImage(byte[] content, string folderName, string fileName, int maxSize)
        {
            if (content.Length > maxSize)
            {
                throw new ArgumentException($"Ảnh vượt quá dung lượng cho phép ({maxSize} bytes).");
            }
            return UploadFile(content, folderName, fileName);
        }

        /// <summary>
        /// Writes the file into the folder and returns the name it is stored under.
        /// </summary>
        public static string UploadFile(byte[] content, string folderName, string fileName)
        {
            Directory.CreateDirectory(folderName);
            File.WriteAllBytes(Path.Combine(folderName, fileName), content);
            return fileName;
        }
    }
}
