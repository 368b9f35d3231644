using System;


namespace Eu.Teltaza.MillePatients
{
    public static class PatientsFactory
    {
        /// <summary>
        /// Cerca la classe che implementa il PatientsHandler per l'ID progetto ricevuto
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public static PatientsHandler GetInstance(string projectId)
        {
            PatientsHandler hand = null;

            //type.GetTypes() mi ritorna tutte le type dell'assembly a cui appartiene PatientsHandler
            foreach(Type t in typeof(PatientsHandler).Assembly.GetTypes())
            {
                //se type è di tipo attribuito alla variabile dichiarata come typeof(PatientsHandler) e non
                //è un'interfaccia...
                if (typeof(PatientsHandler).IsAssignableFrom(t) && !t.IsInterface)
                { 
                    // ...posso confrontare il tipo della classe (type.Name) con l'id progetto...
                    if(t.Name.EndsWith(projectId))                    
                        // ...e se sono compatibili la creo come Activator e restituisco la corretta implementazione
                        hand = (PatientsHandler)Activator.CreateInstance(t);
                }
            };

            return hand;
        }
    }
}
