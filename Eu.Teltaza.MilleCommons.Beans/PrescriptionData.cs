/*
 * Holds one prescription's content: a catalogue name and version, a compilation time, one
 * Impegnativa, and lists of exemptions, problems and consents, all as settable properties.
 */
using System;
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public class PrescriptionData : IPrescriptionData
    {
        public string CatalogoNome { get; set; }
        public string CatalogoVersione { get; set; }

        public DateTime DataCompilazione { get; set; }

        public ImpegnativaDemat Impegnativa { get; set; }

        public List<Exemption> Esenzioni { get; set; }

        public List<ProblemaDemat> Problemi { get; set; }

        public List<ConsensoDemat> Consensi { get; set; }

        public PrescriptionData()
        {
            // Local clock time at construction; the lists and Impegnativa stay null until a caller
            // assigns them.
            this.DataCompilazione = DateTime.Now;
        }
    }
}
