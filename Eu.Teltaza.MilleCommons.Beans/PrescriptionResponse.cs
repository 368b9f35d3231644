/*
 * Bundles response metadata with a dictionary of session parameters and turns an empty regional
 * parameter collection into null when built.
 */
using System.Collections.Generic;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public class PrescriptionResponse : IPrescriptionResponse
    {

        public ResponseMetadata ResponseMetadata { get; set; }

        public Dictionary<string, object> SessionParameters { get; set; }

        public PrescriptionResponse(ResponseMetadata responseMetadata, Dictionary<string, object> sessionParameters)
        {

            // RegionalParameters must be non-null here. A count of zero is replaced by null, so
            // after construction it is never empty.
            if (responseMetadata.RegionalParameters.Count == 0)
                responseMetadata.RegionalParameters = null;

            this.ResponseMetadata = responseMetadata;
            this.SessionParameters = sessionParameters;
        }
    }
}
