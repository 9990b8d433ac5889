/*
 * Legacy logger interface with a settable level and calls for debug, info, warning and fatal
 * messages. The Obsolete attribute makes the compiler warn at every use and points to the static
 * Log instead. Some overloads take an exception, and one Info overload takes the source object
 * first.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
	[Obsolete("Use static Log instead")]
	public interface ILogger
	{
		LogEventLevel LogLevel { get; set; }

		void Debug(string message, object source = null);
		void Info(string message, object source = null);
		void Info(object imageStorageService, string message);
		void Warning(string message, object source = null);
		void Warning(Exception err);
		void Fatal(Exception err, string message);
		void Fatal(Exception err);
	}
}
