/*
 * Settable implementation of IAsset that carries an asset's int id and Guid, descriptive text,
 * image URL, VIN, plate and serial number, retrieval time, and optional odometer and engine-hour
 * readings, which stay null when no value is set.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api.DomainModels
{
    internal class DomainAsset : IAsset
    {
        public int Id { get; set; }
        public Guid CoreAssetId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string BranchText { get; set; }
        public string VIN { get; set; }
        public string Plate { get; set; }
        public DateTimeOffset Retrieved { get; set; }
        public double? Odometer { get; set; }
        public double? EngineHours { get; set; }
        public string SerialNumber { get; set; }
    }
}
