/*
 * End-to-end xUnit checks of the reconciliation answer site. Each test fills its own database
 * through the shared Site fixture, opens a record's link in a Tarayici and presses approve or
 * reject. It then checks the page reached, its labels, the stored answer columns, the mails the
 * fixture caught and the newly logged text. Tests that check a mail first write Parametreler,
 * which points SMTP at the given port and sets the recipient to Kime and the PDF flag.
 */
using System;
using System.Linq;
using Xunit;

namespace MutabakatCevap.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share a single Site instance and don't run in parallel with
    /// each other.
    /// </summary>
    [Collection("Site")]
    public class MutabakatTests
    {
        readonly Site site;
        string veritabani;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with a fresh database
        /// from VeritabaniOlustur; only the Site fixture is shared.
        /// </summary>
        public MutabakatTests(Site site)
        {
            this.site = site;
            veritabani = site.VeritabaniOlustur();
        }

        string Kime
        {
            // The recipient is the lower-cased database name at a fixed test domain, so
            // Mailler(Kime) returns only mails caused by this test's database.
            get { return veritabani.ToLowerInvariant() + "@firma.test"; }
        }

        /// <summary>
        /// Writes the parameters row: the SMTP host is loopback with the given port and no SSL, and
        /// the answer mail goes to Kime. ekOnay feeds the flag that tests compare with mail.Pdf,
        /// and the default kullaniciAdi leaves the separate SMTP login name empty.
        /// </summary>
        void Parametreler(int port, bool ekOnay = true, string kullaniciAdi = "")
        {
            site.Ekle(veritabani, "_Lannezo_Mutabakat_Parametreler", new
            {
                SubeKodu = 0, txtFirmaUnvani = "Firma A.Ş.", txtFirmaMailHesapAdi = "mutabakat@firma.test", txtFirmaMailHesapSifresi = "sifre",
                txtFirmaSMTP = "127.0.0.1", txtFirmaSMTPPort = port.ToString(), txtSSL = false, txtCevapMailHesapAdi = Kime,
                ce_BildirimMailiOnay = true, ce_BildirimMailEkineOnay = ekOnay, txtFirmaMailKullaniciAdi = kullaniciAdi
            });
        }

        /// <summary>
        /// Adds one reconciliation row under a fresh Guid and returns that Guid as the link key. By
        /// default the row still awaits an answer and carries a debit of 2500.75 with no credit.
        /// </summary>
        string Mutabakat(string tur, string durum = "Mail Gonderildi", decimal borc = 2500.75m, decimal alacak = 0m)
        {
            string guid = Guid.NewGuid().ToString();
            site.Ekle(veritabani, "_Lannezo_Mutabakat_Log", new
            {
                Guid = guid, Tur = tur, Durumu = durum, SubeKodu = 0, CariKodu = "120.01", CariAdi = "ÖRNEK TİCARET A.Ş.",
                Tarih = new DateTime(2024, 6, 3), OlusturmaTarihi = new DateTime(2024, 5, 31), BaBsBaslangicTarihi = new DateTime(2024, 5, 1),
                BaBsBitisTarihi = new DateTime(2024, 5, 31), BaBelgeAdet = 12, BaTutar = 45678.9m, BsBelgeAdet = 7, BsTutar = 1234.5m,
                ChBorc = borc, ChAlacak = alacak, dizaynHtmlKodu = "<h3>Mutabakat</h3><p>ÖRNEK TİCARET A.Ş.</p>"
            });
            return guid;
        }

        Tarayici Ac(string guid)
        {
            Tarayici tarayici = new Tarayici(site);
            tarayici.Ac(site.Link(guid, veritabani));
            return tarayici;
        }

        [Fact]
        public void LinkKayitTuruneVeDurumunaGoreSayfaAcar()
        {
            // The first page depends on Tur and Durumu: an awaiting BaBs row opens the BaBs page,
            // an awaiting Ch row opens the current-account page, and an answered row opens the
            // previously-answered page.
            Assert.Equal("/BaBsCevapla.aspx", Ac(Mutabakat("BaBs")).Yol);
            Assert.Equal("/ChCevapla.aspx", Ac(Mutabakat("Ch")).Yol);
            Assert.Equal("/OncedenCevaplanmis.aspx", Ac(Mutabakat("BaBs", "Onaylandi")).Yol);
        }

        [Fact]
        public void BaBsSayfasiDonemVeBelgeBilgileriniGosterir()
        {
            Tarayici tarayici = Ac(Mutabakat("BaBs"));
            Assert.Equal("Sayın : ÖRNEK TİCARET A.Ş.", tarayici.Etiket("lblFirmaUnvani"));
            Assert.StartsWith("03.06.2024 tarihinde", tarayici.Etiket("lblSatir1"));
            Assert.Contains("01 Mayıs 2024 ile 31 Mayıs 2024 tarihleri arası", tarayici.Etiket("lblSatir1"));
            Assert.Equal("BA Belge Sayısı : 12", tarayici.Etiket("lblBaBelgeSayisi"));
            // Expected amounts are formatted with {0:n2} in the test process's culture, so these
            // checks assume the site formats numbers in the same culture.
            Assert.Equal("BA Tutarı : " + string.Format("{0:n2}", 45678.9m), tarayici.Etiket("lblBaBelgeTutari"));
            Assert.Equal("BS Belge Sayısı : 7", tarayici.Etiket("lblBsBelgeSayisi"));
            Assert.Equal("BS Tutarı : " + string.Format("{0:n2}", 1234.5m), tarayici.Etiket("lblBsBelgeTutari"));
        }

        [Fact]
        public void CariHesapSayfasiBakiyeyiBorcAlacakYaDaSifirOlarakGosterir()
        {
            Tarayici tarayici = Ac(Mutabakat("Ch"));
            Assert.Equal("Sayın : ÖRNEK TİCARET A.Ş.", tarayici.Etiket("lblFirmaUnvani"));
            Assert.StartsWith("03.06.2024 tarihinde", tarayici.Etiket("lblSatir1"));
            Assert.Contains(" 31.05.2024 tarihi itibariyle", tarayici.Etiket("lblSatir2"));
            // A debit of 2500.75 with no credit ends in Borç. The next two cases give Alacak for a
            // credit of 310, and no word at all when both are zero, each with a trailing space.
            Assert.Equal("CH Bakiyesi : " + string.Format("{0:n2}", 2500.75m) + " TL. Borç ", tarayici.Etiket("lblBaBelgeTutari"));
            Assert.Equal("CH Bakiyesi : " + string.Format("{0:n2}", 310m) + " TL. Alacak ", Ac(Mutabakat("Ch", borc: 0m, alacak: 310m)).Etiket("lblBaBelgeTutari"));
            Assert.Equal("CH Bakiyesi : " + string.Format("{0:n2}", 0) + " TL. ", Ac(Mutabakat("Ch", borc: 0m)).Etiket("lblBaBelgeTutari"));
        }

        [Theory]
        [InlineData("BaBs", "BaBs Mutabakatı Onaylandı", true)]
        [InlineData("Ch", "Cari Hesap Mutabakatı Onaylandı", false)]
        public void OnayKaydedilirMailGonderilirSonucGosterilir(string tur, string konu, bool ekOnay)
        {
            Parametreler(site.SmtpPort, ekOnay);
            string guid = Mutabakat(tur);
            Tarayici tarayici = Ac(guid);
            // The explanation contains an ampersand: it is expected stored as typed but
            // HTML-encoded in the mail body.
            tarayici.Tikla("btnOnayla", "Ayşe Yılmaz", "Kayıtlar uyumlu & tam");

            Assert.Equal("Onaylandi", site.Oku(veritabani, "Durumu", guid));
            Assert.Equal("Ayşe Yılmaz", site.Oku(veritabani, "Cevaplayan", guid));
            Assert.Equal("Kayıtlar uyumlu & tam", site.Oku(veritabani, "CevapAciklama", guid));
            Assert.Equal(DateTime.Today, ((DateTime)site.Oku(veritabani, "CevaplananTarih", guid)).Date);
            Assert.Equal("127.0.0.1", site.Oku(veritabani, "CevaplayanIP", guid));

            // Single fails unless exactly one mail reached Kime, so a duplicate send also fails
            // the test.
            Mail mail = site.Mailler(Kime).Single();
            Assert.Equal(konu, mail.Konu);
            Assert.Contains("Cevaplayan Kişi: <b>Ayşe Yılmaz</b>", mail.Govde);
            Assert.Contains("Cevap Açıklaması: <b>Kayıtlar uyumlu &amp; tam</b>", mail.Govde);
            // The BaBs case sets ekOnay true and expects a PDF; the Ch case sets it false and
            // expects none.
            Assert.Equal(ekOnay, mail.Pdf);

            Assert.Equal("/Sonuc.aspx", tarayici.Yol);
            Assert.Equal(DateTime.Today.ToShortDateString() + " tarihinde Ayşe Yılmaz tarafından ilgili mutabakat formu", tarayici.Etiket("lblSatir1"));
            Assert.Equal("Kayıtlarımıza Onaylandi olarak kaydedilmiştir.", tarayici.Etiket("lblSatir2"));
        }

        [Theory]
        [InlineData("BaBs")]
        [InlineData("Ch")]
        public void OnayMailiAyriMailKullaniciAdiylaGirisYapar(string tur)
        {
            // Its Kullanicilar list is expected to hold exactly the separate login name, not the
            // sender account txtFirmaMailHesapAdi.
            GirisIsteyenSmtp smtp = new GirisIsteyenSmtp();
            Parametreler(smtp.Port, false, "mutabakat.kullanici");
            Ac(Mutabakat(tur)).Tikla("btnOnayla", "Ayşe Yılmaz", "");
            Assert.Equal(new[] { "mutabakat.kullanici" }, smtp.Kullanicilar);
        }

        [Theory]
        [InlineData("BaBs", "BaBs Mutabakatı Reddedildi")]
        [InlineData("Ch", "Cari Hesap Mutabakatı Reddedildi")]
        public void RedKaydedilirMailGonderilirSonucGosterilir(string tur, string konu)
        {
            Parametreler(site.SmtpPort);
            string guid = Mutabakat(tur);
            Tarayici tarayici = Ac(guid);
            tarayici.Tikla("btnReddet", "Ali Kaya", "Bakiye farklı");

            Assert.Equal("Reddedildi", site.Oku(veritabani, "Durumu", guid));
            Assert.Equal("Ali Kaya", site.Oku(veritabani, "Cevaplayan", guid));
            Mail mail = site.Mailler(Kime).Single();
            Assert.Equal(konu, mail.Konu);
            Assert.Contains("Cevap: <b>Reddedildi</b>", mail.Govde);
            // Parametreler left ekOnay true here, yet a rejection mail is expected to carry no
            // PDF.
            Assert.False(mail.Pdf);
            Assert.Equal("/Sonuc.aspx", tarayici.Yol);
            Assert.Equal("Kayıtlarımıza Reddedildi olarak kaydedilmiştir.", tarayici.Etiket("lblSatir2"));
        }

        [Fact]
        public void OncedenCevaplanmisSayfasiCevabiYaDaOkunamadiginiGosterir()
        {
            Parametreler(site.SmtpPort);
            Tarayici cevaplayan = Ac(Mutabakat("BaBs"));
            cevaplayan.Tikla("btnOnayla", "Ayşe Yılmaz", "");
            // The page is opened without a guid in the same Tarayici, so it has to find the
            // just-answered record from state the site kept for this browser.
            cevaplayan.Ac("/OncedenCevaplanmis.aspx");
            Assert.Equal("Sayın : ÖRNEK TİCARET A.Ş.", cevaplayan.Etiket("lblFirmaUnvani"));
            Assert.Equal(DateTime.Today.ToShortDateString() + " tarihinde Ayşe Yılmaz tarafından ilgili mutabakat formu cevaplanmıştır.", cevaplayan.Etiket("lblSatir1"));
            Assert.Equal("Kayıtlarımızda ilgili mutabakat Onaylandi olarak izlenmektedir.", cevaplayan.Etiket("lblSatir2"));

            // The stored name is shown as text.
            string guid = Guid.NewGuid().ToString();
            // A hand-made answered row with only a few columns. Its Cevaplayan holds angle
            // brackets, which the page is expected to show escaped rather than as markup.
            site.Ekle(veritabani, "_Lannezo_Mutabakat_Log", new
            {
                Guid = guid, Tur = "BaBs", Durumu = "Onaylandi", CariAdi = "ÖRNEK TİCARET A.Ş.", Cevaplayan = "Ayşe Yılmaz <ayse@ornek.test>",
                CevaplananTarih = new DateTime(2024, 6, 5)
            });
            Assert.Contains(" &lt;ayse@ornek.test&gt; tarafından", Ac(guid).Sayfa);

            // A link whose row is gone opens the current-account page; answering it leads here.
            Tarayici tarayici = Ac(Guid.NewGuid().ToString());
            tarayici.Tikla("btnOnayla", "Ali Kaya", "");
            Assert.Equal("/OncedenCevaplanmis.aspx", tarayici.Yol);
            Assert.Equal("Bilgiler okunamadı. Firma ile iletişime geçiniz.", tarayici.Etiket("lblFirmaUnvani"));
        }

        [Theory]
        [InlineData("BaBs")]
        [InlineData("Ch")]
        public void OturumDusmusseCevapKaydedilmezVeBilgilerOkunamadiDenir(string tur)
        {
            string guid = Mutabakat(tur);
            Tarayici tarayici = Ac(guid);
            // A second Tarayici gets the same page content but none of the first one's state,
            // imitating an expired session when it posts; the row is expected to stay unanswered.
            Tarayici oturumsuz = new Tarayici(site) { Yol = tarayici.Yol, Sayfa = tarayici.Sayfa };
            oturumsuz.Tikla("btnOnayla", "Ayşe Yılmaz", "");

            Assert.Equal("/OncedenCevaplanmis.aspx", oturumsuz.Yol);
            Assert.Equal("Bilgiler okunamadı. Firma ile iletişime geçiniz.", oturumsuz.Etiket("lblFirmaUnvani"));
            Assert.Equal("Mail Gonderildi", site.Oku(veritabani, "Durumu", guid));
        }

        [Theory]
        [InlineData("BaBs")]
        [InlineData("Ch")]
        public void VeritabaniAdindaNoktaliVirgulOlanMutabakatGosterilirVeCevaplanir(string tur)
        {
            // The database name contains a semicolon, a connection-string separator, and the right
            // database is still expected to be read and updated.
            veritabani = site.VeritabaniOlustur("FIRMA;");
            string guid = Mutabakat(tur);
            Tarayici tarayici = Ac(guid);
            Assert.Equal("Sayın : ÖRNEK TİCARET A.Ş.", tarayici.Etiket("lblFirmaUnvani"));
            tarayici.Tikla("btnOnayla", "Ayşe Yılmaz", "");

            Assert.Equal("Onaylandi", site.Oku(veritabani, "Durumu", guid));
            Assert.Equal("Kayıtlarımıza Onaylandi olarak kaydedilmiştir.", tarayici.Etiket("lblSatir2"));
        }

        [Fact]
        public void CevaplanmisMutabakatYenidenCevaplanamaz()
        {
            Parametreler(site.SmtpPort);
            string guid = Mutabakat("Ch");
            Tarayici ilk = Ac(guid);
            // Both browsers open the page before either answers, so the second press comes from a
            // page that still offered the buttons.
            Tarayici ikinci = Ac(guid);
            ilk.Tikla("btnOnayla", "Ayşe Yılmaz", "");
            ikinci.Tikla("btnReddet", "Ali Kaya", "");

            Assert.Equal("/OncedenCevaplanmis.aspx", ikinci.Yol);
            Assert.Equal("Onaylandi", site.Oku(veritabani, "Durumu", guid));
            Assert.Equal("Ayşe Yılmaz", site.Oku(veritabani, "Cevaplayan", guid));
            Assert.Single(site.Mailler(Kime));
        }

        [Fact]
        public void VeritabaniAcilamazsaSayfaVarsayilanlarlaAcilirVeLogaYazilir()
        {
            // The log length is taken first, so only text appended afterwards is checked.
            long uzunluk = site.LogUzunlugu();
            Tarayici tarayici = new Tarayici(site);
            // This test never creates OLMAYAN, so connecting fails. The page is still expected to
            // open as the current-account page with an empty name and a zero balance.
            tarayici.Ac(site.Link(Guid.NewGuid().ToString(), "OLMAYAN"));
            Assert.Equal("/ChCevapla.aspx", tarayici.Yol);
            Assert.Equal("Sayın : ", tarayici.Etiket("lblFirmaUnvani"));
            Assert.Equal("CH Bakiyesi : " + string.Format("{0:n2}", 0) + " TL. ", tarayici.Etiket("lblBaBelgeTutari"));
            Assert.Contains("Connect olamadı.", site.YeniLog(uzunluk));
        }

        [Fact]
        public void MailSunucusuKapaliysaCevapKaydedilirVeNedeniLogaYazilir()
        {
            // Site.BosPort supplies the SMTP port here. The test expects sending to fail with an
            // SmtpException while the answer itself is still saved.
            Parametreler(Site.BosPort());
            string guid = Mutabakat("BaBs");
            Tarayici tarayici = Ac(guid);
            // Measured after the page opened, so only what the button press logs is compared.
            long uzunluk = site.LogUzunlugu();
            tarayici.Tikla("btnOnayla", "Ayşe Yılmaz", "");

            Assert.Equal("Onaylandi", site.Oku(veritabani, "Durumu", guid));
            Assert.Equal("/Sonuc.aspx", tarayici.Yol);
            Assert.Contains("System.Net.Mail.SmtpException", site.YeniLog(uzunluk));
        }
    }
}
