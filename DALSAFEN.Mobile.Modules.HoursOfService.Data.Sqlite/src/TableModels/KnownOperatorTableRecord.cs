/*
 * Maps operator names keyed by OperatorId, so each operator has at most one row.
 */
using SQLite;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class KnownOperatorTableRecord
    {
        [PrimaryKey]
        public int OperatorId { get; set; }
        public string OperatorName { get; set; }
    }
}
