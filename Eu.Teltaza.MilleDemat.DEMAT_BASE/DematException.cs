using System;

namespace Eu.Teltaza.MilleDemat
{
    public class DematException : Exception
    {
        string notifyMessage = null;
        public DematException(string message, string notifymessage) : base(message)
        {
            notifyMessage = notifymessage;
        }

        public string NotifyMessage
        {
            get { return notifyMessage; }
        }


    }
}
