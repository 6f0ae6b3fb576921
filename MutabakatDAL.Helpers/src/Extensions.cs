using System;

namespace MutabakatDAL.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Bit kolonunun değeri; NULL false verir.
        /// </summary>
        public static bool ToBool(this object deger)
        {
            if (deger == null || deger == DBNull.Value)
            {
                return false;
            }
            return Convert.ToBoolean(deger);
        }
    }
}
