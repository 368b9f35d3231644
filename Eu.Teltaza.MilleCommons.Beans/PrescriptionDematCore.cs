/*
 * Carries one prescription payload: catalogue name and version, a compile timestamp set to local
 * time on construction, and four item lists that stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public class PrescriptionDematCore
    {
        public String CatalogoNome { get; set; }
        public String CatalogoVersione { get; set; }
        public DateTime DataCompilazione { get; set; }

        public List<ImpegnativaDemat> Impegnative { get; set; }
        public List<ProblemaDemat> Problemi { get; set; }
        public List<ConsensoDemat> Consensi { get; set; }
        public List<EsenzioneDemat> Esenzioni { get; set; }

        public PrescriptionDematCore()
        {
            DataCompilazione = DateTime.Now;
        }
    }
}
