using System;
using System.IO;
using System.Resources;
using System.Text;
using System.Xml;

namespace Eu.Teltaza.MilleCommons.Utility
{
    /// <summary>
    /// Risolve i documenti richiamati dai fogli di stile (xsl:include, document()) leggendoli dalle risorse
    /// della libreria, per nome file senza estensione; gli altri indirizzi come XmlUrlResolver.
    /// </summary>
    public class XmlEmbeddedResourcesResolver : XmlUrlResolver
    {
        private readonly ResourceManager resourceManager;

        public XmlEmbeddedResourcesResolver(ResourceManager resourceManager)
        {
            this.resourceManager = resourceManager;
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            // A null resource manager gives null here, so every URI falls back to normal
            // resolution; "/x/common.xsl" looks up the key "common".
            string resource = resourceManager?.GetString(Path.GetFileNameWithoutExtension(absoluteUri.LocalPath));
            if (resource == null)
                return base.GetEntity(absoluteUri, role, ofObjectToReturn);
            // The text is returned as UTF-8 bytes, so a declaration naming another encoding would
            // not match them.
            return new MemoryStream(Encoding.UTF8.GetBytes(resource));
        }
    }
}
