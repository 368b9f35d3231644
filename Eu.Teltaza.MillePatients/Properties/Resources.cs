using System.IO;

namespace Eu.Teltaza.MillePatients.Properties
{
    /// <summary>
    /// Risorse della libreria. SanitelCF: certificato pubblico SOGEI con cui si cifrano PIN e codici fiscali per i
    /// servizi MEF (qui un certificato sostitutivo fatto con openssl, la sua chiave privata sta in stubs/certs).
    /// </summary>
    public static class Resources
    {
        public static byte[] SanitelCF
        {
            get
            {
                // Each read loads the embedded resource again into a new array. If the name is not
                // embedded the stream is null and CopyTo throws.
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Eu.Teltaza.MillePatients.Properties.SanitelCF.cer"))
                using (var bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
