using System;
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
	/// <summary>
	/// Represents a piece of equipment present in the environment.
	/// </summary>
	public interface IAsset
	{
		/// <summary>
		/// Id and CoreAssetId are both identifiers of the same asset.
		/// </summary>
		int Id { get; }
		string Name { get; }

		Guid CoreAssetId { get; }
		string SerialNumber { get; }
	}
}
