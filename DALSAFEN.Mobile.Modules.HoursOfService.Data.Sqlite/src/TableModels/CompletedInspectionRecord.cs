/*
 * Maps a SQLite table of completed inspections keyed by InspectionId. The key is not
 * auto-incremented, so callers supply it, and two rows cannot share one.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class CompletedInspectionRecord : ICompletedInspection
    {
        [PrimaryKey]
        public int InspectionId { get; set; }
        public DateTimeOffset InspectionCompletedTimestamp { get; set; }
        public int OperatorId { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no trip id at all.
        /// </summary>
        public Guid? HoursOfServiceAssetTripId { get; set; }
        public Guid? CoreAsssetId { get; set; }
        public string AssetName { get; set; }
        public int InspectionTemplateId { get; set; }
        public string TrailerNumber { get; set; }
        public bool IsTrailer { get; set; }
        public bool IsPostTrip { get; set; }
        public string BranchName { get; set; }
    }
}
