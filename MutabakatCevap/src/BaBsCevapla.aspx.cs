/*
 * Code-behind for the page on which a recipient answers a BA/BS reconciliation. Page_Load reads
 * the record keyed by Session["GuidId"] from the log table and fills the labels, and the approve
 * and reject handlers record the answer and notify the firm by mail. Page_Load runs on every
 * request, postbacks included, before the click handlers. The connection credentials and mail
 * settings it stores in fields are therefore what btnOnayla_Click uses later in the same request.
 * Both handlers accept an answer only while the record's Durumu is "Mail Gonderildi". They then
 * overwrite it with the answer, the responder's name and notes, the time and the client IP, and
 * redirect to Sonuc.aspx. Most database and mail errors are caught and logged or ignored, so a
 * failed step leaves its variables at their defaults and the page carries on.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Net.Mail;
using System.Net;
using MutabakatDAL.Helpers;
using System.Globalization;
using System.Web;

namespace MutabakatCevap
{
    public partial class BaBsCevapla : System.Web.UI.Page
    {
        /// <summary>
        /// SQL login name and password read from appSettings in Page_Load. The click handlers and
        /// MailYolla build their connection strings from them, so they are set only after Page_Load
        /// has run in the same request.
        /// </summary>
        string prm1;
        string prm2;
        /// <summary>
        /// Sender title taken from txtFirmaUnvani of the parameters row and passed to
        /// Methods.MailGonder on approval.
        /// </summary>
        string gonderenBaslik;

        /// <summary>
        /// SubeKodu of the current record, which selects the parameters row that supplies the mail
        /// settings. It stays 0 when its lookup fails, and the row whose SubeKodu is 0 is then
        /// queried.
        /// </summary>
        int subekodu = 0;

        /// <summary>
        /// Mail settings from the parameters row, filled by Page_Load and read by btnOnayla_Click.
        /// MailYolla reads its own copies into locals of the same names.
        /// </summary>
        string txtFirmaMailHesapAdi = "";
        string txtFirmaMailHesapSifresi = "";
        string host = "";
        int port = 0;
        bool enableSSL = false;
        string txtCevapMailHesapAdi = "";

        /// <summary>
        /// The first flag decides whether an approval mail is sent at all, and the second whether a
        /// PDF of the design HTML is attached. Both stay false if the parameters row can't be read.
        /// </summary>
        bool ce_BildirimMailiOnay = false;
        bool ce_BildirimMailEkineOnay = false;
        /// <summary>
        /// Optional SMTP login name. When it is blank, the account address txtFirmaMailHesapAdi is
        /// used to log in instead.
        /// </summary>
        string txtFirmaMailKullaniciAdi = "";

        /// <summary>
        /// Shows the reconciliation identified by Session["GuidId"]. Session must also hold
        /// "sirket" (the database) and "server". Without them (an expired session) the connection
        /// fails and the page renders with default values.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Each display value keeps this default when its own query below fails, so a missing
            // record yields a page with blank names and zero counts.
            string tarih = "";
            string cariadi = "";
            int babelgeadet = 0;
            decimal batutar = 0;
            int bsbelgeadet = 0;
            decimal bstutar = 0;
            DateTime? babsbaslangic = null;
            DateTime? babsbitis = null;

            try
            {

                // Both keys must exist. A missing key makes ToString throw NullReferenceException,
                // which the SqlException catch at the end of the method doesn't handle.
                prm1 = ConfigurationManager.AppSettings["prm1"].ToString();
                prm2 = ConfigurationManager.AppSettings["prm2"].ToString();

                // Database and server come from session. When they are absent they become empty
                // strings, Open fails, and every later query throws inside its own try.
                string connStr = new SqlConnectionStringBuilder { PersistSecurityInfo = true, UserID = prm1, Password = prm2,
                    InitialCatalog = Session["sirket"]?.ToString() ?? string.Empty, DataSource = Session["server"]?.ToString() ?? string.Empty,
                    CurrentLanguage = "Turkish", PacketSize = 4096 }.ConnectionString;

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    try
                    {
                        // An open failure is only logged, and execution continues so the labels
                        // are still set.
                        conn.Open();
                    }
                    catch (Exception exe)
                    {
                        Log.Instance.Yaz("Connect olamadı.", exe);
                    }

                    try
                    {
                        // Each column is read by its own scalar query inside its own try, so one
                        // bad column doesn't stop the rest. With no matching row, ExecuteScalar
                        // returns null, the cast throws, and the default stays.
                        using (SqlCommand comm = new SqlCommand("select [Tarih] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // A DBNull value fails the DateTime cast and leaves tarih empty in the
                            // first sentence.
                            tarih = ((DateTime)comm.ExecuteScalar()).ToString("dd.MM.yyyy");
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select [CariAdi] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            cariadi = (string)comm.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select [BaBelgeAdet] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // Unboxing needs the column to come back as an int exactly. A null, a
                            // DBNull or a differently sized integer type throws, and 0 is kept.
                            babelgeadet = (int)comm.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select [BaTutar] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // The value must be a boxed decimal for this cast to succeed.
                            // Otherwise 0 is shown.
                            batutar = (decimal)comm.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select [BsBelgeAdet] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            bsbelgeadet = (int)comm.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select [BsTutar] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            bstutar = (decimal)comm.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select [BaBsBaslangicTarihi] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // Casting null (no row) to DateTime? gives null, while DBNull throws
                            // and is caught. Either way the period stays unknown and the range
                            // clause is dropped below.
                            babsbaslangic = (DateTime?)comm.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select [BaBsBitisTarihi] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            babsbitis = (DateTime?)comm.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select [SubeKodu] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // This writes the field rather than a local, because the next query
                            // reads it to pick the parameters row.
                            subekodu = (int)comm.ExecuteScalar();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        // Only the first matching row is read. With none, every mail setting keeps
                        // its default and no approval mail is sent.
                        using (SqlCommand cmd = new SqlCommand("SELECT * FROM _Lannezo_Mutabakat_Parametreler WHERE SubeKodu = @SubeKodu", conn))
                        {
                            cmd.Parameters.AddWithValue("@SubeKodu", subekodu);
                            using (SqlDataReader oku = cmd.ExecuteReader())
                            {
                                if (oku.Read())
                                {
                                    txtFirmaMailHesapAdi = oku["txtFirmaMailHesapAdi"].ToString();
                                    txtFirmaMailHesapSifresi = oku["txtFirmaMailHesapSifresi"].ToString();
                                    host = oku["txtFirmaSMTP"].ToString();
                                    // Assignments run in order. If this throws (an empty port
                                    // string gives FormatException, for example), the values above
                                    // are kept, but port, SSL, the reply address, both flags, the
                                    // username and the sender title stay at their defaults.
                                    port = Convert.ToInt32(oku["txtFirmaSMTPPort"].ToString());
                                    // This is a direct unboxing, so the column must hold a bit. A
                                    // DBNull throws InvalidCastException with the same
                                    // partial-fill effect.
                                    enableSSL = (bool)oku["txtSSL"];
                                    txtCevapMailHesapAdi = oku["txtCevapMailHesapAdi"].ToString();

                                    ce_BildirimMailiOnay = oku["ce_BildirimMailiOnay"].ToBool();
                                    ce_BildirimMailEkineOnay = oku["ce_BildirimMailEkineOnay"].ToBool();
                                    txtFirmaMailKullaniciAdi = oku["txtFirmaMailKullaniciAdi"].ToString();
                                    gonderenBaslik = oku["txtFirmaUnvani"].ToString();
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Instance.Yaz(exc);
                    }

                    conn.Dispose();
                }
            }
            catch (SqlException ex)
            {
                // Only SqlExceptions raised outside the inner try blocks reach here.
                Log.Instance.Yaz(ex);
            }

            string strLabel = "";
            // The range clause needs both dates. With either one missing, the clause is empty and
            // the sentence still reads complete.
            if ((babsbaslangic != null) && (babsbitis != null))
            {
                CultureInfo tr = new CultureInfo("tr-TR");
                // With tr-TR, MMMM gives the Turkish month name. The format is two-digit day, full
                // month and four-digit year.
                string kesilenrangestart = ((DateTime)babsbaslangic).ToString("dd MMMM yyyy", tr);
                string kesilenrangeend = ((DateTime)babsbitis).ToString("dd MMMM yyyy", tr);
                strLabel = kesilenrangestart + " ile " + kesilenrangeend + " tarihleri arası için oluşturulmuş olan ";
            }
            lblFirmaUnvani.Text = "Sayın : " + cariadi;
            lblSatir1.Text = tarih + " tarihinde tarafınıza mail yolu ile ulaştırdığımız " + strLabel +
                "BA/BS mutabakat maili aracılığı ile sayfamıza ulaşmış bulunmaktasınız.";
            lblSatir2.Text = "Mailimizde de belirtmiş olduğumuz gibi BA/BS Belge sayıları ve Tutar bilgileri aşağıdaki gibidir.";
            lblBaBelgeSayisi.Text = "BA Belge Sayısı : " + babelgeadet;
            // n2 uses the thread's current culture: 1234.5 shows as 1,234.50 under en-US and as
            // 1.234,50 under tr-TR.
            lblBaBelgeTutari.Text = "BA Tutarı : " + string.Format("{0:n2}", batutar);
            lblBsBelgeSayisi.Text = "BS Belge Sayısı : " + bsbelgeadet;
            lblBsBelgeTutari.Text = "BS Tutarı : " + string.Format("{0:n2}", bstutar);


        }

        /// <summary>
        /// Approves the reconciliation: it reads the record, turns the request away if the record
        /// is already answered, writes the approval, optionally mails the firm, then redirects to
        /// Sonuc.aspx.
        /// </summary>
        protected void btnOnayla_Click(object sender, EventArgs e)
        {
            string durumu = "";
            CultureInfo tr = new CultureInfo("tr-TR");
            // Today is the fallback for the three dates when a cast in the read below throws after
            // durumu has been set.
            DateTime tarih = DateTime.Today;
            DateTime babsbaslangic = DateTime.Today;
            DateTime babsbitis = DateTime.Today;
            string carikodu = "";
            string cariadi = "";
            string HtmlKodu = string.Empty;
            try
            {

                // Relies on prm1 and prm2, which Page_Load set earlier in this postback.
                string connStr = new SqlConnectionStringBuilder { PersistSecurityInfo = true, UserID = prm1, Password = prm2,
                    InitialCatalog = Session["sirket"]?.ToString() ?? string.Empty, DataSource = Session["server"]?.ToString() ?? string.Empty,
                    CurrentLanguage = "Turkish", PacketSize = 4096 }.ConnectionString;

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception exe)
                    {
                        Log.Instance.Yaz("Connect olamadı.", exe);
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select * from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            using (SqlDataReader oku = comm.ExecuteReader())
                            {
                                // Read order matters. Durumu comes first, so if a later cast
                                // throws (on a DBNull date, say), the status is known but the
                                // dates keep Today and the names stay empty.
                                if (oku.Read())
                                {
                                    durumu = oku["Durumu"].ToString();
                                    tarih = (DateTime)oku["Tarih"];
                                    babsbaslangic = (DateTime)oku["BaBsBaslangicTarihi"];
                                    babsbitis = (DateTime)oku["BaBsBitisTarihi"];
                                    carikodu = oku["CariKodu"].ToString();
                                    cariadi = oku["CariAdi"].ToString();
                                    // The reader returns DBNull for a SQL NULL, and DBNull's
                                    // ToString is empty, so the IsNullOrEmpty check below also
                                    // covers NULL.
                                    HtmlKodu = oku["dizaynHtmlKodu"]?.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz(ex);
                    }

                    // Only a record still in the mailed state can be answered, and a failed lookup
                    // leaves durumu empty and lands here too. Redirect with endResponse true ends
                    // the request, so the update below is skipped.
                    if (durumu != "Mail Gonderildi")
                    {
                        Response.Redirect("OncedenCevaplanmis.aspx", true);
                    }

                    // The update has no try of its own. A SqlException goes to the outer catch, is
                    // logged, and no redirect follows.
                    using (SqlCommand komut = new SqlCommand("UPDATE _Lannezo_Mutabakat_Log SET [Durumu]=@Durumu ," + "[Cevaplayan]=@Cevaplayan ,[CevapAciklama]=@CevapAciklama ,[CevaplananTarih]=@CevaplananTarih ,[CevaplayanIP]=@CevaplayanIP where Guid=@Guid", conn))
                    {
                        komut.Parameters.AddWithValue("@Durumu", "Onaylandi");
                        komut.Parameters.AddWithValue("@Cevaplayan", txtCevaplayan.Text);
                        komut.Parameters.AddWithValue("@CevapAciklama", txtAciklama.Text);
                        komut.Parameters.AddWithValue("@CevaplananTarih", DateTime.Now);
                        komut.Parameters.AddWithValue("@CevaplayanIP", GetIPAddress());
                        komut.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());

                        // The update runs before any mail, so the answer is recorded even if
                        // sending fails.
                        komut.ExecuteNonQuery();

                        #region Logo Mail Sistemi
                        // This flag comes from the parameters row read in Page_Load.
                        if (ce_BildirimMailiOnay)
                        {
                            Attachment logoMailCevap = null;
                            if (!string.IsNullOrEmpty(HtmlKodu))
                            {
                                if (ce_BildirimMailEkineOnay)
                                {
                                    // The responder block is appended to the stored design HTML
                                    // before conversion, so the PDF shows who answered and their
                                    // notes.
                                    HtmlKodu = HtmlKodu + Methods.mailCevaplayanHtml(true, txtCevaplayan.Text, DateTime.Now, txtAciklama.Text);


                                    logoMailCevap = new Attachment(Methods.HtmlToPdf(HtmlKodu, 150, 150, 50, 50));
                                }
                            }

                            // Responder name and notes are HTML-encoded because the body is sent
                            // as HTML, so characters such as < and & show literally. The account
                            // code and name go through ReplaceToOriginal without encoding.
                            string logoMailIcerik = tarih.ToString("dd MMMM yyyy", tr) + " tarihinde göndermiş olduğunuz " + ReplaceToOriginal(carikodu) + " cari kodlu " + ReplaceToOriginal(cariadi) +
                    " adlı cariye ait <br/>" + babsbaslangic.ToString("dd MMMM yyyy", tr) + " ile " + babsbitis.ToString("dd MMMM yyyy", tr) + " dönemine ait BaBs Mutabakatı cevaplanmıştır." +
                    "<br/><br/>Cevaplayan Kişi: <b>" + HttpUtility.HtmlEncode(txtCevaplayan.Text) + "</b>" + "<br/>Cevap Açıklaması: <b>" + HttpUtility.HtmlEncode(txtAciklama.Text) + "</b>" +
                                "<br/>Cevap: <b>Onaylandı</b>";

                            string logoMailBaslik = "BaBs Mutabakatı Onaylandı";
                            // The login name is the explicit username if set, otherwise the
                            // account address.
                            string emailAddress = string.IsNullOrWhiteSpace(txtFirmaMailKullaniciAdi) ? txtFirmaMailHesapAdi : txtFirmaMailKullaniciAdi;

                            MutabakatDAL.CtClass.MailSendStatus mailstatus = Methods.MailGonder(logoMailBaslik, logoMailIcerik, txtCevapMailHesapAdi, host,
                                port, enableSSL, emailAddress, txtFirmaMailHesapSifresi, txtFirmaMailHesapAdi, gonderenBaslik, logoMailCevap);

                            // A failed send is only logged, and the redirect below still happens.
                            if (!mailstatus.Durum)
                            {
                                Log.Instance.Yaz(mailstatus.Detay);
                            }
                        }
                        #endregion

                        // Reached after the update whether or not mail was sent.
                        Response.Redirect("Sonuc.aspx", true);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here. Logging it leaves the user on this page with
                // no redirect.
                Log.Instance.Yaz(ex);
            }
        }

        /// <summary>
        /// Same flow as approval but with status Reddedildi. It mails through MailYolla, which
        /// re-reads the mail settings, sends without checking ce_BildirimMailiOnay, and gets no
        /// attachment.
        /// </summary>
        protected void btnReddet_Click(object sender, EventArgs e)
        {
            string durumu = "";
            CultureInfo tr = new CultureInfo("tr-TR");
            // The dates and names keep these defaults when a cast after the Durumu read throws.
            DateTime tarih = DateTime.Today;
            DateTime babsbaslangic = DateTime.Today;
            DateTime babsbitis = DateTime.Today;
            string carikodu = "";
            string cariadi = "";
            try
            {

                string connStr = new SqlConnectionStringBuilder { PersistSecurityInfo = true, UserID = prm1, Password = prm2,
                    InitialCatalog = Session["sirket"]?.ToString() ?? string.Empty, DataSource = Session["server"]?.ToString() ?? string.Empty,
                    CurrentLanguage = "Turkish", PacketSize = 4096 }.ConnectionString;

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception exe)
                    {
                        Log.Instance.Yaz("Connect olamadı.", exe);
                    }

                    try
                    {
                        using (SqlCommand comm = new SqlCommand("select * from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            using (SqlDataReader oku = comm.ExecuteReader())
                            {
                                if (oku.Read())
                                {
                                    durumu = oku["Durumu"].ToString();
                                    tarih = (DateTime)oku["Tarih"];
                                    babsbaslangic = (DateTime)oku["BaBsBaslangicTarihi"];
                                    babsbitis = (DateTime)oku["BaBsBitisTarihi"];
                                    carikodu = oku["CariKodu"].ToString();
                                    cariadi = oku["CariAdi"].ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz(ex);
                    }

                    // Same guard as approval: any state other than the mailed one, including a
                    // failed lookup, redirects away and skips the update.
                    if (durumu != "Mail Gonderildi")
                    {
                        Response.Redirect("OncedenCevaplanmis.aspx", true);
                    }

                    using (SqlCommand komut = new SqlCommand("UPDATE _Lannezo_Mutabakat_Log SET [Durumu]=@Durumu ," + "[Cevaplayan]=@Cevaplayan ,[CevapAciklama]=@CevapAciklama ,[CevaplananTarih]=@CevaplananTarih ,[CevaplayanIP]=@CevaplayanIP where Guid=@Guid", conn))
                    {
                        komut.Parameters.AddWithValue("@Durumu", "Reddedildi");
                        komut.Parameters.AddWithValue("@Cevaplayan", txtCevaplayan.Text);
                        komut.Parameters.AddWithValue("@CevapAciklama", txtAciklama.Text);
                        komut.Parameters.AddWithValue("@CevaplananTarih", DateTime.Now);
                        komut.Parameters.AddWithValue("@CevaplayanIP", GetIPAddress());
                        komut.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());

                        // The update comes first. MailYolla catches and logs its own errors, so
                        // after a successful update the redirect below always follows.
                        komut.ExecuteNonQuery();

                        MailYolla("BaBs Mutabakatı Reddedildi", tarih.ToString("dd MMMM yyyy", tr) + " tarihinde göndermiş olduğunuz " + ReplaceToOriginal(carikodu) + " cari kodlu " + ReplaceToOriginal(cariadi) +
                    " adlı cariye ait <br/>" + babsbaslangic.ToString("dd MMMM yyyy", tr) + " ile " + babsbitis.ToString("dd MMMM yyyy", tr) + " dönemine ait BaBs Mutabakatı cevaplanmıştır." +
                    "<br/><br/>Cevaplayan Kişi: <b>" + HttpUtility.HtmlEncode(txtCevaplayan.Text) + "</b>" + "<br/>Cevap Açıklaması: <b>" + HttpUtility.HtmlEncode(txtAciklama.Text) + "</b>" +
                         "<br/>Cevap: <b>Reddedildi</b>");

                        Response.Redirect("Sonuc.aspx", true);
                    }
                }
            }
            catch (SqlException ex)
            {
                Log.Instance.Yaz(ex);
            }
        }

        /// <summary>
        /// Returns the first entry of X-Forwarded-For when that header is present, otherwise
        /// REMOTE_ADDR. For a header "a, b" it returns "a", untrimmed.
        /// </summary>
        protected string GetIPAddress()
        {
            HttpContext context = HttpContext.Current;
            string ipAddress = context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (!string.IsNullOrEmpty(ipAddress))
            {
                string[] addresses = ipAddress.Split(',');
                if (addresses.Length != 0)
                {
                    return addresses[0];
                }
            }

            return context.Request.ServerVariables["REMOTE_ADDR"];
        }

        /// <summary>
        /// Sends an HTML mail to the reply address of the record's branch. It loads the SMTP
        /// settings itself over a fresh connection rather than using the fields. Every failure is
        /// logged and not rethrown, so callers carry on to their redirect.
        /// </summary>
        protected void MailYolla(string baslik, string icerik, Attachment ek = null)
        {
            string connStr = new SqlConnectionStringBuilder { PersistSecurityInfo = true, UserID = prm1, Password = prm2,
                    InitialCatalog = Session["sirket"]?.ToString() ?? string.Empty, DataSource = Session["server"]?.ToString() ?? string.Empty,
                    CurrentLanguage = "Turkish", PacketSize = 4096 }.ConnectionString;

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception exe)
                {
                    Log.Instance.Yaz("Connect olamadı.", exe);
                }

                // These locals shadow the fields of the same names. Only gonderenBaslik below is
                // written back to the field.
                int subekodu = 0;
                string txtFirmaMailHesapAdi = "";
                string txtFirmaMailHesapSifresi = "";
                string host = "";
                int port = 0;
                bool enableSSL = false;
                string txtCevapMailHesapAdi = "";

                try
                {
                    using (SqlCommand comm = new SqlCommand("select [SubeKodu] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                    {
                        comm.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                        // A failed lookup leaves 0, and the settings for SubeKodu 0 are then
                        // queried.
                        subekodu = (int)comm.ExecuteScalar();
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Yaz(ex);
                }

                try
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT * FROM _Lannezo_Mutabakat_Parametreler WHERE SubeKodu = @SubeKodu", conn))
                    {
                        cmd.Parameters.AddWithValue("@SubeKodu", subekodu);
                        using (SqlDataReader oku = cmd.ExecuteReader())
                        {
                            if (oku.Read())
                            {
                                txtFirmaMailHesapAdi = oku["txtFirmaMailHesapAdi"].ToString();
                                txtFirmaMailHesapSifresi = oku["txtFirmaMailHesapSifresi"].ToString();
                                host = oku["txtFirmaSMTP"].ToString();
                                // As in Page_Load, a throw here keeps the settings assigned above
                                // and leaves the rest at their defaults.
                                port = Convert.ToInt32(oku["txtFirmaSMTPPort"].ToString());
                                enableSSL = (bool)oku["txtSSL"];
                                txtCevapMailHesapAdi = oku["txtCevapMailHesapAdi"].ToString();
                                gonderenBaslik = oku["txtFirmaUnvani"].ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Yaz(ex);
                }

                try
                {
                    using (SmtpClient client = new SmtpClient())
                    {
                        client.Host = host;
                        client.Port = port;
                        client.EnableSsl = enableSSL;
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;
                        // This must come before Credentials, because setting UseDefaultCredentials
                        // replaces the Credentials property and the reverse order would lose the
                        // account login.
                        client.UseDefaultCredentials = false;
                        // Logs in with the account address itself, not with
                        // txtFirmaMailKullaniciAdi as the approval path does.
                        client.Credentials = new NetworkCredential(txtFirmaMailHesapAdi, txtFirmaMailHesapSifresi);
                        // An empty sender or recipient address throws here, as does port 0 at Send.
                        // Both are caught and logged below.
                        using (MailMessage mail = new MailMessage(txtFirmaMailHesapAdi, txtCevapMailHesapAdi))
                        {
                            mail.Subject = baslik;
                            mail.IsBodyHtml = true;
                            mail.Body = icerik;
                            if (ek != null)
                            {
                                // btnReddet passes no attachment, so this step is skipped there.
                                mail.Attachments.Add(ek);
                            }
                            client.Send(mail);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // SMTP, address and port errors all end here alike.
                    Log.Instance.Yaz(ex);
                }
            }
        }

        /// <summary>
        /// Applies a fixed, ordered list of single-character replacements that yield Turkish
        /// letters. It is used on the account code and name before they enter the mail body.
        /// Characters not listed pass through unchanged, and a null argument throws
        /// NullReferenceException at the first Replace.
        /// </summary>
        public static string ReplaceToOriginal(string text)
        {
            text = text.Replace("Ð", "Ğ");
            text = text.Replace("Ü", "Ü");
            text = text.Replace("Þ", "Ş");
            text = text.Replace("Ý", "İ");
            text = text.Replace("Ö", "Ö");
            text = text.Replace("Ç", "Ç");
            text = text.Replace("I", "I");
            text = text.Replace("ð", "ğ");
            text = text.Replace("ü", "ü");
            text = text.Replace("þ", "ş");
            text = text.Replace("i", "i");
            text = text.Replace("ö", "ö");
            text = text.Replace("ç", "ç");
            text = text.Replace("ý", "ı");
            return text;
        }
    }
}
