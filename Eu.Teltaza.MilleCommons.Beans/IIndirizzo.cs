/*
 * Contract exposing settable street fields, an IComune reference and an implementer-defined
 * IsValid check.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    public interface IIndirizzo
    {
        string Via { get; set; }
        string Numero { get; set; }
        IComune Comune { get; set; }
        string Cap { get; set; }
        string Provincia { get; set; }
        bool IsValid();
    }
}
