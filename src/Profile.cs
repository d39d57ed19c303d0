/*
 * Sorts dated items, first by their runtime type and then by calendar day. Objects that are not
 * IDateItem are dropped silently; a Date of 14:30 on 3/5 files under 3/5 at midnight.
 */
using System;
using System.Collections.Generic;

namespace Profile
{
    public interface IDateItem
    {
        DateTime Date { get; }
    }

    /// <summary>
    /// Items by their day.
    /// </summary>
    public class DateItemStorage
    {
        public Dictionary<DateTime, List<IDateItem>> Items { get; } = new Dictionary<DateTime, List<IDateItem>>();

        /// <summary>
        /// The list for a day is created on the first item of that day and appended to after that.
        /// </summary>
        public void Add(IDateItem item)
        {
            if (!Items.ContainsKey(item.Date.Date))
                Items[item.Date.Date] = new List<IDateItem>();
            Items[item.Date.Date].Add(item);
        }
    }

    public class TypedItems
    {
        public DateItemStorage DateItems { get; } = new DateItemStorage();
    }

    /// <summary>
    /// An owner's dated items by their type.
    /// </summary>
    public class ItemTypedStorage
    {
        private Dictionary<Type, TypedItems> items_ = new Dictionary<Type, TypedItems>();

        public TypedItems Get(Type type)
        {
            if (!items_.ContainsKey(type))
                items_[type] = new TypedItems();
            return items_[type];
        }

        /// <summary>
        /// The items are keyed by their concrete type, not by the interface.
        /// </summary>
        public void AddItem(object item)
        {
            IDateItem di = item as IDateItem;
            if (di != null)
                Get(item.GetType()).DateItems.Add(di);
        }
    }
}
