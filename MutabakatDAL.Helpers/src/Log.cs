/*
 * Appends timestamped lines to Log.txt in the folder from FileOperation.GetIisLogPath, through one
 * shared Log instance. The exception overloads turn the exception into text and pass it to the
 * string overload.
 */
using System;
using System.IO;

namespace MutabakatDAL.Helpers
{
    public class Log : ILog
    {
        private static readonly Log instance = new Log();
        private static readonly object kilit = new object();

        public static Log Instance
        {
            get { return instance; }
        }

        public void Yaz(string logMessage)
        {
            // The lock is static, so concurrent writers in this process append whole lines one
            // after another.
            lock (kilit)
            {
                File.AppendAllText(Path.Combine(FileOperation.GetIisLogPath(), "Log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + logMessage + Environment.NewLine);
            }
        }

        public void Yaz(Exception ex)
        {
            Yaz(ex.ToString());
        }

        public void Yaz(string tanimlayiciYazi, Exception ex)
        {
            Yaz(tanimlayiciYazi + " " + ex);
        }
    }
}
