using System;
using System.IO;

namespace MutabakatDAL.Helpers
{
    public static class FileOperation
    {
        /// <summary>
        /// Uygulamanın log klasörü: web kökünün App_Data\Logs klasörü, yoksa oluşturulur.
        /// </summary>
        public static string GetIisLogPath()
        {
            string klasor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Logs");
            Directory.CreateDirectory(klasor);
            return klasor;
        }
    }
}
