/*
 * Explicit values fix CariHesap at 0 and BaBs at 1 regardless of order.
 */
namespace MutabakatDAL.Helpers
{
    public enum MutabakatTipi
    {
        CariHesap = 0,
        BaBs = 1,
    }
}
