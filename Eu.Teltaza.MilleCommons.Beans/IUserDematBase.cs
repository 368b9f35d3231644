/*
 * Defines a settable user record of names, several code strings, a boolean flag and two classifier
 * values typed TipoUtente and TipoContratto, plus UserDematBase, which implements it with
 * auto-properties only.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Members added here must be implemented in both UserDematBase and UserDemat, because
    /// UserDemat implements this interface directly rather than inheriting UserDematBase.
    /// </summary>
    public interface IUserDematBase
    {
        string Cognome { get; set; }
        string Nome { get; set; }
        string CodiceFiscale { get; set; }
        string CodiceRegionale { get; set; }
        string CodiceRegione { get; set; }
        string CodiceAsl { get; set; }
        string CodiceStrutturaSanitaria { get; set; }
        bool IsSostitutoCensitoAsl { get; set; }
        TipoUtente Tipo { get; set; }
        TipoContratto Contratto { get; set; }
    }
    public class UserDematBase : IUserDematBase
    {
        public string Cognome
        { get; set; }
        public string Nome
        { get; set; }
        public string CodiceFiscale
        { get; set; }
        public string CodiceRegionale
        { get; set; }
        public string CodiceRegione
        { get; set; }
        public string CodiceAsl
        { get; set; }
        public string CodiceStrutturaSanitaria
        { get; set; }
        public bool IsSostitutoCensitoAsl
        { get; set; }
        public TipoUtente Tipo
        { get; set; }
        public TipoContratto Contratto
        { get; set; }
    }
}
