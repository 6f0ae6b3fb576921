/*
 * Each test opens a fresh Tarayici against the one shared Site, so no cookies or session carry
 * over between tests. The tests check the start page, the log page and its log entry, the redirect
 * of an unknown page to Hata.aspx, and that Sonuc.aspx opens without a session.
 */
using System.IO;
using Xunit;

namespace MutabakatCevap.Tests
{
    [Collection("Site")]
    public class SiteTests
    {
        readonly Site site;

        public SiteTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void BaslangicSayfasiAcilir()
        {
            Tarayici tarayici = new Tarayici(site);
            tarayici.Ac("/");
            Assert.Contains("Online mutabakat sistemi", tarayici.Sayfa);
        }

        [Fact]
        public void LogSayfasiZiyaretiLogaYazarVeLogKlasorunuGosterir()
        {
            Tarayici tarayici = new Tarayici(site);
            // The log length is taken before the visit so YeniLog returns only entries written by
            // this request; tests in one xUnit collection do not run in parallel.
            long uzunluk = site.LogUzunlugu();
            tarayici.Ac("/bauLogs.aspx");
            Assert.Equal(Path.Combine(site.WebKoku, "App_Data", "Logs"), tarayici.Etiket("lblLogYolu"));
            Assert.Contains("Log sayfasına bakıldı", site.YeniLog(uzunluk));
        }

        [Fact]
        public void BeklenmeyenHataHataSayfasiniGosterir()
        {
            Tarayici tarayici = new Tarayici(site);
            tarayici.Ac("/Yok.aspx");
            Assert.Equal("/Hata.aspx", tarayici.Yol);
            Assert.Contains("Bir hata oluştu", tarayici.Sayfa);
        }

        [Fact]
        public void SonucSayfasiOturumOlmadanDaAcilir()
        {
            Tarayici tarayici = new Tarayici(site);
            tarayici.Ac("/Sonuc.aspx");
            Assert.Equal("/Sonuc.aspx", tarayici.Yol);
            Assert.Equal("Saygılarımızla.", tarayici.Etiket("lblBsBelgeTutari"));
        }
    }
}
