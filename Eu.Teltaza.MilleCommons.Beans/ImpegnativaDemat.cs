using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

#nullable disable
namespace Eu.Teltaza.MilleCommons.Beans
{
  public class ImpegnativaDemat
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string attributeIdAggiuntivo;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string tipoImpegnativa;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string tipoVisita;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string tipoRicetta;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string dataPrescrizione;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string oraPrescrizione;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string dematIup;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string motivo;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string sintesi;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string schedaAmmissione;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string urgenza;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string ripetibile;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string concessoSsn;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string ottoPerRegione;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string totaleConfezioni;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string oscurata;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string informativa;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string prelievoDomiciliare;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string tipoMedicoFirmatarioImpegnativa;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string numeroTessera;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string codiceIdentificativoIstituzione;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string notaCuf1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string notaCuf2;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string riquadroNumeroEsenzione;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string riquadroR;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string opzioneIcd9;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string opzioneIcd9SuAcc;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string opzioneStampaIndirizzoPaziente;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string sraA;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string marcaSraA;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string marcaSraR;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string marcaSraS;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string marcaUrgU;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string marcaUrgB;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string marcaUrgD;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string marcaUrgP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string marcaNonEsente;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string idImpegnativaMw;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string opzioneNoInformativaRegionale;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string prenota;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string prenotazioneSms;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string prenotazioneEmail;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string notaCup;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Exemption esenzione;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<AccertamentoDemat> accertamenti;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<FarmacoDemat> farmaci;

    public string Attribute_id_aggiuntivo
    {
      get => this.attributeIdAggiuntivo;
      set => this.attributeIdAggiuntivo = value;
    }

    public string Tipo_impegnativa
    {
      get => this.tipoImpegnativa;
      set => this.tipoImpegnativa = value;
    }

    public string Tipo_visita
    {
      get => this.tipoVisita;
      set => this.tipoVisita = value;
    }

    public string Tipo_ricetta
    {
      get => this.tipoRicetta;
      set => this.tipoRicetta = value;
    }

    public string Data_prescrizione
    {
      get => this.dataPrescrizione;
      set => this.dataPrescrizione = value;
    }

    public string Ora_prescrizione
    {
      get => this.oraPrescrizione;
      set => this.oraPrescrizione = value;
    }

    public string Demat_iup
    {
      get => this.dematIup;
      set => this.dematIup = value;
    }

    public string Motivo
    {
      get => this.motivo;
      set => this.motivo = value;
    }

    public string Sintesi
    {
      get => this.sintesi;
      set => this.sintesi = value;
    }

    public string Scheda_ammissione
    {
      get => this.schedaAmmissione;
      set => this.schedaAmmissione = value;
    }

    public string Urgenza
    {
      get => this.urgenza;
      set => this.urgenza = value;
    }

    public string Ripetibile
    {
      get => this.ripetibile;
      set => this.ripetibile = value;
    }

    public string Concesso_ssn
    {
      get => this.concessoSsn;
      set => this.concessoSsn = value;
    }

    public string Otto_per_regione
    {
      get => this.ottoPerRegione;
      set => this.ottoPerRegione = value;
    }

    public string Totale_confezioni
    {
      get => this.totaleConfezioni;
      set => this.totaleConfezioni = value;
    }

    public string Oscurata
    {
      get => this.oscurata;
      set => this.oscurata = value;
    }

    public string Informativa
    {
      get => this.informativa;
      set => this.informativa = value;
    }

    public string Prelievo_domiciliare
    {
      get => this.prelievoDomiciliare;
      set => this.prelievoDomiciliare = value;
    }

    public string Tipo_medico_firmatario_impegnativa
    {
      get => this.tipoMedicoFirmatarioImpegnativa;
      set => this.tipoMedicoFirmatarioImpegnativa = value;
    }

    public string Numero_tessera
    {
      get => this.numeroTessera;
      set => this.numeroTessera = value;
    }

    public string Codice_identificativo_istituzione
    {
      get => this.codiceIdentificativoIstituzione;
      set => this.codiceIdentificativoIstituzione = value;
    }

    public string Nota_cuf_1
    {
      get => this.notaCuf1;
      set => this.notaCuf1 = value;
    }

    public string Nota_cuf_2
    {
      get => this.notaCuf2;
      set => this.notaCuf2 = value;
    }

    public string Riquadro_numero_esenzione
    {
      get => this.riquadroNumeroEsenzione;
      set => this.riquadroNumeroEsenzione = value;
    }

    public string Riquadro_r
    {
      get => this.riquadroR;
      set => this.riquadroR = value;
    }

    public string Opzione_icd9
    {
      get => this.opzioneIcd9;
      set => this.opzioneIcd9 = value;
    }

    public string Opzione_icd9_su_acc
    {
      get => this.opzioneIcd9SuAcc;
      set => this.opzioneIcd9SuAcc = value;
    }

    public string Opzione_stampa_indirizzo_paziente
    {
      get => this.opzioneStampaIndirizzoPaziente;
      set => this.opzioneStampaIndirizzoPaziente = value;
    }

    public string Sra_a
    {
      get => this.sraA;
      set => this.sraA = value;
    }

    public string Marca_sra_a
    {
      get => this.marcaSraA;
      set => this.marcaSraA = value;
    }

    public string Marca_sra_r
    {
      get => this.marcaSraR;
      set => this.marcaSraR = value;
    }

    public string Marca_sra_s
    {
      get => this.marcaSraS;
      set => this.marcaSraS = value;
    }

    public string Marca_urg_u
    {
      get => this.marcaUrgU;
      set => this.marcaUrgU = value;
    }

    public string Marca_urg_b
    {
      get => this.marcaUrgB;
      set => this.marcaUrgB = value;
    }

    public string Marca_urg_d
    {
      get => this.marcaUrgD;
      set => this.marcaUrgD = value;
    }

    public string Marca_urg_p
    {
      get => this.marcaUrgP;
      set => this.marcaUrgP = value;
    }

    public string Marca_non_esente
    {
      get => this.marcaNonEsente;
      set => this.marcaNonEsente = value;
    }

    public string Id_impegnativa_mw
    {
      get => this.idImpegnativaMw;
      set => this.idImpegnativaMw = value;
    }

    public string Opzione_no_informativa_regionale
    {
      get => this.opzioneNoInformativaRegionale;
      set => this.opzioneNoInformativaRegionale = value;
    }

    public string Prenota
    {
      get => this.prenota;
      set => this.prenota = value;
    }

    public string Prenotazione_sms
    {
      get => this.prenotazioneSms;
      set => this.prenotazioneSms = value;
    }

    public string Prenotazione_email
    {
      get => this.prenotazioneEmail;
      set => this.prenotazioneEmail = value;
    }

    public string Nota_cup
    {
      get => this.notaCup;
      set => this.notaCup = value;
    }

    public Exemption Esenzione
    {
      get => this.esenzione;
      set => this.esenzione = value;
    }

    public List<AccertamentoDemat> Accertamenti
    {
      get => this.accertamenti;
      set => this.accertamenti = value;
    }

    public List<FarmacoDemat> Farmaci
    {
      get => this.farmaci;
      set => this.farmaci = value;
    }

    public ImpegnativaDemat()
    {
    }
  }
}
