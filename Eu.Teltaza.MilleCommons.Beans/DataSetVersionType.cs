namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Versioni del dataset dei messaggi
    /// </summary>
    public static class DataSetVersionType
    {
        /// <summary> Prefisso versioni 0 </summary>
        public const string DS0_ = "0.";
        /// <summary> 0.0 </summary>
        public const string DS00 = "0.0";
        /// <summary> 0.1 </summary>
        public const string DS01 = "0.1";
        /// <summary> 0.2 </summary>
        public const string DS02 = "0.2";
        /// <summary> 0.3 </summary>
        public const string DS03 = "0.3";
        /// <summary> Prefisso versioni 1 </summary>
        public const string DS1_ = "1.";
        /// <summary> 1.0 </summary>
        public const string DS10 = "1.0";
        /// <summary> 1.1 </summary>
        public const string DS11 = "1.1";
        /// <summary> 1.2 </summary>
        public const string DS12 = "1.2";
        /// <summary> Prefisso versioni 2 </summary>
        public const string DS2_ = "2.";
        /// <summary> 2.0 </summary>
        public const string DS20 = "2.0";
        /// <summary> 2.1 </summary>
        public const string DS21 = "2.1";
        /// <summary> 2.2 </summary>
        public const string DS22 = "2.2";
        /// <summary> 2.3 </summary>
        public const string DS23 = "2.3";
        /// <summary> 2.4 </summary>
        public const string DS24 = "2.4";
        /// <summary> 2.5 </summary>
        public const string DS25 = "2.5";
        /// <summary> 2.6 </summary>
        public const string DS26 = "2.6";
        /// <summary> 2.7 </summary>
        public const string DS27 = "2.7";
        /// <summary> Prefisso versioni 3 </summary>
        public const string DS3_ = "3.";
        /// <summary> 3.3 </summary>
        public const string DS33 = "3.3";
        /// <summary> 3.4 </summary>
        public const string DS34 = "3.4";
    }

    /// <summary>
    /// Elenco delle azioni che si possono innescare nel DialogManager, ovvero nella gestione delle azioni della finestra di chiusura del MW o di un GenesisPopupForm
    /// </summary>
    public enum DialogManagerActionType
    {
        /// <summary> Undefined </summary>
        UNDEFINED, //0
        /// <summary> Choice to dematerializa the prescription, and in case of positive response, printed it </summary>
        DO_DEMAT, //1
        /// <summary> Choice to do redemption of the prescription, and obtain a number </summary>
        DO_RED, //2
        /// <summary> Choice to do abort of the prescription, after the redemption, with abort request on Network </summary>
        DO_ABORT, //3
        /// <summary> Choice to do delay, after the redemption, with no print and delay request on Network </summary>
        DO_DELAY, //4
        /// <summary> Choice to do print manually the prescription (ex. rejected requests) </summary>
        DO_PRINT, //5
        /// <summary> Choice to do not print and to show the prescription code </summary>
        DO_NOT_PRINT_AND_SHOW_CODE, //6
        /// <summary> Choice to do not print, no special behavior </summary>
        DO_NOT_PRINT, //7
        /// <summary> Choice to do redemption of the prescription in offline mode, and you don't wait for a reply and no number is assigned, you will need to synchronize it later </summary>
        DO_RED_WITHOUT_SEND, //8
        /// <summary> Nessuna scelta dell'utente </summary>
        None, //9
        /// <summary> Scelta di inviare la prescrizione </summary>
        Send_Prescription, //10
        /// <summary> Scelta di stampare la rossa </summary>
        Print_Red, //11
        /// <summary> Scelta di non inviare la prescrizione </summary>
        Don_t_Send_Prescription, //12
        /// <summary> Scelta di non inviare la prescrizione e solo stamparla </summary>
        Don_t_Send_Prescription_AND_Just_Print_It, //13
        /// <summary> Scelta di non inviare la prescrizione ma sospenderla </summary>
        Don_t_Send_Prescription_BUT_Suspend_It //14
    }
}
