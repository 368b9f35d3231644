namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Elenco dei tipi errori, correlati alla risposta ricevuta dal server
    /// </summary>
    public enum ServerResponseStatusType
    {
        /// <summary> Undefined </summary>
        UNDEFINED, //0

        /// <summary> Nessun errore riportato </summary>
        OK, //1

        /// <summary> Errore critico, invio non completato e non ritentabile </summary>
        REJECTED_ERROR, //2

        /// <summary> Warning, errore ritentabile </summary>
        WARNING_ERROR, //3

        /// <summary> Errore di sistema lato server (500) </summary>
        SERVER_ERROR, //4

        /// <summary> Errore di connessione (ritentabile dopo il suo timeout) </summary>
        TIMEOUT_ERROR, //5

        /// <summary> Invio completato con successo, ma con messaggio di warning </summary>
        REJECTED_WITH_QUESTION, //6

        /// <summary> Attenzione la stampa è attiva ma non abbiamo ottentuo aa, quindi deve proporre alert di cre e chiudere finestra </summary>
        OK_DO_RED_WITHOUT_QUESTION, //7

        /// <summary> Invio completato </summary>
        DONE, //8

        /// <summary> Invio completato con warning </summary>
        DONE_WARNING, //9

        /// <summary> Invio completato, da stampare rossa </summary>
        DONE_DO_RED, //10

        /// <summary> Invio rifiutato </summary>
        REJECTED, //11

        /// <summary> Server non raggiungibile </summary>
        QI40_SERVER_OUT //12
    }
}
