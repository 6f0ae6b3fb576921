/*
 * Shows the answer already recorded for the reconciliation keyed by the session's GuidId. It reads
 * the name, answer date, responder and status from the log row and adds fixed closing lines.
 * ChCevapla sends the user here when the row is no longer awaiting an answer. The connection uses
 * the prm1 and prm2 app settings as SQL login plus the session's server and sirket values. Each
 * field has its own query, so one failed read blanks only that value. A contact-the-company
 * message appears instead when all four are blank or something outside those blocks throws.
 */
using MutabakatDAL.Helpers;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.UI;

namespace MutabakatCevap
{
    public partial class OncedenCevaplanmis : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string unvan = "";
            string tarih = "";
            string cevaplayan = "";
            string durum = "";
            string prm1;
            string prm2;
            string guid = "";
            string server_ = "";
            string sirket_ = "";
            try
            {
                // Missing session values are only logged. The builder below substitutes empty
                // strings, and the failure surfaces when the connection opens.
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
                // A missing app setting makes ToString throw. The outer catch turns that into the
                // error message.
                prm1 = ConfigurationManager.AppSettings["prm1"].ToString();
                if (string.IsNullOrWhiteSpace(prm1))
                {
                    Log.Instance.Yaz("prm1 okunamadı.");
                }
                prm2 = ConfigurationManager.AppSettings["prm2"].ToString();
                if (string.IsNullOrWhiteSpace(prm2))
                {
                    Log.Instance.Yaz("prm2 okunamadı.");
                }
                // The ?? turns a missing GuidId into an empty string, so the queries below still
                // run. Each query then finds nothing or fails, and its own catch handles it.
                guid = Session["GuidId"]?.ToString() ?? "";
                if (string.IsNullOrWhiteSpace(guid))
                {
                    Log.Instance.Yaz("guid okunamadı.");
                }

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
                    try
                    {
                        // An open failure is only logged. Every query after it then fails and is
                        // caught, leaving all four values blank.
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Connect olamadı.", ex);
                    }
                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [CariAdi] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", guid);
                            // A missing row leaves unvan null, which counts as blank in the check
                            // below.
                            unvan = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Ünvan okunamadı.", ex);
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [CevaplananTarih] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", guid);
                            // ToShortDateString follows the current thread culture. A NULL answer
                            // date makes the cast throw and leaves tarih empty.
                            tarih = ((DateTime)query.ExecuteScalar()).ToShortDateString();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Tarih okunamadı.");
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [Cevaplayan] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", guid);
                            cevaplayan = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Cevaplayan okunamadı.");
                    }
                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [Durumu] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", guid);
                            durum = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Durum okunamadı.");
                    }

                    conn.Dispose();
                    // All four blank means the row was not read at all, so the generic message
                    // replaces the detail lines. If any one value was read, the details are shown
                    // with blanks for the rest.
                    if (string.IsNullOrWhiteSpace(unvan) &&
                        string.IsNullOrWhiteSpace(tarih) &&
                        string.IsNullOrWhiteSpace(cevaplayan) &&
                        string.IsNullOrWhiteSpace(durum))
                    {
                        lblFirmaUnvani.Text = "Bilgiler okunamadı. Firma ile iletişime geçiniz.";
                    }
                    else
                    {
                        lblFirmaUnvani.Text = "Sayın : " + unvan;
                        // The responder name is HTML-encoded because it holds text typed on
                        // ChCevapla.
                        lblSatir1.Text = tarih + " tarihinde " + Server.HtmlEncode(cevaplayan) + " tarafından ilgili mutabakat formu cevaplanmıştır.";
                        // Shows the raw status value, such as Onaylandi or Reddedildi as written
                        // by ChCevapla.
                        lblSatir2.Text = "Kayıtlarımızda ilgili mutabakat " + durum + " olarak izlenmektedir.";
                        lblBaBelgeSayisi.Text = "Durumu hakkında sorunuz veya itirazınız var ise ";
                        lblBaBelgeTutari.Text = "Firmamız Muhasebe departmanı ile irtibata geçebilirsiniz.";
                        lblBsBelgeSayisi.Text = "Online mutabakat sistemini tercih ettiğiniz için teşekkür ederiz.";
                        lblBsBelgeTutari.Text = "Saygılarımızla.";
                    }
                }
            }

            catch (Exception ex)
            {
                // Reached for errors outside the per-query blocks, such as a missing app setting.
                // Only the first label is set, so the others keep their markup values.
                lblFirmaUnvani.Text = "Bir hata oluştu, Firma ile iletişime geçiniz.";
                Log.Instance.Yaz(ex);
            }

            
        }
    }
}
