/*
 * Records instance IDs in a per-object list, in the order they arrive.
 */
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Utility {
    partial class DLL {
        private List<int> shutDownList = new List<int>();

        public void RegisterForShutdown(int instanceID) {
            // There is no duplicate check, so a repeated ID is appended again.
            shutDownList.Add( instanceID);
        }
    }
}
