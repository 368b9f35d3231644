namespace Eu.Teltaza.MilleCommons.Utility
{
	public class sissWarning
	{
		public string codiceWarning = string.Empty;
		public string descWarning = string.Empty;
		public string nomeCampo = string.Empty;
		public string valoreCampo = string.Empty;
		public string descWarningCampo = string.Empty;
		public string codiceWarningCampo = string.Empty;
		public string ROI = string.Empty;

		/// <summary>
		/// With nomeCampo "X" this gives "desc (X)". With nomeCampo empty it gives "desc " with a
		/// trailing space.
		/// </summary>
		public override string ToString()
		{
			return
				string.Format("{0} {1}{2}{3}", descWarning,
				// questo campo non è sempre valorizzato per cui nel caso non ci sia si evitano le parentesi
				(nomeCampo.Length > 0 ? "(" : ""),
				nomeCampo,
				(nomeCampo.Length > 0 ? ")" : ""));
		}

	}
}
