namespace Eu.Teltaza.MilleCommons.Utility
{
	/// <summary>
	/// Esito di una risposta SISS: tipo di ricetta da stampare
	/// </summary>
	public enum sissPrescriptionType
	{
		/// <summary>
		/// Errore is the first member, value 0, so default(sissPrescriptionType) is Errore.
		/// </summary>
		Errore,
		Rossa,
		RossaDowngrade,
		Promemoria,
		PromemoriaConWarning
	}
}
