using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
    /// <summary>
    /// Service responsible for providing information on what the uncertified duty days
    /// are and gives controls to certify and uncertify them
    /// </summary>
    public interface ICertificationService
    {
        /// <summary>
        /// Raised when a day is certified or uncertified. Listening begins after
        /// StartListeningForChanges.
        /// </summary>
        event EventHandler CertificationChanged;

        /// <summary>
        /// attemptDownload asks for a fetch of remote data before the read. includeDetails false
        /// returns summaries only.
        /// </summary>
        Task<IEnumerable<IDutyDayWithDetails>> GetRecentUncertifiedDutyDays(bool includeDetails = true, bool attemptDownload = false);

        Task CertifyDutyDayAsync(IDutyDay dutyDay);
        Task UncertifyDutyDayAsync(IDutyDay dutyDay);

        /// <summary>
        /// Prompt the user to say that they agree to certify the driver log for a specific driver
        /// </summary>
        /// <param name="date"></param>
        Task<bool> ConfirmCertify(DateTime date, Func<Task<bool>> beforeCertifying = null);
        /// <summary>
        /// beforeCertifying runs first, and its result decides whether certification goes ahead. It
        /// may be null.
        /// </summary>
        Task<bool> ConfirmCertify(IDutyDay dutyDay, Func<Task<bool>> beforeCertifying = null);
        Task<bool> ConfirmCertify(IEnumerable<IDutyDay> dutyDays, Func<Task<bool>> beforeCertifying = null);
        /// <summary>
        /// Must be called before changes are reported.
        /// </summary>
        void StartListeningForChanges();
    }
}
