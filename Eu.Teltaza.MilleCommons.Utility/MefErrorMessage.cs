/*
 * Turns exceptions raised while talking to the MEF sending services into a MefException that
 * carries an error category and a user-facing Italian message. ManageExceptionMessage lowercases
 * the incoming exception's Message and tests it against fixed text fragments in a set order, then
 * throws a MefException built from the matching MefErrorType and one of the MSG_SERV_ texts.
 * MefException keeps that category in a private field and carries it through binary serialization
 * as an integer.
 */
using System;
using System.Linq;

namespace Eu.Teltaza.MilleCommons.Utility
{
    /// <summary>
    /// Stringhe standard da utilizzare per il trattamento delle eccezioni collegate agli invii MEF
    /// </summary>
    public static class MefErrorMessage
    {
        #region Static message fields
        /// <summary>
        /// These MSG_SERV_ texts are the messages shown to the user. They are mutable public static
        /// fields, not constants, so any caller can replace one for the whole process.
        /// </summary>
        public static string MSG_SERV_NON_RAGG = "Servizio Invio Dematerializzata MEF non raggiungibile." + Environment.NewLine
                + "Se la Connessione ad Internet è attiva contattare Help Desk Progetto Tessera Sanitaria (800.030.070) per segnalare il problema.";

        public static string MSG_SERV_NON_RAGG_TIMEOUT = "Servizio MEF non raggiungibile per Timeout." + Environment.NewLine
            + "Se la Connessione ad Internet è attiva contattare Help Desk Progetto Tessera Sanitaria (800.030.070) per segnalare il problema.";

        public static string MSG_SERV_CRED_NOT_VALID = "Problemi con il certificato SOGEI o con le credenziali (utente errato, password errata, utente inesistente)" + Environment.NewLine
                + "Controllare o rinnovare le credenziali collegandosi al portale www.sistemats.it";

        public static string MSG_SERV_CRED_BLOCKED = "Servizi di invio bloccati perchè le credenziali dell'utente non sono valide." + Environment.NewLine
                    + "Controllare o rinnovare le credenziali collegandosi al portale www.sistemats.it";

        public static string MSG_SERV_CRED_EMPTY = "Servizi di invio bloccati perchè le credenziali dell'utente non sono state impostate.";

        public static string MSG_SERV_AUTHENTICATION_ERROR = "Errore nella modalità di autenticazione: verificare che le credenziali siano correttamente valorizzate";

        public static string MSG_SERV_PASSW_EXPIRED = "Password scaduta" + Environment.NewLine + "Controllare e rinnovare la password collegandosi al portale www.sistemats.it";

        public static string MSG_SERV_USER_DISABLED = "Utente disabilitato" + Environment.NewLine
                    + "Contattare Help Desk Progetto Tessera Sanitaria (800.030.070) per segnalare il problema";
        #endregion

        #region Frammenti (minuscoli) dei testi di errore dei servizi MEF
        /// <summary>
        /// These fragments are lowercase because they are meant to be compared against lowered
        /// exception text. ManageExceptionMessage reads only MSG_COMM_NON_RAGG from this group. Its
        /// other tests use their own string literals, so editing a fragment here does not change
        /// how messages are classified.
        /// </summary>
        public static string MSG_COMM_AUTHENTICATION_ERROR = "unauthorized";
        public static string MSG_COMM_PASSW_EXPIRED = "password scaduta";
        public static string MSG_COMM_CRED_NOT_VALID = "credenziali invalide";
        public static string MSG_COMM_CRED_NOT_VALID_1 = "utente non valido";
        public static string MSG_COMM_USER_DISABLED = "utente disabilitato";
        public static string MSG_COMM_CF_CRED_NOT_VALID = "codice fiscale non corrispondente";
        public static string MSG_COMM_TWO_WAY_ERROR = "secure channel";
        public static string MSG_COMM_NON_RAGG = "timed out";
        #endregion

