using System;
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Contain prescription informations from Mille Window 
    /// </summary>
    public interface IPrescriptionData
    {
        /// <summary>
        /// Xml's tag CATALOGONOME.
        /// </summary>
        string CatalogoNome { get; set; }

        /// <summary>
        /// Xml's tag CATALOGOVERSIONE.
        /// </summary>
        string CatalogoVersione { get; set; }

        /// <summary>
        /// Xml's tag DATACOMPILAZIONE.
        /// </summary>
        DateTime DataCompilazione { get; set; }

        /// <summary>
        /// Xml's tag IMPEGNATIVA.
        /// </summary>
        ImpegnativaDemat Impegnativa { get; set; }

        /// <summary>
        /// Xml's tag ESENZIONI.
        /// </summary>
        /// <remarks>
        /// Don't use this field for sending esenzioni. Send Esenzioni in Paziente.
        /// But don't delete this field because it must be in xml for serialization.
        /// </remarks>
        List<Exemption> Esenzioni { get; set; }

        /// <summary>
        /// Xml's tag ELENCOPROBLEMI.
        /// </summary>
        List<ProblemaDemat> Problemi { get; set; }

        /// <summary>
        /// Xml's tag ELENCOCONSENSI.
        /// </summary>
        List<ConsensoDemat> Consensi { get; set; }
    }
}
