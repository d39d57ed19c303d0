using System.Collections.Generic;
using System.Linq;

namespace DataModel
{
    /// <summary>
    /// An id and a name: a row of a lookup table, or an item made in memory.
    /// </summary>
    public class DictItem : Sql.IdObject<DictItem>
    {
        public string Name
        {
            get { return getString("name"); }
        }

        public override string ToString()
        {
            return Name;
        }

        public static DictItem Special(uint id, string name)
        {
            DictItem item = new DictItem();
            item.Id = id;
            item.set("name", name);
            return item;
        }

        public static DictItem FindItem(uint id, IEnumerable<DictItem> items)
        {
            return items.FirstOrDefault(x => x.Id == id);
        }
    }
}
