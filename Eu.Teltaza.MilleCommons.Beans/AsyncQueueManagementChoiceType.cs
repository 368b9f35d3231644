namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Elenco delle azioni che si possono innescare nelle code di richieste asincrone, ad esempio al reinvio a seguito di errore
    /// </summary>
    public enum AsyncQueueManagementChoiceType
    {
        /// <summary> Undefined </summary>
        UNDEFINED, //0
        /// <summary> Errore di connessione, e' possibile fare invio a demat (e anche stampa timeout senza richiesta), abortire, demat e richiesta con salvataggio temporaneo impegnativa (ERROR) </summary>
        ERROR_CONNECTION_RED_VS_DEMAT, //1
        /// <summary> Errore di connessione, e' possibile fare solo abort e N.I. (ERROR) </summary>
        ERROR_CONNECTION_RED_VS_ABORT, //2
        /// <summary> Errore di connessione, e' possibile fare solo abort, N.I.,  demat e demat+abort (ERROR)
        ///           NB: 25/09/2023 nuovo caso, introdotta versione demat per errore di connessione e quindi si puo' ancora ABORTIRE</summary>
        ERROR_CONNECTION_RED_VS_ABORT_VS_DEMAT, //3
        /// <summary> Errore di connessione, e' possibile fare solo abort con N.I.,  demat e demat+abort (ERROR)
        ///           NB: 25/09/2023 nuovo caso, introdotta versione demat per errore di connessione e quindi si puo' ancora ABORTIRE</summary>
        ERROR_CONNECTION_RED_VS_ABORT_VS_DEMAT_WITHOUT_SAVE, //4
        /// <summary> Errore di rispedizione (Warning), viene rispedita in automatico, e' possibile fare invio a demat (e anche stampa timeout senza richiesta) oppure insistere e sovrascrivendo la precedente, NON corretta o annullare inviando il messaggio di annullo(ERROR_CONNECTION_RED)
        ///           Non e' possibile stampare direttamente oltre il TimeoutLastPrint </summary>
        ERROR_REJECTED_RED_WITH_SEND_VS_ABORT, //5
        /// <summary> Allerta (Warning), dalla ricezione della risposta sono passati + di 55 min (oppure oltre N minuti se impostati opportuni parametri), rispedita in automatico, insistere o correggere se possibile oppure inviare il messaggio di abbandono/annullo e salvando la richiesta (in fase di "abbandono/annullo" chiede se salvare gli esami anamnestici o prestazioni)
        ///           Se non riesce a rispedirla fa vedere messaggio classico per errori di connessione        
        ///           Non e' possibile stampare direttamente oltre il TimeoutLastPrint
        ///           Viene attivata in automatico l'opzione di rispedire la richiesta </summary>
        ERROR_REJECTED_RED_WITHOUT_SEND_VS_ABORT, //6
        /// <summary> Allerta (WARNING), e' previsto solo il demat, il numero IUP esce nel messaggio.
        ///           Ammette la chiusura alla fine del Timeout forzata senza aver fatto la stampa (Come gli errori e i WARNING e i SUCCESSI K2) </summary>
        ERROR_REJECTED_WITH_QUESTION_DEMAT_VS_ABORT, //7
        /// <summary> "Successo con possibile stampa Manuale" </summary>
        SUCCESS_PRINT_VS_NOTHING, //8
        /// <summary> "Successo con possibile stampa Manuale + Codice" </summary>
        SUCCESS_PRINT_VS_CODE, //9
        /// <summary> Errore di connessione, e' possibile FARE SOLO ASINC_ABORT_VS_DELAY (ERROR)
        ///           NB: 25/09/2023 nuovo caso, introdotta versione demat per errore di connessione e quindi si puo' ancora ABORTIRE</summary>
        ERROR_CONNECTION_RED_VS_ABORT_VS_DELAY, //10
        /// <summary> Errore di connessione, FARE SOLO ASINC_ABORT_VS_DELAY (ERROR)
        ///           NB: 25/09/2023 nuovo caso, introdotta versione demat per errore di connessione e quindi si puo' ancora ABORTIRE</summary>
        ERROR_CONNECTION_RED_VS_ABORT_VS_DELAY_WITHOUT_SAVE, //11
        /// <summary> Errore di COMUNICAZIONE/CONNESSIONE rispedita ma non ancora disponibile, in attesa di controllo			  
        ///           attiva sempre attesa risposta con pin: puo'' chiudere e fare orm o aborto
        ///                                                  puo'' annullare inviando comunque il messaggio in rete
        ///                                                  puo'' sovrascrivere in rete senza spedire il messaggio di annullo
        ///                                                  puo'' sovrascrivere con messaggio di annullo
        ///                                                  mostra orm (ma senza bottone ristampa)
        /// NB: per APP_DELAY
        ///     puo'' chiudere e faro orm o abortire
        ///     mostra orm ma senza bottone ristampa
        ///     ammette solo l'aborto
        ///     
        ///     NB: 25/09/2023
        ///     si aggiunge opzione "demat_VS_Abort" per questo gruppo:
        ///     anche se in sospeso, si puo' forzare la demat e NON fare NESSUN'altra operazione a libertum, successivamente !
        ///                                                  
        /// </summary>
        ERROR_CONNECTION_RED_WITHOUT_SEND_VS_ABORT_VS_DELAY, //12
        /// <summary> Tutte le opzioni disabilitate, prima deve armarsi e poi chiudere
        ///           "Errore (Fatal), la ricetta non contiene tutti gli elementi necessari alla dematerializzazione.
        ///            Non è possibile inoltrare la ricetta.
        ///            Modificare la ricetta ed inviarla nuovamente"
        ///           i parametri di ricetta sotto elementi di chiusura non avrebbero permesso l'invio </summary>
        ERROR_DATA_REQUIRED, //13
        /// <summary> In attesa della scelta dell'utente </summary>
        WaitForUserSelection, //14
        /// <summary> Invio della prescrizione </summary>
        Send_Prescription, //15
        /// <summary> Prescrizione non inviata </summary>
        Dont_Send_Prescription, //16
        /// <summary> Errore di connessione, stampa della rossa </summary>
        Option_Connection_Error_Print_Red, //17
        /// <summary> Errore di connessione, rossa da fare in seguito </summary>
        Option_Connection_Error_Do_Red_Later, //18
        /// <summary> Errore di connessione, prescrizione sospesa </summary>
        Option_Connection_Error_Suspend_Prescription, //19
        /// <summary> Rifiuto della prescrizione </summary>
        Option_Rejection, //20
        /// <summary> Rifiuto della prescrizione, invio forzabile </summary>
        Option_Rejection_Force, //21
        /// <summary> Rifiuto per errore, rossa forzata </summary>
        Option_Rejection_Error_Force_To_Red, //22
        /// <summary> Rifiuto per errore, rossa forzata da fare in seguito </summary>
        Option_Rejection_Error_Force_To_Red_Do_Red_Later, //23
        /// <summary> Rifiuto per errore, rossa forzata stampata ora e inviata in seguito </summary>
        Option_Rejection_Error_Force_To_Red_Print_Now_Send_Later, //24
        /// <summary> Successo, con opzione forzata </summary>
        Success_Option_Force, //25
        /// <summary> Successo, senza altre opzioni </summary>
        Success_Option_Steady //26
    }
}
