/*
 * Keeps a driver's shipping document numbers as one comma-separated string on each duty day and
 * exposes them as separate shipping document objects. Reads split that string, trim each entry and
 * tag it with the duty day's start and the current driver's id. Writes always rebuild the whole
 * string and hand it to the duty day service for the matching day, so the comma-joined string is
 * the only stored form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class ShippingDocumentsService : IShippingDocumentsService
    {
        private readonly IDriverContextService _driverContextService;
        private readonly IDutyDayService _dutyDayService;

        public ShippingDocumentsService(IDriverContextService driverContextService, IDutyDayService dutyDayService)
        {
            _driverContextService = driverContextService;
            _dutyDayService = dutyDayService;
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no duty day for the date or its shipping
        /// string is null.
        /// </summary>
        public async Task<IEnumerable<IShippingDocument>> GetCurrentShippingDocumentsAsync(DateTimeOffset? dutyDate = null)
        {
            var dutyDay = await _dutyDayService.GetDutyDayAsync(dutyDate ?? DateTimeOffset.Now);
            // Empty entries are dropped, so "A,,B" yields "A" and "B"; OperatorId falls back to 0
            // when no current driver is set.
            return dutyDay?.ShippingNumber?.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries)?.Select(n => new DomainShippingDocument
            {
                Documents = n.Trim(),
                DriverLogDutyDate = dutyDay.DayStart.LocalDateTime,
                OperatorId = _driverContextService?.CurrentDriver?.Id ?? default(int)
            })?.ToList();
        }

        public async Task<IEnumerable<IShippingDocument>> GetShippingDocumentsHistoryAsync()
        {
            // Flattens every known duty day with a non-empty shipping string into one list, each
            // entry dated by its own day's start.
            return (await _dutyDayService.GetKnownDutyDaysAsync()).Where(n => !string.IsNullOrEmpty(n.ShippingNumber)).SelectMany(x => x.ShippingNumber.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(shipping => new DomainShippingDocument
            {
                Documents = shipping.Trim(),
                DriverLogDutyDate = x.DayStart.LocalDateTime,
                OperatorId = _driverContextService?.CurrentDriver?.Id ?? default(int)
            })).ToList();
        }

        public async Task AddShippingDocumentsAsync(string shippingDocuments)
        {
            // One timestamp picks the duty day and is also passed to the write, so both refer to
            // the same day.
            var creationTimestamp = DateTimeOffset.Now;
            var shippingNumber = (await _dutyDayService.GetDutyDayAsync(creationTimestamp))?.ShippingNumber;
            // Appends after a comma, so an existing "A" plus "B" is stored as "A,B"; a null or
            // empty current value is replaced outright.
            if (!string.IsNullOrEmpty(shippingNumber))
            {
                shippingNumber += $",{shippingDocuments}";
            }
            else shippingNumber = shippingDocuments;
            await _dutyDayService.UpdateShippingDocumentsAsync(creationTimestamp, shippingNumber);
        }

        public async Task UpdateShippingDocumentsAsync(IShippingDocument oldShippingDocument, IShippingDocument newShippingDocument)
        {
            var dutyDay = await _dutyDayService.GetDutyDayAsync((DateTimeOffset) newShippingDocument.DriverLogDutyDate);
            if (dutyDay != null)
            {
                // Splits without trimming or dropping empties first, so an exact match leaves
                // every other entry exactly as stored.
                var documents = dutyDay.ShippingNumber?.Split(',')?.ToList();
                var indexOfShippingDoc = documents?.IndexOf(oldShippingDocument.Documents);
                // Fallback when untrimmed text does not match: for stored "A, B" and old "B", the
                // first pass misses " B", and after trimming "B" is found at index 1. All entries
                // are then written back trimmed.
                if (indexOfShippingDoc == -1)
                {
                    documents = documents?.Select(doc => doc?.Trim())?.ToList();
                    indexOfShippingDoc = documents?.IndexOf(oldShippingDocument.Documents);
                }
                if (indexOfShippingDoc != null && indexOfShippingDoc > -1)
                {
                    // Replaces only the first matching entry; duplicates after it are left
                    // unchanged.
                    documents[indexOfShippingDoc ?? 0] = newShippingDocument.Documents;
                    await _dutyDayService.UpdateShippingDocumentsAsync(
                        (DateTimeOffset)newShippingDocument.DriverLogDutyDate, string.Join(",", documents));
                }
                else Log.Warning($"ShippingDocumentsService.UpdateShippingDocumentsAsync() - Couldn't update shipping document for {newShippingDocument.DriverLogDutyDate} - current shipping documents [{dutyDay?.ShippingNumber}] don't match expected [{oldShippingDocument.Documents}]. Skipping update to {newShippingDocument.Documents}");
            }
            else
                Log.Warning($"ShippingDocumentsService.UpdateShippingDocumentsAsync() - " +
                            $"Couldn't find a duty day to hold shipping documents for {newShippingDocument.DriverLogDutyDate}");
        }

        public async Task DeleteShippingDocumentsAsync(IShippingDocument shippingDocument)
        {
            var dutyDay = await _dutyDayService.GetDutyDayAsync((DateTimeOffset)shippingDocument.DriverLogDutyDate);
            if (dutyDay != null)
            {
                // Entries are trimmed before matching, so the rewritten string loses any spaces
                // around commas.
                var documents = dutyDay.ShippingNumber?.Split(',')
                    .Select(x => x.Trim()).ToList();
                // Removes only the first equal entry; if none matches, the trimmed list is still
                // written back.
                documents?.Remove(shippingDocument.Documents);

                await _dutyDayService.UpdateShippingDocumentsAsync(
                    (DateTimeOffset)shippingDocument.DriverLogDutyDate, string.Join(",", documents));
            }
        }
    }
}
