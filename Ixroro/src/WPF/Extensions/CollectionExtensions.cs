using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixroro.WPF.Extensions
{
    /// <summary>
    /// Extension methods for System.Collections(.Generic).
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// ToObservableCollection method
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="enumerableList">IEnumerable</param>
        /// <returns>ObservableCollection or null</returns>
        /// <see cref="http://extensionmethod.net/csharp/ienumerable-t/toobservablecollection"/>
        /// Usage : var source = List<string>, var target = source.ToObservableCollection()
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerableList)
        {
            // A null source gives null, not an empty collection, so callers binding the result
            // must allow null.
            if (enumerableList != null)
            {
                var collection = new ObservableCollection<T>();
                // Items are copied one at a time, so each Add raises its own change notification
                // if handlers are attached.
                foreach (var cur in enumerableList)
                {
                    collection.Add(cur);
                }

                return collection;
            }

            return null;
        }
    }
}
