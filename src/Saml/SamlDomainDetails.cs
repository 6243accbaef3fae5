/*
 * A plain record of one domain's SAML settings (target and reply URLs, issuer, certificate text
 * and login domain), keyed by ID.
 */
namespace DradaTra.Saml
{
    class SamlDomainDetails
    {
        public int ID { get; set; }
        public string Domain { get; set; }
        public string TargetUrl { get; set; }
        public string ReplyUrl { get; set; }
        public string Issuer { get; set; }
        public string Certificate { get; set; }
        public string LoginDomain { get; set; }
    }
}
