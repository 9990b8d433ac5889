/*
 * Handler that says whether it accepts an action and then processes the message.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler
{
	public interface IMessageHandler
	{
		bool CanHandleAction(string action);

		void HandleAction(IMessage message);
	}
}
