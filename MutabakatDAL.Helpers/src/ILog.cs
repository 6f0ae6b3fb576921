/*
 * Logging contract: Yaz accepts a message, an exception, or both together.
 */
using System;
using System.Data.Common;

namespace MutabakatDAL.Helpers
{
    public interface ILog
    {
        void Yaz(string logMessage);

        void Yaz(Exception ex);

        void Yaz(string tanimlayiciYazi, Exception ex);
    }
}
