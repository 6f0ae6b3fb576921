/*
 * Result of one mail send: Durum is the success flag and Detay carries the failure text.
 */
namespace MutabakatDAL.CtClass
{
    public class MailSendStatus
    {
        public bool Durum { get; set; }

        public string Detay { get; set; }
    }
}
