using System;
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;

namespace DALSAFEN.Mobile.Modules.Common.Messages
{
    /// <summary>
    /// Base for messages that keep all state in a key/value bag so they can travel as a plain
    /// IMessage.
    /// </summary>
    public abstract class BaseMessage : IMessage
    {
        protected IDictionary<string, object> _data = new Dictionary<string, object>();
        /// <summary>
        /// Adopts the incoming data only when its Action matches this type; a null or mismatched
        /// message leaves an empty bag. A virtual Action is read here, so overrides must not depend
        /// on constructor state.
        /// </summary>
        public BaseMessage(IMessage message)
        {
            if (message?.Action == Action)
                _data = message.Data;
        }

        #region IMessage

        public IDictionary<string, object> Data => _data;

        public abstract string Action { get; }

        #endregion

        #region Helper Methods
        /// <summary>
        /// A missing key yields default(T); a stored value of another type (push data arrive as
        /// strings) is converted through the type's converter (to a nullable's underlying type),
        /// invariant culture; a stored null is returned as is.
        /// </summary>
        public T GetValue<T>(string key)
        {
            if (Data.ContainsKey(key))
            {
                var value = Data[key];
                if (value is T || value == null)
                    return (T)value;
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                return (T)(converter.CanConvertFrom(value.GetType())
                    ? converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value)
                    : Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture));
            }
            else
                return default(T);
        }

        public void SetValue(string key, object value)
        {
            Data[key] = value;
        }

        #endregion
    }
}
