using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Brironix.ERPAnalyser.Schema
{
    /// <summary>
    /// A file that belongs to the report: uploaded beside it, and saved next to a local report.
    /// </summary>
    public class FileAsset
    {
        public string LocalFilePath { get; set; }
        public string FileHash { get; set; }
        public string CloudFolder { get; set; }
        public string CloudFilename { get; set; }

        /// <summary>
        /// Sets the path and the hash of the file's content; CloudFolder is "category/otherPath",
        /// or only "category" when otherPath is empty.
        /// </summary>
        public void SetLocalFilePath(string path, CloudFolderCategoryType category, string otherPath)
        {
            LocalFilePath = path;
            CloudFolder = string.IsNullOrEmpty(otherPath) ? category.ToString() : $"{category}/{otherPath}";
            FileHash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));
        }

        /// <summary>
        /// Keeps the file's name and puts it in the given folder; the file itself is not touched.
        /// An asset without a file keeps no path.
        /// </summary>
        public void CorrectParentFolderOfLocalFilePath(string folder)
        {
            if (LocalFilePath != null)
            {
                LocalFilePath = Path.Combine(folder, LocalFilePath.Split('\\', '/').Last());
            }
        }

        public void MoveLocalFileTo(string folder)
        {
            string newPath = Path.Combine(folder, Path.GetFileName(LocalFilePath));
            File.Move(LocalFilePath, newPath, true);
            LocalFilePath = newPath;
        }
    }
}
