/*
 * A Xamarin.Forms Command that writes a Verbose entry "[SenderTypeName] message" before running
 * the wrapped action on each execution. The canExecute delegate is passed through unchanged and is
 * not logged. LoggingCommand<T> adds a type check on the parameter, skipping execution when it is
 * not a T instead of letting the cast throw.
 */
using System;
using System.Reflection;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.Logging
{
    public class LoggingCommand : Command
    {
        public LoggingCommand(Action<object> execute, string message, object sender)
        : base((x) =>
        {
            Log(message, sender);
            execute(x);
        })
        {
        }

        public LoggingCommand(Action execute, string message, object sender)
        : base(() =>
        {
            Log(message, sender);
            execute();
        })
        {
        }

        public LoggingCommand(Action<object> execute, Func<object, bool> canExecute, string message, object sender)
        : base((x) =>
        {
            Log(message, sender);
            execute(x);
        }, canExecute)
        {
        }

        public LoggingCommand(Action execute, Func<bool> canExecute, string message, object sender)
        : base(() =>
        {
            Log(message, sender);
            execute();
        }, canExecute)
        {
        }

        /// <summary>
        /// A null sender produces "[] message"; only the short type name is used, without its
        /// namespace.
        /// </summary>
        static void Log(string message, object sender)
        {
            // The fully qualified name is needed because this static method is itself called Log.
            DALSAFEN.Shared.Mobile.Framework.Services.Log.Verbose(
                "[" + sender?.GetType()?.Name + "] " + message);
        }
    }

    public class LoggingCommand<T> : LoggingCommand
    {
        public LoggingCommand(Action<T> execute, string message, object sender)
        : base((o) =>
        {
            if (IsValidParameter(o))
            {
                execute((T)o);
            }
        }, message, sender)
        {
            // The argument check runs after the base constructor, but the wrapping lambda only
            // captures execute, so a null is still rejected before the command can run.
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public LoggingCommand(Action<T> execute, Func<T, bool> canExecute, string message, object sender)
        : base((o) =>
        {
            if (IsValidParameter(o))
            {
                execute((T)o);
            }
        }, (o) => IsValidParameter(o) && canExecute((T)o), message, sender)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }

        /// <summary>
        /// For T = int, null gives false and the string "5" gives false, since there is no
        /// conversion. For int? or string, null gives true.
        /// </summary>
        static bool IsValidParameter(object o)
        {
            if (o != null)
                return o is T;

            // allow nulls if T is nullable or a reference type
            var t = typeof(T);
            if (Nullable.GetUnderlyingType(t) != null)
                return true;
            return !t.GetTypeInfo().IsValueType;
        }
    }
}
