/*
 * Adds one save operation to data sync over IOperatorEdit. The edit group id is passed alongside
 * the collections of added, modified, deleted and original log entries. The driver log id may be
 * null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Services
{
	public interface IOperatorEditService : IDataSyncService<IOperatorEdit>
	{
		Task SaveOperatorEditAsync(Guid editGroupId, int? driverLogId, IEnumerable<IDriverLogEntry> addedItems, IEnumerable<IDriverLogEntry> modifiedItems, IEnumerable<IDriverLogEntry> deletedItems, IEnumerable<IDriverLogEntry> originalEntryIds);
	}
}
