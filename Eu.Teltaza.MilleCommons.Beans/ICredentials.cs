namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Interface for all the Beans of Credentials section
    /// </summary>
    public interface ICredentials
    {
        /// <summary>
        /// Xml's tag IDCREDENZIALI.
        /// </summary>
        string IdCredenziali { get; set; }

        /// <summary>
        /// Xml's tag CODICEFISCALEINTESTATARIO.
        /// </summary>
        string CodiceFiscaleIntestatario { get; set; }

        /// <summary>
        /// Xml's tag USERNAME.
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// Xml's tag PASSWORD.
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Xml's tag PIN.
        /// </summary>
        string Pincode { get; set; }

        /// <summary>
        /// Xml's tag PROXYSERVER.
        /// </summary>
        string ProxyServer { get; set; }

        /// <summary>
        /// Xml's tag PROXYUSERNAME.
        /// </summary>
        string ProxyUsername { get; set; }

        /// <summary>
        /// Xml's tag PROXYPASSWORD.
        /// </summary>
        string ProxyPassword { get; set; }

        /// <summary>
        /// Xml's tag PROXYENABLED.
        /// </summary>
        bool ProxyEnabled { get; set; }
    }
}
