/*
 * Extends the shared framework asset with the inspect module's display fields, identifiers and
 * meter readings.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets
{
	public interface IAsset: DALSAFEN.Shared.Mobile.Framework.Common.Models.IAsset
	{
		string Description { get; }
        string ImageUrl { get; }
        string BranchText { get; }
        string VIN { get; }
        string Plate { get; }
        /// <summary>
        /// Retrieved is when the asset data were fetched.
        /// </summary>
        DateTimeOffset Retrieved { get; }
        /// <summary>
        /// Odometer and EngineHours are null when no reading exists.
        /// </summary>
        double? Odometer { get; }
        double? EngineHours { get; }
    }
}
