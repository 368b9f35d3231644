/*
 * Holds fixed Italian user-facing messages for failures when sending to the MEF dematerialized
 * service: an unreachable service, a timeout, and credential or account problems. Each is a public
 * static string built once when the type initializes, joining a problem line and an advice line
 * with Environment.NewLine.
 */
using System;

namespace Eu.Teltaza.MilleDemat
{
    public static class DematMefMessage
    {

        /// <summary>
        /// The unreachable and timeout variants differ only in their first line and share the same
        /// help-desk advice line.
        /// </summary>
        public static string MSG_SERV_NON_RAGG = "Servizio Invio Dematerializzata MEF non raggiungibile." + Environment.NewLine + "Se la Connessione ad Internet è attiva contattare Help Desk Progetto Tessera Sanitaria (800.030.070) per segnalare il problema.";
        public static string MSG_SERV_NON_RAGG_TIMEOUT = "Servizio Invio Dematerializzata MEF non raggiungibile per Timeout." + Environment.NewLine + "Se la Connessione ad Internet è attiva contattare Help Desk Progetto Tessera Sanitaria (800.030.070) per segnalare il problema.";


        /// <summary>
        /// Three of these add a second line telling the user to renew credentials, renew the
        /// password or call the help desk. The authentication-mode message is a single line.
        /// </summary>
        public static string MSG_SERV_CRED_NOT_VALID = "Problemi con il certificato SOGEI o con le credenziali (utente errato, password errata, utente inesistente)" + Environment.NewLine + "Controllare o rinnovare le credenziali collegandosi al portale www.sistemats.it";
        public static string MSG_SERV_AUTHENTICATION_ERROR = "Errore nella modalità di autenticazione: verificare che le credenziali siano correttamente valorizzate";
        public static string MSG_SERV_PASSW_EXPIRED = "Password scaduta" + Environment.NewLine + "Controllare e rinnovare la password collegandosi al portale www.sistemats.it";
        public static string MSG_SERV_USER_DISABLED = "Utente disabilitato" + Environment.NewLine + "Contattare Help Desk Progetto Tessera Sanitaria (800.030.070) per segnalare il problema";
    }

}
