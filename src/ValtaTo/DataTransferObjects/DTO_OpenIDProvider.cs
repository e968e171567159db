/*
 * Holds one sign-on provider's endpoint URLs, scope, client credentials and provider text as plain
 * strings keyed by _key. The class has no behaviour and checks none of these values.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An available OpenID sign-on provider from OpenIDSSOConfig.
    /// </summary>
    public class DTO_OpenIDProvider
    {
        public int _key { get; set; }
        public string OpenIdLoginURL { get; set; }
        public string OpenIdScope { get; set; }
        public string OpenIdClientId { get; set; }
        public string OpenIdClientSecret { get; set; }
        public string OpenIdRedirectURL { get; set; }
        public string OpenIdProfileURL { get; set; }
        public string OpenIdTokenURL { get; set; }
        public string OpenIDProvider { get; set; }
        public string OpenIDISS { get; set; }
    }
}
