/*
 * Copies a sequence into a new ObservableCollection, enumerating it once at call time; later
 * changes to the source do not show up.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DALSAFEN.Shared.Mobile.Framework.Extensions
{
    public static class EnumerableExtensions
    {
        public static ObservableCollection<T> AsObservable<T>
            (this IEnumerable<T> collection)
        {
            return new ObservableCollection<T>(collection);
        }
    }
}
