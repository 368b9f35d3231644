using System.IO;

namespace Eu.Teltaza.MilleCommons.Resources.Properties
{
    /// <summary>
    /// Risorse della libreria. fse: certificato pubblico con cui si cifrano i dati del paziente per il
    /// servizio regionale (qui un certificato sostitutivo fatto con openssl, la sua chiave privata sta in stubs/certs).
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Each read of fse loads the embedded resource again and returns a new array, so a caller
        /// can change its copy without affecting later reads.
        /// </summary>
        public static byte[] fse => Read("fse.cer");

        private static byte[] Read(string name)
        {
            // The resource must be embedded under this class's namespace plus the file name, e.g.
            // "Eu.Teltaza.MilleCommons.Resources.Properties.fse.cer".
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(typeof(Resources).Namespace + "." + name))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
