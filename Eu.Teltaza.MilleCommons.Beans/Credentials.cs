/*
 * Carries login, PIN and proxy settings as plain settable properties with no logic; every string
 * may be null and ProxyEnabled stays false until set.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
#nullable enable
    public class Credentials : ICredentials
    {
        public string? IdCredenziali { get; set; }
        public string? CodiceFiscaleIntestatario { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public string? Pincode { get; set; }
        public string? ProxyServer { get; set; }
        public string? ProxyUsername { get; set; }
        public string? ProxyPassword { get; set; }
        public bool ProxyEnabled { get; set; }
    }
}
