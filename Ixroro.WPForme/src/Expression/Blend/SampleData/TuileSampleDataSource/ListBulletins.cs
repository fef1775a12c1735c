/*
 * An ObservableCollection of ListBulletinsItem with no members of its own.
 */
using System.Collections.ObjectModel;

namespace Expression.Blend.SampleData.TuileSampleDataSource
{
    public class ListBulletins : ObservableCollection<ListBulletinsItem>
    {
        public ListBulletins()
        {
        }
    }
}
