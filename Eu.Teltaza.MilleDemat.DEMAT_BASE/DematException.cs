/*
 * An exception that carries two texts: the base message, and a separate notify message readable
 * through a property.
 */
using System;

namespace Eu.Teltaza.MilleDemat
{
    public class DematException : Exception
    {
        string notifyMessage = null;
        public DematException(string message, string notifyMessage) : base(message)
        {
            this.notifyMessage = notifyMessage;
        }

        /// <summary>
        /// Returns the constructor's second argument as it was given, null included.
        /// </summary>
        public string NotifyMessage
        {
            get { return notifyMessage; }
        }


    }
}
