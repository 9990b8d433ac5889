/*
 * A message made of an action name and a keyed data dictionary.
 */
using System.Collections.Generic;

namespace DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler
{
	public interface IMessage
	{
		string Action { get; }
		IDictionary<string, object> Data { get; }
	}
}
