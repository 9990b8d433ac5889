/*
 * Routes messages to a set of handlers. The string-and-dictionary Dispatch overload wraps its
 * arguments in a BaseMessage and forwards it to the IMessage overload. That overload asks every
 * injected handler whether it accepts the message's action and calls each one that does, so
 * several handlers may act on one message.
 */
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Shared.Mobile.Framework.MessageHandler
{
    public class BaseMessageDispatcher : IMessageDispatcher
    {
        private IEnumerable<IMessageHandler> _messageHandlers;

        internal class BaseMessage : IMessage
        {
            public string Action { get; set; }
            public IDictionary<string, object> Data { get; set; }

            public BaseMessage(string action, IDictionary<string, object> data)
            {
                Action = action;
                Data = data;
            }
        }

        public BaseMessageDispatcher(IEnumerable<IMessageHandler> messageHandlers)
        {
            _messageHandlers = messageHandlers;
        }
    
        public void Dispatch(string action, IDictionary<string, object> data)
        {
            Dispatch(new BaseMessage(action, data));
        }

        public void Dispatch(IMessage message)
        {
            // A null handler collection is treated as empty, so dispatching with no handlers does
            // nothing instead of throwing.
            foreach (var handler in _messageHandlers ?? Enumerable.Empty<IMessageHandler>())
            {
                // Handlers run one after another in the injected sequence's order; an exception
                // from one stops the loop, so later handlers are not called.
                if (handler.CanHandleAction(message.Action))
                {
                    handler.HandleAction(message);
                }
            }
        }
    }
}
