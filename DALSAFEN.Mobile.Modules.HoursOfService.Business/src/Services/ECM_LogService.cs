/*
 * Appends engine readings and ignition events as timestamped lines to one text file per local day
 * in the inherited LogFolder, and deletes files older than 31 days when constructed. Both
 * RecordData overloads format a message and pass it to WriteMessage, which opens, appends to and
 * closes the day's file under a lock on the instance.
 */
using System;
using System.IO;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
	/// <summary>
	/// Logs engine control module readings and ignition state changes.
	/// </summary>
	class ECM_LogService :FileSink, IECM_LogService
	{
		const string _logFilePrefix = "ECMData_";
		const string _logFileDateFormat = "yyyy-MM-dd";
		const string _logFileSuffix = "_log.txt";

		private readonly TimeSpan MaxLogAge = TimeSpan.FromDays(31);

		public ECM_LogService()
		{
			DeleteOldLogs();
		}

		public void RecordData(IMotorCarrierVehicle vehicle, IEngineControlModuleReading data)
		{
			WriteMessage(vehicle, $"Odometer: {data.EngineOdometer} | {data.DerivedOdometer}; Speed: {data.Speed} MPH; RPM: {data.RPM}; Engine Hours: {data.TotalEngineHours}");
		}

		public void RecordData(IMotorCarrierVehicle vehicle, IIgnitionStateChangeMessage data)
		{
			// Only ignition events that happened less than a minute before the message timestamp
			// are logged; an event 30 seconds before the timestamp is written, while one 90
			// seconds before is skipped.
			if (data.Timestamp - data.LastIgnitionEventTime < TimeSpan.FromMinutes(1))
			{
				WriteMessage(vehicle, $"Ignition {(data.IgnitionOn ? "ON" : "OFF")} at {data.LastIgnitionEventTime.ToLocalTime():MM-dd HH:mm:ss}");
			}
		}

		private void WriteMessage(IMotorCarrierVehicle vehicle, string message)
		{
			try
			{
				// The name uses the current local date, so writes after midnight go to a new file.
				var logName = _logFilePrefix + DateTime.Now.ToString(_logFileDateFormat) + _logFileSuffix;
				logName = Path.Combine(LogFolder, logName);
				// A null vehicle is written as N/A with an empty id.
				var logMessage = string.Format("[{0:HH:mm:ss.fff}][{1} ({2})] {3}", DateTime.Now, vehicle?.Name ?? "N/A", vehicle?.Id, message);
				lock (this)
				{
					using (var sw = new StreamWriter(logName, true))
					{
						sw.WriteLine(logMessage);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are printed to the console and swallowed, so a failed write is not
				// reported to the caller.
				Console.WriteLine(ex.ToString());
			}
		}

		private void DeleteOldLogs()
		{
			var cutoff = DateTime.Now.Date.Subtract(MaxLogAge);
			var firstGoodLog = _logFilePrefix + cutoff.ToString(_logFileDateFormat);

			var logs = Directory.GetFiles(LogFolder, $"{_logFilePrefix}*{_logFileSuffix}");
			foreach (var log in logs)
			{
				try
				{
					// The yyyy-MM-dd part makes names sort in date order, so files dated before
					// the cutoff compare lower and are deleted. The cutoff day's own file shares
					// the compared text and then continues with its suffix, so it sorts after it
					// and is kept.
					if (string.Compare(Path.GetFileName(log), firstGoodLog) < 0)
						File.Delete(log);
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}
		}
	}
}
