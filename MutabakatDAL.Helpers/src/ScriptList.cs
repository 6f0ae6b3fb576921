/*
 * Enumerates three scripts with explicit values 0 to 2, each naming its script text file through
 * the Description attribute.
 */
using System.ComponentModel;

namespace MutabakatDAL.Helpers
{
    public enum ScriptList
    {
        [Description("scrFncCaHar.txt")]
        _Lannezo_Fnc_Mutabakat_CariHareket = 0,

        [Description("scrFncCaHarAltCariler.txt")]
        _Lannezo_Fnc_Mutabakat_CariHareket_AltCariler = 1,
        
        [Description("scrCaHarAltCarilerListesi.txt")]
        _Lannezo_Fnc_Mutabakat_CariHareket_AltCarilerListesi = 2,
    };
}
