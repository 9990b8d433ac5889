/*
 * Maps a SQLite table of shipping documents keyed by a Guid set by the caller. All documents for a
 * row are held in the single text column Documents.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class ShippingDocumentsRecord : IShippingDocument
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public DateTime DriverLogDutyDate { get; set; }
        public DateTimeOffset CreationTimestamp { get; set; }
        public string Documents { get; set; }
        public int OperatorId { get; set; }
    }
}
