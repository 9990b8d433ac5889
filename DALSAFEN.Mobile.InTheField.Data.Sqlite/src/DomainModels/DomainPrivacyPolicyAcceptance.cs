/*
 * Table row marking an operator's privacy policy acceptance, one row per operator.
 */
using SQLite;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite.DomainModels
{
    internal class DomainPrivacyPolicyAcceptance
    {
        [PrimaryKey]
        public int OperatorId { get; set; }
    }
}
