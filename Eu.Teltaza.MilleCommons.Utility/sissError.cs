/*
 * Holds the parts of a service exception and renders them as one line of text: a general code and
 * description, plus the name, value, code and description of one field. All seven fields start as
 * empty strings.
 */
namespace Eu.Teltaza.MilleCommons.Utility
{
    public class sissError
    {
        public string codiceEccezione = string.Empty;
        public string descEccezione = string.Empty;
        public string nomeCampo = string.Empty;
        public string valoreCampo = string.Empty;
        public string descEccezioneCampo = string.Empty;
        public string codiceEccezioneCampo = string.Empty;
        public string ROI = string.Empty;

        /// <summary>
        /// With no field description the result is "code description". With one, it is the field
        /// description and then the field name in brackets, as in "Invalid (cf)", or "Invalid "
        /// with a trailing space when nomeCampo is empty. valoreCampo, codiceEccezioneCampo and ROI
        /// are not used.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(descEccezioneCampo))
                return string.Format("{0} {1}", codiceEccezione, descEccezione);
            else
                return string.Format("{0} {1}{2}{3}",
                    descEccezioneCampo,
                    nomeCampo.Length > 0 ? "(" : "",
                    nomeCampo,
                    nomeCampo.Length > 0 ? ")" : ""
                );
        }

    }

}
