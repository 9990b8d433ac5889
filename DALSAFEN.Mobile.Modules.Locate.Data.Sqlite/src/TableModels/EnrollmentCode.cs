/*
 * Row type pairing a short code with a device id, looked up by DeviceId.
 */
namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels
{
    class EnrollmentCode
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        public string ShortCode { get; set; }

        public string DeviceId { get; set; }
    }
}
