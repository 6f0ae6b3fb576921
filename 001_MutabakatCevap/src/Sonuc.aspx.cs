using MutabakatDAL.Helpers;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.UI;

namespace MutabakatCevap
{
    public partial class Sonuc : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string carikod = "";
            string tarih = "";
            string cevaplayan = "";
            string durum = "";
            try
            {
                string prm1 = ConfigurationManager.AppSettings["prm1"].ToString();
                string prm2 = ConfigurationManager.AppSettings["prm2"].ToString();



                string connstr = "Persist Security Info=True;" +
                                "User ID=" + prm1 + ";" +
                                "password=" + prm2 + ";" +
                                "Initial Catalog=" + Session["sirket"].ToString() + ";" +
                                "Data Source=" + Session["server"].ToString() + ";" +
                                "Current Language=Turkish;" +
                                "Packet Size=4096";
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
                        using (SqlCommand query = new SqlCommand("select [CariAdi] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            carikod = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [CevaplananTarih] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            tarih = ((DateTime)query.ExecuteScalar()).ToShortDateString();
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [Cevaplayan] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            cevaplayan = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [Durumu] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            durum = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {

                    }


                    conn.Dispose();
                }
            }

            catch (SqlException ex)
            {
                Log.Instance.Yaz(ex);
            }

            lblFirmaUnvani.Text = "Sayın : " + carikod;
            lblSatir1.Text = tarih + " tarihinde " + cevaplayan + " tarafından ilgili mutabakat formu";
            lblSatir2.Text = "Kayıtlarımıza " + durum + " olarak kaydedilmiştir.";
            lblBaBelgeSayisi.Text = "Durumu hakkında sorunuz veya itirazınız var ise ";
            lblBaBelgeTutari.Text = "Firmamız Muhasebe departmanı ile irtibata geçebilirsiniz.";
            lblBsBelgeSayisi.Text = "Online mutabakat sistemini tercih ettiğiniz için teşekkür ederiz.";
            lblBsBelgeTutari.Text = "Saygılarımızla.";

        }
    }
}
