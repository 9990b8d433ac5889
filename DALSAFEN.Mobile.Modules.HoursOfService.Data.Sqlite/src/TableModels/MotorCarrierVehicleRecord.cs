/*
 * Maps a SQLite table of vehicles and trailers keyed by an Id the caller supplies. IsTrailer tells
 * the two apart, and the class serves as both IMotorCarrierVehicle and IMotorCarrierAsset.
 */
using SQLite;
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.TableModels
{
    class MotorCarrierVehicleRecord : IMotorCarrierVehicle, IMotorCarrierAsset
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int MotorCarrierId { get; set; }
        public string Name { get; set; }
        public string VIN { get; set; }
        public string SerialNumber { get; set; }
        public bool IsTrailer { get; set; }
        public Guid CoreAssetId { get; set; }
        public string BranchName { get; set; }
    }
}
