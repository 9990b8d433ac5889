/*
 * Extends IViewModel with a Dismissed event and settable counts of driver log edit requests and
 * drive time assignments.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.ViewModels
{
	public interface IDisplayPendingEditRequestsViewModel : IViewModel
	{
		event Action Dismissed;

        int DriverLogEditRequestCount { get; set; }

        int DriveTimeAssignmentCount { get; set; }
    }
}
