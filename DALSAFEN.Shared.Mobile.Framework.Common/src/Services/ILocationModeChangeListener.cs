/*
 * Watches the location mode. It says whether location services are available and whether they can
 * be detected without permission.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Services
{
	public interface ILocationModeChangeListener
	{
		event EventHandler LocationModeChanged;

		bool LocationServiceIsAvailable { get; }
        bool CanDetectLocationServiceWithoutPermission { get; }

		void StartListening();
		void StopListening();
	}
}
