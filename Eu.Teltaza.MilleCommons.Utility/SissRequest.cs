/*
 * Posts a request string to a fixed local loopback service through BReq.WebApiCallFast and returns
 * its reply. Requests containing "ICCE.identificaCittadinoGUI" use the GUI timeout and fail on the
 * first WebException. All others use the prescription timeout and are retried once after a
 * WebException. Other exceptions propagate at once.
 */
using System;
using System.Net;
using Eu.Teltaza.MilleCommons.Beans;

namespace Eu.Teltaza.MilleCommons.Utility
{
	public static class SissRequest
	{
		#region WebFacilityService
		public static string SendData(string param, int iGuiTimeout = 90000, int iPrescriptionTimeout = 120000)
		{
			bool bFirstAttempt = !param.Contains("ICCE.identificaCittadinoGUI");
			int iTimeout = param.Contains("ICCE.identificaCittadinoGUI") ? iGuiTimeout : iPrescriptionTimeout;

			return SendHttp(param, bFirstAttempt, iTimeout);
		}

		private static string SendHttp(string param, bool first_attempt, int iTimeout)
		{
			string partialResp = string.Empty;
			bool bTryConnection = true;
			// Talvolta il servizio va in timeout, riprova una volta.
			while (bTryConnection)
			{
				try {
					partialResp = BReq.WebApiCallFast("http://127.0.0.1:8000", param, iTimeout);
					bTryConnection = false;
				}
				catch (WebException)
				{
					if (first_attempt) first_attempt = false;
					else throw;
				}
			}
			return partialResp;
		}
		#endregion

	}
}
