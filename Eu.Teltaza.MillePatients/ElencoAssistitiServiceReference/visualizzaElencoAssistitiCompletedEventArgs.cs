using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace Eu.Teltaza.MillePatients.ElencoAssistitiServiceReference
{
    [GeneratedCode("System.Web.Services", "4.8.4084.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class visualizzaElencoAssistitiCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal visualizzaElencoAssistitiCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ElencoAssistitiDTO Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (ElencoAssistitiDTO)results[0];
            }
        }
    }
}
