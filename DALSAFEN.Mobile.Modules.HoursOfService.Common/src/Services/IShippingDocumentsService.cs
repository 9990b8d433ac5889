/*
 * Declares shipping-document handling: the current list, optionally for a duty date, adding
 * documents, updating by replacing an old document with a new one, deleting, and a history list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IShippingDocumentsService
	{
		Task<IEnumerable<IShippingDocument>> GetCurrentShippingDocumentsAsync(DateTimeOffset? dutyDate = null);

		/// <summary>
		/// Adding takes raw text, while updating and deleting take document objects.
		/// </summary>
		Task AddShippingDocumentsAsync(string shippingDocuments);

		Task UpdateShippingDocumentsAsync(IShippingDocument oldShippingDocument, IShippingDocument newShippingDocument);

		Task DeleteShippingDocumentsAsync(IShippingDocument shippingDocument);

		Task<IEnumerable<IShippingDocument>> GetShippingDocumentsHistoryAsync();
	}
}
