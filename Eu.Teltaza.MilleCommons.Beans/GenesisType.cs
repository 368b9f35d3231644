namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Contains the List of reasons to call prescription popup (or demat (demat_versione_n)).
    /// </summary>
    /// <remarks>
    /// Values and Descriptions are compared with strings in resource file. You can add reasons here.
    /// </remarks>
    public enum GenesisType
    {
        /// <summary> //0 </summary>
        UNDEFINED,

        /// <summary> //1 Redemption of a private (or XMl invalid) prescription </summary>
        MW,

        /// <summary> //2 Chiamate dal menu' di genesisPO in tutti i casi in cui ci possono essere errori (Solo per DEMAT) e SOLO per versione 4 </summary>
        DEMAT_REJECTION_ERROR,

        /// <summary> //3 Chiamate dal menu' di genesisPO in tutti i casi in cui ci possono essere errori (Solo per DEMAT) e SOLO per versione 4 </summary>
        DEMAT_CONNECTION_ERROR,

        /// <summary> //4 Chiamate dal menu' di genesisPO in tutti i casi in cui ci possono essere errori (Solo per DEMAT) e SOLO per versione 4 </summary>
        DEMAT_TIMEOUT_ERROR,

        /// <summary> //5 Chiamate dal menu' di genesisPO in tutti i casi in cui ci possono essere errori (Solo per DEMAT) e SOLO per versione 4  </summary>
        DEMAT_NOT_ALLOWED_TYPE,

        /// <summary> //6 Chiamate dal menu' di genesisPO in tutti i casi in cui ci possono essere errori (Solo per DEMAT) e SOLO per versione 4  </summary>
        DEMAT_IUP_NOT_PRESENT,

        /// <summary> //7  Problema CodiciErrore Nel transform (Validazione) </summary>
        DEMAT_TRANSFORMATION_FAILED,

        /// <summary> //8 Errore Nel Tentativo di cancellzione ricetta Demat </summary>
        DEMAT_CANCELLATION_FAILED,

        /// <summary> //9 Errore nel tentativo di chiamataV4_doDematerializzaRicetta nel genesisPO (Solo per DEMAT) e SOLO per versione 4  </summary>
        EXCEPTION_ON_DO_DEMAT_PRESCRIPTION,

        /// <summary> //10 Sospensione asincrona per errore di connessione </summary>
        AsyncConnectionError,

        /// <summary> //11 Sospensione asincrona della prescrizione MW </summary>
        AsyncMwPrescription,

        /// <summary> //12 Sospensione asincrona per rifiuto, con rossa forzata </summary>
        AsyncPrescriptionRejectionForceToRed,

        /// <summary> //13 Sospensione asincrona per timeout </summary>
        AsyncTimeoutError,

        /// <summary> //14 Prescrizione da stampare rossa </summary>
        HandleToDoRedPrescription,

        /// <summary> //15 Rossa non ammessa </summary>
        RedNotAllowed,

        /// <summary> //16 Rossa per sospensione con IUP trovato </summary>
        RedSuspensionFoundIup,

        /// <summary> //17 Rossa sincrona dal dispositivo </summary>
        SyncRedDevice
    }
}
