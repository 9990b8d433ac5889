namespace DALSAFEN.Shared.Mobile.Framework.Common.RestClient
{
	/// <summary>
	/// Result holds the parsed body.
	/// </summary>
	public interface IRestResult<T> : IRestResult
	{
		T Result { get; }
	}
}