        /// <summary>
        /// Every path ends in a throw, so this never returns normally. Callers use it inside a
        /// catch block to replace the original exception, whose stack and inner exception are not
        /// attached to the new one.
        /// </summary>
        public static void ManageExceptionMessage(Exception ex)
        {
            if (ex.Message != null)
            {
                // The first matching test wins, so the order of these branches decides the
                // category. For example, "Message rejected by policy: unauthorized" matches here
                // and becomes RejectedByPolicy with the authentication message, not Unauthorized.
                if (ex.Message.ToLower().Contains("rejected by policy"))
                {
                    throw new MefException(MefErrorType.RejectedByPolicy, MefErrorMessage.MSG_SERV_AUTHENTICATION_ERROR);
                }
                else if (ex.Message.ToLower().Contains("password scaduta"))
                {
                    throw new MefException(MefErrorType.PasswordExpired, MefErrorMessage.MSG_SERV_PASSW_EXPIRED);
                }
                else if (ex.Message.ToLower().Contains("utente scaduto"))
                {
                    throw new MefException(MefErrorType.Unauthorized, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                }
                else if (ex.Message.ToLower().Contains("credenziali invalide"))
                {
                    throw new MefException(MefErrorType.Unauthorized, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                }
                else if (ex.Message.ToLower().Contains("utente disabilitato"))
                {
                    throw new MefException(MefErrorType.UserDisabled, MefErrorMessage.MSG_SERV_USER_DISABLED);
                }
                else if (ex.Message.ToLower().Contains("utente non valido"))
                {
                    throw new MefException(MefErrorType.Unauthorized, MefErrorMessage.MSG_SERV_CRED_NOT_VALID);
                }
                else if (ex.Message.ToLower().Contains("unauthorized"))
                {
                    throw new MefException(MefErrorType.Unauthorized, MefErrorMessage.MSG_SERV_AUTHENTICATION_ERROR);
                }
                else if (ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains(MSG_COMM_NON_RAGG))
                {
                    throw new MefException(MefErrorType.ServerUnreachable, MefErrorMessage.MSG_SERV_NON_RAGG_TIMEOUT);
                }
                else
                {
                    // An unrecognised text keeps the original message unchanged and is still
                    // labelled RejectedByPolicy.
                    throw new MefException(MefErrorType.RejectedByPolicy, ex.Message);
                }
            }

            else
            {
                // If Message is null, the full ToString output, including type and stack trace,
                // becomes the message.
                throw new MefException(MefErrorType.RejectedByPolicy, ex.ToString());
            }
        }
    }


    /// <summary>
    /// Tipologie di errore
    /// </summary>
    public enum MefErrorType
    {
        /// <summary>
        /// Errore inaspettato
        /// </summary>
        UnexpectedError,
        /// <summary>
        /// Errore di valorizzazione errata dei campi
        /// </summary>
        ValidationError,
        /// <summary>
        /// Errore di richiesta non autorizzata
        /// </summary>
        Unauthorized,
        /// <summary>
        /// Errore di raggiungimento del servizio
        /// </summary>
        ServerUnreachable,
        /// <summary>
        /// Errore di password scaduta
        /// </summary>
        PasswordExpired,
        /// <summary>
        /// Errore di rigetto per policies intercorse
        /// </summary>
        RejectedByPolicy,
        /// <summary>
        /// Errore di utente disabilitato
        /// </summary>
        UserDisabled,
        /// <summary>
        /// Errore non classificato
        /// </summary>
        Unknown,
        /// <summary>
        /// Errore di autenticazione (credenziali o certificato)
        /// </summary>
        AuthenticationError,
        /// <summary>
        /// Servizio non raggiunto entro il timeout
        /// </summary>
        Timeout
    }

    /// <summary>
    /// Eccezione relativa all'invio del MEF
    /// </summary>
    [Serializable]
    public class MefException : Exception
    {
        /// <summary>
        /// Only the two-argument constructor and deserialization set this field. Every other
        /// constructor leaves it at the enum's zero value, UnexpectedError.
        /// </summary>
        private MefErrorType errortype;

        public MefException() { }
        public MefException(string message) : base(message) { }
        public MefException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// This is the deserialization constructor. It must read the same key that GetObjectData
        /// writes, or restoring the exception fails.
        /// </summary>
        protected MefException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // The category is stored as its integer value. Reordering or inserting MefErrorType
            // members would therefore change the meaning of previously serialized exceptions.
            errortype = (MefErrorType)info.GetInt32(nameof(ErrorType));
        }

        /// <summary>
        /// Calling base first preserves the standard Exception data. The category is then added
        /// under the ErrorType property name.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorType), (int)errortype);
        }

        /// <summary>
        /// Crea una nuova eccezione
        /// </summary>
        /// <param name="errortype">Tipo di errore</param>
        /// <param name="message">Messaggio di errore</param>
        public MefException(MefErrorType errortype, string message) : base(message)
        {
            // This is the constructor ManageExceptionMessage uses, so exceptions from that path
            // always carry an explicit category.
            this.errortype = errortype;
        }

        /// <summary>
        /// Ottiene il tipo di errore specifico
        /// </summary>
        public MefErrorType ErrorType
        {
            // The property is read-only; the category is fixed when the exception is constructed
            // or deserialized.
            get
            {
                return errortype;
            }
        }
    }
}
