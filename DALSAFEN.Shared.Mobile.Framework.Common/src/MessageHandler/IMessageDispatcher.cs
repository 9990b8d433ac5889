/*
 * Sends a message, given either as an action and data or as an IMessage.
 */
using System.Collections.Generic;

namespace DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler
{
	public interface IMessageDispatcher
	{
		void Dispatch(string action, IDictionary<string, object> data);

		void Dispatch(IMessage message);
	}
}
