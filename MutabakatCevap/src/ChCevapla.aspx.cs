/*
 * Serves the page where a recipient answers a current-account reconciliation. On load it reads the
 * log row matching the session's GuidId, shows its dates, name and balance, and caches the
 * branch's mail settings in instance fields. The approve and reject handlers reread that row and
 * go on only while its Durumu is "Mail Gonderildi". They then store the answer with the
 * responder's name, note, time and IP, send a notification mail and redirect to Sonuc.aspx.
 * Approval relies on the fields Page_Load filled earlier in the same request, while rejection
 * reloads its mail settings inside MailYolla.
 */
using MutabakatDAL.Helpers;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MutabakatCevap
{
    public partial class ChCevapla : System.Web.UI.Page
    {
        /// <summary>
        /// SQL user ID (prm1) and password (prm2), both read from app settings in Page_Load. The
        /// click handlers and MailYolla reuse these fields. That works only because Page_Load runs
        /// before the button handlers on every postback.
        /// </summary>
        string prm1;
        string prm2;
        /// <summary>
        /// Sender display name for the approval notification, taken from txtFirmaUnvani of the
        /// branch's parameter row.
        /// </summary>
        string gonderenBaslik;
        /// <summary>
        /// Branch code of the log row, which selects the parameter row that supplies the mail
        /// settings. It stays 0 when the lookup fails, so the parameter query then searches for
        /// branch 0.
        /// </summary>
        int subekodu = 0;
        // parametrelerden okunacaklar
        string txtFirmaMailHesapAdi = "";
        string txtFirmaMailHesapSifresi = "";
        /// <summary>
        /// SMTP host, port and SSL flag used by the approval mail. Host stays empty and port 0 when
        /// no parameter row was read.
        /// </summary>
        string host = "";
        int port = 0;
        bool enableSSL = false;
        /// <summary>
        /// Recipient address of the notification mails.
        /// </summary>
        string txtCevapMailHesapAdi = "";

        /// <summary>
        /// Decide whether an approval sends a notification at all and whether that mail carries a
        /// PDF. Both keep their default false when the parameter row is missing or unreadable.
        /// </summary>
        bool ce_BildirimMailiOnay;
        bool ce_BildirimMailEkineOnay;

        /// <summary>
        /// Optional SMTP login name. When it is blank, the approval handler logs in with the mail
        /// account address instead.
        /// </summary>
        string txtFirmaMailKullaniciAdi;

        /// <summary>
        /// Runs on the first view and on every button postback, before the click handlers, so it
        /// both fills the labels and loads the fields those handlers use. Each value is read in its
        /// own try block. A failure is logged and the value keeps its default, so the page still
        /// renders with blanks or zeros.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string tarih = "";
            string olusturmatarihi = "";
            decimal tutarBorc = 0;
            decimal tutarAlacak = 0;
            string tutarsonuc = "";
            string unvan = "";
            string server_ = "";
            string sirket_ = "";

            try
            {
                // A missing key makes ToString throw, which jumps to the outer catch and skips
                // every query. An empty value is only logged.
                prm1 = ConfigurationManager.AppSettings["prm1"].ToString();
                if (string.IsNullOrWhiteSpace(prm1))
                {
                    Log.Instance.Yaz("ChCevapla prm1 okunamadı.");
                }
                prm2 = ConfigurationManager.AppSettings["prm2"].ToString();
                if (string.IsNullOrWhiteSpace(prm2))
                {
                    Log.Instance.Yaz("ChCevapla prm2 okunamadı.");
                }
                // A missing session key yields null and is only logged. The builder below then
                // substitutes an empty string, and the failure shows up when the connection opens.
                server_ = Session["server"]?.ToString();
                if (string.IsNullOrWhiteSpace(server_))
                {
                    Log.Instance.Yaz("OncedenCevaplanmisserver okunamadı.");
                }
                sirket_ = Session["sirket"]?.ToString();
                if (string.IsNullOrWhiteSpace(sirket_))
                {
                    Log.Instance.Yaz("OncedenCevaplanmissirket okunamadı.");
                }

                // SqlConnectionStringBuilder quotes the values it is given. An empty server or
                // catalog still produces a string, so the problem surfaces only at Open.
                string connstr = new SqlConnectionStringBuilder
                {
                    PersistSecurityInfo = true,
                    UserID = prm1,
                    Password = prm2,
                    InitialCatalog = sirket_ ?? string.Empty,
                    DataSource = server_ ?? string.Empty,
                    CurrentLanguage = "Turkish",
                    PacketSize = 4096
                }.ConnectionString;
                using (SqlConnection conn = new SqlConnection(connstr))
                {

                    // An open failure is only logged. Each later query then fails on the closed
                    // connection and is caught by its own block.
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Connect olamadı.", ex);
                    }

                    try
                    {
                        // Each column is fetched with its own scalar query on the same Guid. When
                        // no row matches, ExecuteScalar returns null, the DateTime cast throws,
                        // and tarih stays empty.
                        using (SqlCommand query = new SqlCommand("select [Tarih] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // Formats the date as a two-digit day and month and a four-digit year,
                            // separated by dots.
                            tarih = ((DateTime)query.ExecuteScalar()).ToString("dd.MM.yyyy");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Tarih okunamadı.");
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [OlusturmaTarihi] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // OlusturmaTarihi is the as-of date quoted in the balance sentence.
                            olusturmatarihi = ((DateTime)query.ExecuteScalar()).ToString("dd.MM.yyyy");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Oluşturulma Tarihi okunamadı.");
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [CariAdi] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // A missing row leaves unvan null, which prints as nothing. A NULL
                            // column comes back as DBNull, and the string cast then throws.
                            unvan = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Ünvan okunamadı.");
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [ChBorc] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // The unboxing cast needs the column to come back as decimal. A NULL
                            // value or another numeric type throws and leaves 0.
                            tutarBorc = (decimal)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("ch tutarı okunamadı.");
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [ChAlacak] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            tutarAlacak = (decimal)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("chAlacak okunamadı.");
                    }
                    // Credit is checked after debit, so when both are positive the credit text
                    // wins. Example: ChBorc 1500 and ChAlacak 0 give "1,500.00 TL. Borç ", with
                    // separators taken from the current culture.
                    if (tutarBorc > 0)
                        tutarsonuc = string.Format("{0:n2}", tutarBorc) + " TL. Borç ";

                    if (tutarAlacak > 0)
                        tutarsonuc = string.Format("{0:n2}", tutarAlacak) + " TL. Alacak ";

                    // Covers zero or negative amounts in both columns, which match neither branch
                    // above, and shows 0.00 instead.
                    if (tutarsonuc == "")
                    {

                        tutarsonuc = string.Format("{0:n2}", 0) + " TL. ";
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [SubeKodu] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // The int cast needs an int column. On failure subekodu keeps 0.
                            subekodu = (int)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Şube kodu okunamadı.");
                    }

                    try
                    {
                        // Only the first row returned for the branch is used. If no row matches,
                        // every mail field keeps its default.
                        using (SqlCommand cmd = new SqlCommand("SELECT * FROM _Lannezo_Mutabakat_Parametreler WHERE SubeKodu = @SubeKodu", conn))
                        {
                            cmd.Parameters.AddWithValue("@SubeKodu", subekodu);

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {

                                    txtFirmaMailHesapAdi = reader["txtFirmaMailHesapAdi"].ToString();
                                    txtFirmaMailHesapSifresi = reader["txtFirmaMailHesapSifresi"].ToString();
                                    host = reader["txtFirmaSMTP"].ToString();
                                    // The port is stored as text and parsed. A non-numeric value
                                    // throws here, so the fields after it are not set and keep
                                    // their defaults.
                                    port = Convert.ToInt32(reader["txtFirmaSMTPPort"].ToString());
                                    // Cast directly to bool, so the column must hold a bit value.
                                    // A NULL value throws.
                                    enableSSL = (bool)reader["txtSSL"];
                                    txtCevapMailHesapAdi = reader["txtCevapMailHesapAdi"].ToString();
                                    ce_BildirimMailiOnay = reader["ce_BildirimMailiOnay"].ToBool();
                                    ce_BildirimMailEkineOnay = reader["ce_BildirimMailEkineOnay"].ToBool();
                                    txtFirmaMailKullaniciAdi = reader["txtFirmaMailKullaniciAdi"].ToString();
                                    gonderenBaslik = reader["txtFirmaUnvani"].ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Parametreler okunamadı.");
                        Log.Instance.Yaz(ex);
                    }

                    conn.Dispose();
                }
            }


            catch (Exception ex)
            {
                // Catches failures outside the per-query blocks, such as a missing app setting.
                // The labels below are then still filled.
                Log.Instance.Yaz(ex);

            }

            // The labels are set after the try, so they always render, using defaults for any
            // value that was not read.
            lblFirmaUnvani.Text = "Sayın : " + unvan;
            lblSatir1.Text = tarih + " tarihinde tarafınıza mail yolu ile ulaştırdığımız Cari Hesap mutabakat maili aracılığı ile sayfamıza ulaşmış bulunmaktasınız.";
            lblSatir2.Text = "Mailimizde de belirtmiş olduğumuz gibi " + olusturmatarihi + " tarihi itibariyle Cari Hesap bakiyeniz aşağıdaki gibidir.";
            // The amount and its Borç or Alacak suffix were already formatted with n2 when
            // tutarsonuc was built.
            lblBaBelgeTutari.Text = "CH Bakiyesi : " + string.Format("{0:n2}", tutarsonuc);

        }

        /// <summary>
        /// Records an approval. It rereads the log row, leaves for the already-answered page unless
        /// the row is still awaiting an answer, and writes the answer columns. It then optionally
        /// mails a notification using the settings Page_Load loaded in this request, and finally
        /// redirects to Sonuc.aspx.
        /// </summary>
        protected void btnOnayla_Click(object sender, EventArgs e)
        {
            string durum = "";

            // The tr-TR culture makes the dates in the mail text use Turkish month names.
            CultureInfo turkce = new CultureInfo("tr-TR");

            // Both dates default to today when the row cannot be read.
            DateTime gtarih = DateTime.Today;
            DateTime yazildigitarih = DateTime.Today;

            string carikod = "";
            string cariad = "";
            string dizaynHtmlKodu = string.Empty;

            try
            {

                // Uses the prm1 and prm2 fields that Page_Load set earlier in this request.
                string connstr = new SqlConnectionStringBuilder
                {
                    PersistSecurityInfo = true,
                    UserID = prm1,
                    Password = prm2,
                    InitialCatalog = Session["sirket"]?.ToString() ?? string.Empty,
                    DataSource = Session["server"]?.ToString() ?? string.Empty,
                    CurrentLanguage = "Turkish",
                    PacketSize = 4096
                }.ConnectionString;
                using (SqlConnection conn = new SqlConnection(connstr))
                {

                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Connect olamadı.", ex);
                    }

                    try
                    {
                        // Reads the whole row at once. dizaynHtmlKodu is the stored HTML that the
                        // PDF attachment is built from.
                        using (SqlCommand query = new SqlCommand("select * from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());

                            using (SqlDataReader dr = query.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    durum = dr["Durumu"].ToString();
                                    gtarih = (DateTime)dr["Tarih"];
                                    yazildigitarih = (DateTime)dr["OlusturmaTarihi"];
                                    carikod = dr["CariKodu"].ToString();
                                    cariad = dr["CariAdi"].ToString();
                                    // A NULL column arrives as DBNull, whose ToString is empty, so
                                    // the attachment step below is skipped.
                                    dizaynHtmlKodu = dr["dizaynHtmlKodu"]?.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz(ex);
                    }

                    // Stops a second answer: any other status, including the empty default when
                    // the row was not read, goes to the already-answered page. A redirect with
                    // endResponse true ends the request by throwing ThreadAbortException. The
                    // catch below handles only SqlException, so the update never runs.
                    if (durum != "Mail Gonderildi")
                    {
                        Response.Redirect("OncedenCevaplanmis.aspx", true);
                    }

                    // The update sits outside any inner try. A SqlException here goes to the outer
                    // catch, and then neither the mail nor the redirect happens.
                    using (SqlCommand query = new SqlCommand("UPDATE _Lannezo_Mutabakat_Log " +
                                        "SET [Durumu]=@Durumu " +
                                        ",[Cevaplayan]=@Cevaplayan " +
                                        ",[CevapAciklama]=@CevapAciklama " +
                                        ",[CevaplananTarih]=@CevaplananTarih " +
                                        ",[CevaplayanIP]=@CevaplayanIP " +
                                        "where Guid=@Guid", conn))
                    {
                        // This status text is what Sonuc and OncedenCevaplanmis later display. It
                        // also makes the guard above reject any repeat answer.
                        query.Parameters.AddWithValue("@Durumu", "Onaylandi");
                        query.Parameters.AddWithValue("@Cevaplayan", txtCevaplayan.Text);
                        query.Parameters.AddWithValue("@CevapAciklama", txtAciklama.Text);
                        // The answer time is the server's local time.
                        query.Parameters.AddWithValue("@CevaplananTarih", DateTime.Now);
                        query.Parameters.AddWithValue("@CevaplayanIP", GetIPAddress());
                        query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());

                        query.ExecuteNonQuery();

                        // Skipped when the branch has notifications turned off, or when no
                        // parameter row was read and the flag kept its default false.
                        if (ce_BildirimMailiOnay)
                        {
                            Log.Instance.Yaz(String.Format("ce_BildirimMailiOnay : {0}", ce_BildirimMailiOnay));
                            Attachment pdf = null;
                            // The PDF is attached only when stored design HTML exists and the
                            // branch allows attachments. The HTML returned by
                            // Methods.mailCevaplayanHtml, built from the responder's name, the
                            // current time and the note, is appended first.
                            if (!string.IsNullOrEmpty(dizaynHtmlKodu) && ce_BildirimMailEkineOnay)
                            {
                                Log.Instance.Yaz("(!string.IsNullOrEmpty(htmlContent) && ce_BildirimMailEkineOnay) ");
                                dizaynHtmlKodu += Methods.mailCevaplayanHtml(true, txtCevaplayan.Text, DateTime.Now, txtAciklama.Text);
                                Log.Instance.Yaz(String.Format("get htmlContent :{0}", dizaynHtmlKodu));
                                // Wraps the result of Methods.HtmlToPdf in an Attachment.
                                // Otherwise pdf stays null and is passed to MailGonder as null.
                                pdf = new Attachment(Methods.HtmlToPdf(dizaynHtmlKodu, 150f, 150f, 50f, 50f));
                                Log.Instance.Yaz(String.Format("pdf created contentid:{0}", pdf.ContentId));
                            }

                            // The code and name are passed through ReplaceToOriginal to restore
                            // Turkish letters. The typed name and note are HTML-encoded because
                            // the text is assembled as HTML markup. Tarih is shown as day, month
                            // name and year, and OlusturmaTarihi as month name and year.
                            string mesajinnen = (gtarih.ToString("dd MMMM yyyy", turkce)) + " tarihinde göndermiş olduğunuz " + ReplaceToOriginal(carikod) + " cari kodlu " + ReplaceToOriginal(cariad) + " adlı cariye ait <br/>"
                            + (yazildigitarih.ToString("MMMM yyyy", turkce)) + " dönemine ait Cari Hesap Mutabakatı cevaplanmıştır.<br/><br/>"
                            + "Cevaplayan Kişi: <b>" + HttpUtility.HtmlEncode(txtCevaplayan.Text) + "</b><br/>"
                            + "Cevap Açıklaması: <b>" + HttpUtility.HtmlEncode(txtAciklama.Text) + "</b><br/>"
                            + "Cevap: <b>Onaylandı</b>";


                            string konusu = "Cari Hesap Mutabakatı Onaylandı";
                            // Falls back to the account address as the SMTP login when no separate
                            // user name is configured.
                            var username = string.IsNullOrWhiteSpace(txtFirmaMailKullaniciAdi) ? txtFirmaMailHesapAdi : txtFirmaMailKullaniciAdi;
                            // A failed send is only logged through the returned status's Detay.
                            // The redirect below still runs.
                            var mailStatus = Methods.MailGonder(konusu, mesajinnen, txtCevapMailHesapAdi, host, port, enableSSL, username, txtFirmaMailHesapSifresi, txtFirmaMailHesapAdi, gonderenBaslik, pdf);
                            if (!mailStatus.Durum)
                            {
                                Log.Instance.Yaz(mailStatus.Detay);
                            }

                        }
                        // Reached after the update whether or not a mail was sent.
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
        /// Follows the same flow as approval but writes status Reddedildi. The notification is
        /// always attempted, carries no attachment, and goes through MailYolla, which reloads the
        /// mail settings and logs in with the account address.
        /// </summary>
        protected void btnReddet_Click(object sender, EventArgs e)
        {
            string durum = "";

            CultureInfo turkce = new CultureInfo("tr-TR");

            DateTime gtarih = DateTime.Today;
            DateTime yazildigitarih = DateTime.Today;

            string carikod = "";
            string cariad = "";

            try
            {

                string connstr = new SqlConnectionStringBuilder
                {
                    PersistSecurityInfo = true,
                    UserID = prm1,
                    Password = prm2,
                    InitialCatalog = Session["sirket"]?.ToString() ?? string.Empty,
                    DataSource = Session["server"]?.ToString() ?? string.Empty,
                    CurrentLanguage = "Turkish",
                    PacketSize = 4096
                }.ConnectionString;
                using (SqlConnection conn = new SqlConnection(connstr))
                {

                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Connect olamadı.", ex);
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select * from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());

                            using (SqlDataReader dr = query.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    durum = dr["Durumu"].ToString();
                                    gtarih = (DateTime)dr["Tarih"];
                                    yazildigitarih = (DateTime)dr["OlusturmaTarihi"];
                                    carikod = dr["CariKodu"].ToString();
                                    cariad = dr["CariAdi"].ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz(ex);
                    }

                    // Same double-answer guard as in approval. The redirect ends the request
                    // before the update.
                    if (durum != "Mail Gonderildi")
                    {
                        Response.Redirect("OncedenCevaplanmis.aspx", true);
                    }

                    using (SqlCommand query = new SqlCommand("UPDATE _Lannezo_Mutabakat_Log " +
                                        "SET [Durumu]=@Durumu " +
                                        ",[Cevaplayan]=@Cevaplayan " +
                                        ",[CevapAciklama]=@CevapAciklama " +
                                        ",[CevaplananTarih]=@CevaplananTarih " +
                                        ",[CevaplayanIP]=@CevaplayanIP " +
                                        "where Guid=@Guid", conn))
                    {
                        query.Parameters.AddWithValue("@Durumu", "Reddedildi");
                        query.Parameters.AddWithValue("@Cevaplayan", txtCevaplayan.Text);
                        query.Parameters.AddWithValue("@CevapAciklama", txtAciklama.Text);
                        query.Parameters.AddWithValue("@CevaplananTarih", DateTime.Now);
                        query.Parameters.AddWithValue("@CevaplayanIP", GetIPAddress());
                        query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());

                        query.ExecuteNonQuery();

                        // Built the same way as the approval text: Turkish letters are restored in
                        // code and name, user input is HTML-encoded, and dates use Turkish month
                        // names.
                        string mesajinnen = (gtarih.ToString("dd MMMM yyyy", turkce)) + " tarihinde göndermiş olduğunuz " + ReplaceToOriginal(carikod) + " cari kodlu " + ReplaceToOriginal(cariad) + " adlı cariye ait <br/>"
                            + (yazildigitarih.ToString("MMMM yyyy", turkce)) + " dönemine ait Cari Hesap Mutabakatı cevaplanmıştır.<br/><br/>"
                            + "Cevaplayan Kişi: <b>" + HttpUtility.HtmlEncode(txtCevaplayan.Text) + "</b><br/>"
                            + "Cevap Açıklaması: <b>" + HttpUtility.HtmlEncode(txtAciklama.Text) + "</b><br/>"
                            + "Cevap: <b>Reddedildi</b>";

                        string konusu = "Cari Hesap Mutabakatı Reddedildi";

                        // Sent regardless of ce_BildirimMailiOnay. MailYolla opens its own
                        // connection to read the settings.
                        MailYolla(konusu, mesajinnen);

                        // A failed mail is logged inside MailYolla, so this redirect still runs.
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
        /// Prefers the first entry of the X-Forwarded-For header, which proxies build as a
        /// comma-separated list, and otherwise uses the direct peer address. Example: a header "a,
        /// b" yields "a". The entry is not trimmed, and a missing or empty header falls back to
        /// REMOTE_ADDR.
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
        /// Sends an HTML mail from the branch's mail account to its answer address. It rereads the
        /// branch code and SMTP settings into locals that shadow the same-named fields, so it does
        /// not depend on Page_Load having loaded them. Any failure, including an empty host or
        /// address, is logged and swallowed.
        /// </summary>
        protected void MailYolla(string baslik, string icerik)
        {
            string connstr = new SqlConnectionStringBuilder
            {
                PersistSecurityInfo = true,
                UserID = prm1,
                Password = prm2,
                InitialCatalog = Session["sirket"]?.ToString() ?? string.Empty,
                DataSource = Session["server"]?.ToString() ?? string.Empty,
                CurrentLanguage = "Turkish",
                PacketSize = 4096
            }.ConnectionString;
            using (SqlConnection conn = new SqlConnection(connstr))
            {

                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    Log.Instance.Yaz("Connect olamadı.", ex);
                }
                int subekodu = 0;
                // parametrelerden okunacaklar
                string txtFirmaMailHesapAdi = "";
                string txtFirmaMailHesapSifresi = "";
                string host = "";
                int port = 0;
                bool enableSSL = false;
                string txtCevapMailHesapAdi = "";

                try
                {
                    using (SqlCommand query = new SqlCommand("select [SubeKodu] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                    {
                        query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                        // Keeps 0 on failure, so the parameter query then looks for branch 0.
                        subekodu = (int)query.ExecuteScalar();
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Yaz(ex);
                }

                // parametrelerden okunacak olan

                try
                {
                    // Only the first matching row is used. Without one, the host stays empty and
                    // the send below fails and is logged.
                    using (SqlCommand cmd = new SqlCommand("SELECT * FROM _Lannezo_Mutabakat_Parametreler WHERE SubeKodu = @SubeKodu", conn))
                    {
                        cmd.Parameters.AddWithValue("@SubeKodu", subekodu);

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {

                                txtFirmaMailHesapAdi = reader["txtFirmaMailHesapAdi"].ToString();
                                txtFirmaMailHesapSifresi = reader["txtFirmaMailHesapSifresi"].ToString();
                                host = reader["txtFirmaSMTP"].ToString();
                                port = Convert.ToInt32(reader["txtFirmaSMTPPort"].ToString());
                                enableSSL = (bool)reader["txtSSL"];
                                txtCevapMailHesapAdi = reader["txtCevapMailHesapAdi"].ToString();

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
                    // Authenticates with the account address itself, not txtFirmaMailKullaniciAdi.
                    // The client and message are both disposed after the single Send.
                    using (var smtpClient = new SmtpClient
                    {
                        Host = host,
                        Port = port,
                        EnableSsl = enableSSL,
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(txtFirmaMailHesapAdi, txtFirmaMailHesapSifresi)
                    })
                    using (MailMessage mail = new MailMessage(txtFirmaMailHesapAdi, txtCevapMailHesapAdi))
                    {
                        mail.Subject = baslik;
                        // Needed so the br and b tags in the body render as formatting.
                        mail.IsBodyHtml = true;
                        mail.Body = icerik;
                        smtpClient.Send(mail);
                    }
                }

                catch (Exception ex)
                {
                    Log.Instance.Yaz(ex);
                }

            }
        }

        /// <summary>
        /// Replaces a fixed set of single characters with Turkish letters, upper case first and
        /// then lower case, and returns the new string. Example: "ÞÝÐ" becomes "ŞİĞ" and "ý"
        /// becomes "ı". A null input throws on the first Replace. The callers pass ToString
        /// results, which are never null.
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

            //small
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
