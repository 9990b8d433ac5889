using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Marks an item as uploaded.
    /// </summary>
    public class MarkAsSyncedCommand<T> : ICommand
    {
        public T Item { get; set; }

        public MarkAsSyncedCommand(T item)
        {
            Item = item;
        }
    }
}
