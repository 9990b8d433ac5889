/*
 * Adapts the ILogger interface to the static Log class, forwarding each message or exception at
 * the matching level of debug, info, warning or fatal.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
	class Logger : ILogger
	{
		public LogEventLevel LogLevel { get; set; }

		public void Debug(string message, object source = null)
		{
			Log.Debug(message);
		}

		public void Info(string message, object source = null)
		{
			Log.Info(message);
		}

		/// <summary>
		/// Same as Info, with the arguments in the reverse order.
		/// </summary>
		public void Info(object imageStorageService, string message)
		{
			Log.Info(message);
		}

		public void Warning(string message, object source = null)
		{
			Log.Warning(message);
		}

		public void Warning(Exception err)
		{
			Log.Warning(err);
		}

		public void Fatal(Exception err, string message)
		{
			Log.Fatal(err, message);
		}

		public void Fatal(Exception err)
		{
			Log.Fatal(err);
		}
	}
}
