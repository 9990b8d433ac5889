/*
 * Holds the HOS day being viewed as a date with no time part, and raises DateChanged only when
 * that day changes. Refresh moves it to today only after the system date has rolled over since the
 * last check, so a day the user picked is otherwise kept.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
	class HosDateContext : IHosDateContext
	{
		private readonly WeakEventManager _dateChangedEventManager = new WeakEventManager();
		public event EventHandler DateChanged
		{
			add => _dateChangedEventManager?.AddEventHandler(value); 
			remove => _dateChangedEventManager?.RemoveEventHandler(value);
		}

		private bool _dateIsUpdating = false;
		private DateTime _currentDate;
		public DateTime CurrentDate
		{
			get => _currentDate;
			set
			{
				// The flag ignores sets made by DateChanged handlers while the event is being
				// raised.
				if (_currentDate.Date != value.Date && !_dateIsUpdating)
				{
					_dateIsUpdating = true;
					_currentDate = value.Date;
					_dateChangedEventManager?.HandleEvent(this, EventArgs.Empty, nameof(DateChanged));
					_dateIsUpdating = false;
				}
			}
		}

		private DateTime _lastMaxDate = DateTime.Now.Date;

		public HosDateContext()
		{
			CurrentDate = DateTime.Today;
		}
		
		public Task Refresh()
		{
			if (_lastMaxDate != DateTime.Now.Date)
			{
				_lastMaxDate = DateTime.Now.Date;
				CurrentDate = DateTime.Today;
			}
			return Task.CompletedTask;
		}
	}
}
