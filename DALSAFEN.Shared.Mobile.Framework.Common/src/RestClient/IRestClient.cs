/*
 * REST client contract. Two methods post a byte array to a URI, one returning an integer and the
 * other wrapping it in a result. Two methods send an IRestRequest, one returning an untyped result
 * and the other a typed one.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.RestClient
{
	public interface IRestClient
	{
		Task<int> PostNewItemAsBytesAsync(Uri uri, byte[] request);
		Task<IRestResult<int>> PostNewItemAsBytesWithResultAsync(Uri uri, byte[] request);
		Task<IRestResult> SendRequestAsync(IRestRequest request);
		Task<IRestResult<T>> SendRequestAsync<T>(IRestRequest request);
	}
}
