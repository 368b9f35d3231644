/*
 * Extends the base user contract with four string option settings and provides UserDemat, an
 * auto-property class that implements both the base members and the options. All strings start
 * null and IsSostitutoCensitoAsl starts false.
 */
namespace Eu.Teltaza.MilleCommons.Beans
{
    public interface IUserDemat : IUserDematBase
    {
        string OpzioneCodiceAslPreAccorpamento { get; set; }
        string OpzioneHoMieiNre { get; set; }
        string OpzioneHoMieCredenzialiDemat { get; set; }
        string OpzioneSardegnaCur { get; set; }
    }
    public class UserDemat : IUserDemat
    {

        /// <summary>
        /// These members repeat UserDematBase instead of inheriting it, so a UserDemat cannot be
        /// used where a UserDematBase is expected.
        /// </summary>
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
        /// <summary>
        /// Option values are free-form strings, and nothing here restricts them to a set of allowed
        /// values.
        /// </summary>
        public string OpzioneCodiceAslPreAccorpamento
        { get; set; }
        public string OpzioneHoMieiNre
        { get; set; }
        public string OpzioneHoMieCredenzialiDemat
        { get; set; }
        public string OpzioneSardegnaCur
        { get; set; }
    }
}
