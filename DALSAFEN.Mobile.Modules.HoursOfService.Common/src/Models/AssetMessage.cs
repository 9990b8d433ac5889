using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// A message about an asset (vehicle gateway data), dispatched in the app. The action names
    /// the message type, e.g. "AssetMessage&lt;...IEngineControlModuleReading&gt;".
    /// </summary>
    public class AssetMessage<T> : IMessage
    {
        public IAsset Source { get; }
        public T Message { get; }
        public string Action => "AssetMessage<" + typeof(T).FullName + ">";
        public IDictionary<string, object> Data { get; } = new Dictionary<string, object>();

        public AssetMessage(IAsset source, T message)
        {
            Source = source;
            Message = message;
        }
    }
}
