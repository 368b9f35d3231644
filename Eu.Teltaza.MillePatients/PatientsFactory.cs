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
            // The last type in GetTypes order whose name ends with projectId wins, and no match
            // gives null. "MEF" matches PATIENTS_MEF. An empty id also matches the abstract
            // PatientsHandler, which CreateInstance cannot build.
            PatientsHandler handler = null;

            //type.GetTypes() mi ritorna tutte le type dell'assembly a cui appartiene PatientsHandler
            foreach(Type type in typeof(PatientsHandler).Assembly.GetTypes())
            {
                //se type è di tipo attribuito alla variabile dichiarata come typeof(PatientsHandler) e non
                //è un'interfaccia...
                if (typeof(PatientsHandler).IsAssignableFrom(type) && !type.IsInterface)
                { 
                    // ...posso confrontare il tipo della classe (type.Name) con l'id progetto...
                    if(type.Name.EndsWith(projectId))                    
                        // ...e se sono compatibili la creo come Activator e restituisco la corretta implementazione
                        handler = (PatientsHandler)Activator.CreateInstance(type);
                }
            };

            return handler;
        }
    }
}
