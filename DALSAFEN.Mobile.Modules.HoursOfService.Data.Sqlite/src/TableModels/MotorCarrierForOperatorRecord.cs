/*
 * Maps a SQLite table of motor carriers under an auto-incremented LocalId. Id and UserId are plain
 * columns, so the same carrier Id may appear for several users.
 */
using SQLite;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class MotorCarrierForOperatorRecord : IMotorCarrier
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string USDOTNo { get; set; }
    }
}
