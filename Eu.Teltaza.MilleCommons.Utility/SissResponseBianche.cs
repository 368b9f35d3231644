/*
 * Parses the XML reply for the variant whose result carries nrbe and pinNrbe. The constructor
 * fills public fields, warning and error lists, and GetMessage, and PrescriptionType classifies
 * the result. The schema namespace is built from the 2021-01 segment plus the service name, with
 * no suffix handling. Later sections overwrite esitoServizio and promemoriaRE, and a SOAP Fault
 * replaces the accumulated message with its code and string.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Eu.Teltaza.MilleCommons.Utility
{
	public class SissResponseBianche
	{
		public SissResponseBianche(string xmlResponse, string servizio)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// LoadXml throws on malformed input, so construction fails for a non-XML reply.
			xmlDoc.LoadXml(xmlResponse);
			XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xmlDoc.NameTable);
			xmlnsManager.AddNamespace("soap-env", "http://schemas.xmlsoap.org/soap/envelope/");
			xmlnsManager.AddNamespace("m", "http://www.crs.lombardia.it/schemas/DCSanita/GSSC/2021-01/" + servizio + "/");

			// Reads rispostaRicetta, taking nrbe and pinNrbe in place of the identifier,
			// electronic number and MEF code used by SissResponse.
			XmlNode respRicetta = xmlDoc.SelectSingleNode("SissResponse/rispostaRicetta", xmlnsManager);
			if (respRicetta != null)
			{
				esitoServizio = GetInnerText(respRicetta, "esitoServizio", xmlnsManager);
				progressivoPrescrizione = GetInnerText(respRicetta, "progressivoPrescrizione", xmlnsManager);
				nrbe = GetInnerText(respRicetta, "nrbe", xmlnsManager);
				pinNrbe = GetInnerText(respRicetta, "pinNrbe", xmlnsManager);
				promemoriaRE = GetInnerText(respRicetta, "promemoriaRE", xmlnsManager);
			}

			XmlNode respPromemoria = xmlDoc.SelectSingleNode("SissResponse/rispostaPromemoria", xmlnsManager);
			if (respPromemoria != null)
			{
				// Overwrites esitoServizio and promemoriaRE if a rispostaRicetta section was also
				// present.
				esitoServizio = GetInnerText(respPromemoria, "esitoServizio", xmlnsManager);
				promemoriaRE = GetInnerText(respPromemoria, "promemoriaRE", xmlnsManager);
			}

			XmlNode respAnnulla = xmlDoc.SelectSingleNode("SissResponse/rispostaRicettaAnnullata", xmlnsManager);
			if (respAnnulla != null)
			{
				esitoServizio = GetInnerText(respAnnulla, "esitoServizio", xmlnsManager);
			}

			XmlNode warningList = xmlDoc.SelectSingleNode("SissResponse/listaWarning", xmlnsManager);
			if (warningList != null)
			{
				string separator = string.Empty;
				foreach (XmlNode warningItem in warningList.ChildNodes)
				{
					sissWarning oWarning = new sissWarning();
					oWarning.codiceWarning = GetInnerText(warningItem, "codiceWarning", xmlnsManager);
					oWarning.descWarning = GetInnerText(warningItem, "descWarning", xmlnsManager);
					oWarning.nomeCampo = GetInnerText(warningItem, "nomeCampo", xmlnsManager);
					oWarning.valoreCampo = GetInnerText(warningItem, "valoreCampo", xmlnsManager);
					oWarning.descWarningCampo = GetInnerText(warningItem, "descWarningCampo", xmlnsManager);
					oWarning.codiceWarningCampo = GetInnerText(warningItem, "codiceWarningCampo", xmlnsManager);
					oWarning.ROI = GetInnerText(warningItem, "ROI", xmlnsManager);
					warnings.Add(oWarning);
					// GetMessage starts null, which concatenates as empty, so lines are joined by
					// newlines with none leading.
					GetMessage = GetMessage + separator + oWarning.ToString();
					separator = Environment.NewLine;
				}
			}

			XmlNode respNegativa = xmlDoc.SelectSingleNode("SissResponse/esitoNegativo", xmlnsManager);
			if (respNegativa != null)
			{
				// If listaEccezioni is absent, this returns null and the loop throws
				// NullReferenceException out of the constructor.
				XmlNode listaEccezioni = respNegativa.SelectSingleNode("listaEccezioni");
				string separator = string.Empty;
				foreach (XmlNode errorItem in listaEccezioni.ChildNodes)
				{
					sissError oError = new sissError();
					oError.codiceEccezione = GetInnerText(errorItem, "codiceEccezione", xmlnsManager);
					oError.descEccezione = GetInnerText(errorItem, "descEccezione", xmlnsManager);
					oError.nomeCampo = GetInnerText(errorItem, "nomeCampo", xmlnsManager);
					oError.valoreCampo = GetInnerText(errorItem, "valoreCampo", xmlnsManager);
					oError.descEccezioneCampo = GetInnerText(errorItem, "descEccezioneCampo", xmlnsManager);
					oError.codiceEccezioneCampo = GetInnerText(errorItem, "codiceEccezioneCampo", xmlnsManager);
					oError.ROI = GetInnerText(errorItem, "ROI", xmlnsManager);
					errors.Add(oError);
					GetMessage = GetMessage + separator + oError.ToString();
					separator = Environment.NewLine;
				}
			}

			// Looked up relative to the root element, so Body must be its direct child. Any
			// message built from warnings or errors is overwritten by the fault code and string.
			XmlNode respGenerica = xmlDoc.DocumentElement.SelectSingleNode("soap-env:Body/soap-env:Fault", xmlnsManager);
			if (respGenerica != null)
			{
				faultString = GetInnerText(respGenerica, "faultstring", xmlnsManager);
				faultCode = GetInnerText(respGenerica, "faultcode", xmlnsManager);
				GetMessage = faultCode + " " + faultString;
			}
		} //FINE COSTRUTTORE

		/// <summary>
		/// The first match wins. Errors, or a non-empty faultCode, give Errore. A non-empty nrbe
		/// gives Promemoria, or PromemoriaConWarning when warnings were parsed. Anything else,
		/// including a reply with only pinNrbe, is Errore. This never rewrites GetMessage and never
		/// returns a red prescription type.
		/// </summary>
		public sissPrescriptionType PrescriptionType()
		{
			if (errors.Count > 0) return sissPrescriptionType.Errore;
			if (faultCode != string.Empty) return sissPrescriptionType.Errore;
			if (!String.IsNullOrEmpty(nrbe))
			{
				if (warnings.Count == 0)
					return sissPrescriptionType.Promemoria;
				else
					return sissPrescriptionType.PromemoriaConWarning;
			}
			return sissPrescriptionType.Errore;
		}

		/// <summary>
		/// Any failure, including a missing node that makes SelectSingleNode return null, yields an
		/// empty string.
		/// </summary>
		private static string GetInnerText(XmlNode node, string path, XmlNamespaceManager xmlnsManager)
		{
			try
			{
				return node.SelectSingleNode(path, xmlnsManager).InnerText;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Stays empty unless a rispostaRicetta section supplies it; with no error or fault
		/// present, PrescriptionType depends only on this value.
		/// </summary>
		public string nrbe = string.Empty;

		public string pinNrbe = string.Empty;

		public string promemoriaRE = string.Empty;

		public string esitoServizio = string.Empty;

		public string GetMessage { get; private set; }

		string progressivoPrescrizione = string.Empty;
		string codiceErrore = string.Empty;
		string descErrore = string.Empty;

		// riporta l'eventuale risorsa di sistema che non è stato possibile  raggiungere o utilizzare per adempire alla richiesta. Un verbo non valido (e.g., HTTP PUT su una risorsa di sola lettura).
		// un servizio non esistente o raggiungibile per via di malfunzionamenti nel dominio di esecuzione
		// Un secondo campo che contiene la descrizione dell'errore
		string faultString = string.Empty;
		// un valore che segnala la tipologia dell'errore...guardare la documentazione della piattaforma per il dettaglio della codifica dell'errore...
		string faultCode = string.Empty;
		List<sissWarning> warnings = new List<sissWarning>();
		List<sissWarning> downgrade = new List<sissWarning>();
		List<sissError> errors = new List<sissError>();
	}
}
