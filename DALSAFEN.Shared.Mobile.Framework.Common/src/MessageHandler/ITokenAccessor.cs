/*
 * Supplies the push message token, signals token updates, and has an Init step.
 */
using System;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler
{
	public interface ITokenAccessor
	{
		event Action<string> TokenUpdated;
		Task<string> GetPushMessageToken();
		Task Init();
	}
}
