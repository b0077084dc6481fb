using System;
using System.IO;

namespace Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The folder that holds wave2cloud.exe: WAVE2CLOUD_PATH, else the running program's folder.
        /// </summary>
        public static string Wave2CloudPath()
        {
            string path = Environment.GetEnvironmentVariable("WAVE2CLOUD_PATH");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.GetDirectoryName(typeof(StringUtils).Assembly.Location);
            }
            return path.TrimEnd('/', '\\');
        }
    }
}
