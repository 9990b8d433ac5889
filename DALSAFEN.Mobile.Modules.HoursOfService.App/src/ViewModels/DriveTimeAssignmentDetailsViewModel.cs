/*
 * Lets a driver step one day at a time through the log dates touched by a drive time assignment
 * under review. The next and previous checks bound CurrentDate by the latest and earliest entries
 * of AffectsLogDates, and they only report a further day when the assignment spans more than one
 * date. The show methods move CurrentDate by one day and call RefreshData so the inherited view
 * reloads for the new day.
 */
using AutoMapper;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Extensions;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    class DriveTimeAssignmentDetailsViewModel : BaseEditLogWithDiffViewModel, IHandleBackNavigation, IViewModel, IViewModelFor<DriveTimeAssignmentDetailsPage>
    {
        public DriveTimeAssignmentDetailsViewModel(IDriverLogService driverLogService, IPopUpService popUpService, IHosRulesService hosRulesService, 
        INetworkAccessAccessor networkAccessAccessor, 
                IDutyExemptionService exemptionService,
                    IDriverLogEditRequestService editRequestService,
                    IDriveTimeService driveTimeService,
                    IViolationsService violationsService,
                    IDutyDayService dutyDayService,ICertificationService certificationService,
                    IOperatorEditService operatorEditService, IDriverLogEditService driverLogEditService, IMapper mapper) : base(driverLogService, popUpService, hosRulesService, networkAccessAccessor, exemptionService, editRequestService, driveTimeService, violationsService, dutyDayService, certificationService, operatorEditService, driverLogEditService, mapper)
        {
        }

        protected override bool NextDatesToReviewExist()
        {
            // The as-cast gives null for any other type, and the null-conditional chain below then
            // reports no next date.
            var driveTimeAssignment = _driveTimeAssignment as IDriveTimeAssignment;

            // A null assignment or date list makes this lifted comparison false, and a single
            // affected date leaves nothing to page through.
            if (driveTimeAssignment?.AffectsLogDates?.Count() > 1)
            {
                DateTimeOffset currentDate = CurrentDate;
                // Max over nullable values skips null entries and returns null only when no entry
                // has a value.
                var maxDriverDate = driveTimeAssignment.AffectsLogDates.Max();
                if (maxDriverDate == null) return false;
                // Example: with affected dates day 3, day 4 and day 5, a CurrentDate on day 4
                // gives true, and day 5 gives false, so paging stops at the last affected date.
                return currentDate < maxDriverDate.GetValueOrDefault();
            }
            return false;
        }

        protected override bool PreviousDatesToReviewExist()
        {
            var driveTimeAssignment = _driveTimeAssignment as IDriveTimeAssignment;

            if (driveTimeAssignment?.AffectsLogDates?.Count() > 1)
            {
                DateTimeOffset currentDate = CurrentDate;
                var minDriverDate = driveTimeAssignment.AffectsLogDates.Min();
                if (minDriverDate == null) return false;
                // Mirrors the next check: true while CurrentDate is after the earliest affected
                // date.
                return currentDate > minDriverDate.GetValueOrDefault();
            }
            return false;
        }

        protected override void ShowNextDateToReview()
        {
            // Nothing here clamps the new date to the affected range; the upper bound comes only
            // from NextDatesToReviewExist.
            CurrentDate = CurrentDate.AddDays(1);
            // Bindings re-read AllowNextButton after the date change, then RefreshData reloads the
            // view for the new day.
            OnPropertyChanged(nameof(AllowNextButton));
            RefreshData();
        }

        protected override void ShowPreviousDateToReview()
        {
            // Steps back one day; the lower bound comes from PreviousDatesToReviewExist, and the
            // same notification and reload follow as for the forward step.
            CurrentDate = CurrentDate.AddDays(-1);
            OnPropertyChanged(nameof(AllowNextButton));
            RefreshData();
        }
    }
}
