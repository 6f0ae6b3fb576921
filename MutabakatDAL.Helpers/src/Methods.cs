/*
 * Builds pieces of an answer notification: an HTML summary of a reply, an A4 PDF rendered from
 * HTML into the temp folder, and an SMTP delivery whose failure comes back as a MailSendStatus
 * rather than an exception. A caller can render a PDF and hand it to MailGonder as an Attachment.
 * The methods share no state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using MutabakatDAL.CtClass;

namespace MutabakatDAL.Helpers
{
    public static class Methods
    {
        /// <summary>
        /// Cevaplayan kişiyi, cevap tarihini, açıklamayı ve cevabı gösteren HTML bloğu.
        /// </summary>
        public static string mailCevaplayanHtml(bool onay, string cevaplayan, DateTime tarih, string aciklama)
        {
            // The answerer's name and explanation are HTML-encoded, so markup in an answer shows
            // as text. The time uses dd.MM.yyyy HH:mm, and onay alone picks the wording of the
            // last row.
            return "<br/><table border=\"1\" cellpadding=\"4\">" +
                "<tr><td>Cevaplayan Kişi</td><td>" + WebUtility.HtmlEncode(cevaplayan) + "</td></tr>" +
                "<tr><td>Cevap Tarihi</td><td>" + tarih.ToString("dd.MM.yyyy HH:mm") + "</td></tr>" +
                "<tr><td>Cevap Açıklaması</td><td>" + WebUtility.HtmlEncode(aciklama) + "</td></tr>" +
                "<tr><td>Cevap</td><td>" + (onay ? "Onaylandı" : "Reddedildi") + "</td></tr></table>";
        }

        /// <summary>
        /// HTML'i verilen kenar boşluklarıyla A4 PDF dosyasına yazar ve dosyanın yolunu döner.
        /// Türkçe harfler için Debian'ın fonts-dejavu-core paketindeki DejaVu Sans yazı tipi kullanılır.
        /// </summary>
        public static string HtmlToPdf(string html, float solKenar, float sagKenar, float ustKenar, float altKenar)
        {
            // A fresh Guid name on each call keeps concurrent renders apart. The file stays in the
            // temp folder after return, and the caller uses and removes it.
            string dosya = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            FontFactory.Register("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
            StyleSheet stil = new StyleSheet();
            stil.LoadTagStyle("body", "face", "DejaVu Sans");
            // Identity-H encoding makes iTextSharp embed the font for Unicode text, which Turkish
            // letters outside the standard single-byte encodings need.
            stil.LoadTagStyle("body", "encoding", BaseFont.IDENTITY_H);
            using (FileStream akis = new FileStream(dosya, FileMode.Create))
            {
                Document belge = new Document(PageSize.A4, solKenar, sagKenar, ustKenar, altKenar);
                PdfWriter.GetInstance(belge, akis);
                belge.Open();
                foreach (IElement eleman in HtmlWorker.ParseToList(new StringReader(html), stil))
                {
                    belge.Add(eleman);
                }
                // Closing the document inside the using writes the end of the PDF while the stream
                // is still open.
                belge.Close();
            }
            return dosya;
        }

        /// <summary>
        /// HTML maili verilen SMTP sunucusu üzerinden gönderir. Gönderilemezse Durum false,
        /// Detay nedenini söyler.
        /// </summary>
        public static MailSendStatus MailGonder(string konu, string icerik, string kime, string host, int port, bool ssl,
            string kullaniciAdi, string sifre, string gonderen, string gonderenBaslik, Attachment ek)
        {
            // Any exception lands in the catch, from a bad address in the MailAddress constructors
            // to a refused connection. On success Detay stays null.
            MailSendStatus sonuc = new MailSendStatus();
            try
            {
                // Disposing the MailMessage also disposes its attachments, so the caller cannot
                // reuse ek after this call.
                using (SmtpClient client = new SmtpClient(host, port))
                using (MailMessage mail = new MailMessage(new MailAddress(gonderen, gonderenBaslik), new MailAddress(kime)))
                {
                    client.EnableSsl = ssl;
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    // Setting UseDefaultCredentials resets Credentials, so it has to come before
                    // the NetworkCredential assignment.
                    client.UseDefaultCredentials = false;
                    client.Credentials = new NetworkCredential(kullaniciAdi, sifre);
                    mail.Subject = konu;
                    mail.SubjectEncoding = Encoding.UTF8;
                    mail.IsBodyHtml = true;
                    mail.Body = icerik;
                    mail.BodyEncoding = Encoding.UTF8;
                    if (ek != null)
                    {
                        mail.Attachments.Add(ek);
                    }
                    client.Send(mail);
                }
                sonuc.Durum = true;
            }
            catch (Exception ex)
            {
                sonuc.Durum = false;
                sonuc.Detay = ex.ToString();
            }
            return sonuc;
        }
    }
}
