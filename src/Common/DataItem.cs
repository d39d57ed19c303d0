using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// A dated item of an owner (a client's enrollment, hold, care plan or schedule): in force
    /// from Date to DateTo, where a null DateTo has no end.
    /// </summary>
    public class DataItem : Sql.IdObject<DataItem>
    {
        protected virtual string f_owner { get { return "owner"; } }

        public uint Owner
        {
            get { return getUInt(f_owner); }
            set { set(f_owner, value); }
        }

        public DTime Date
        {
            get { return getDate("date"); }
            set { set("date", value); }
        }

        public DTime DateTo
        {
            get { return getDate("dateto"); }
            set { set("dateto", value); }
        }

        /// <summary>
        /// The days in force, as "MM/dd/yyyy - MM/dd/yyyy"; the end is blank when open.
        /// </summary>
        public string Interval
        {
            get { return DTime.ToMMddyyyy(Date, "/") + " - " + DTime.ToMMddyyyy(DateTo, "/"); }
        }

        /// <summary>
        /// True when the days in force meet [from, to].
        /// </summary>
        public bool ActiveOnDate(DateTime from, DateTime to)
        {
            return Date != null && Date.Date <= to.Date && (DateTo == null || DateTo.Date >= from.Date);
        }

        public virtual int GetHistoryRefValue()
        {
            return 0;
        }
    }

    /// <summary>
    /// A dated change of state, in force until the next item of its type.
    /// </summary>
    public class StateDataItem : DataItem
    {
        protected virtual string f_state { get { return "state"; } }

        public uint State
        {
            get { return getUInt(f_state); }
            set { set(f_state, value); }
        }

        /// <summary>
        /// The name of the user who made the change.
        /// </summary>
        public string UserUpdate
        {
            get { return getString("userupdate"); }
            set { set("userupdate", value); }
        }

        public static StateDataItem ItemOnDate(DateTime date, DataItemMultiStorage storage, Type type, bool extended = false)
        {
            return ItemOnDate(storage.GetItems(type).Cast<StateDataItem>(), date, extended);
        }

        public static StateDataItem ItemOnDate(uint state, DateTime date, DataItemMultiStorage storage, Type type, bool extended)
        {
            return ItemOnDate(storage.GetItems(type).Cast<StateDataItem>().Where(x => x.State == state), date, extended);
        }

        /// <summary>
        /// The latest item dated on or before date, the later stored one on the same day; with
        /// extended and none by then, the earliest later one.
        /// </summary>
        private static StateDataItem ItemOnDate(IEnumerable<StateDataItem> items, DateTime date, bool extended)
        {
            StateDataItem res = null;
            foreach (StateDataItem item in items.Where(x => x.Date != null))
            {
                if (item.Date.Date <= date.Date && (res == null || res.Date.Date <= item.Date.Date))
                    res = item;
            }
            if (res == null && extended)
                res = items.Where(x => x.Date != null && x.Date.Date > date.Date).OrderBy(x => x.Date.Date).FirstOrDefault();
            return res;
        }
    }

    /// <summary>
    /// An owner's dated items, by their type, in the order they were stored.
    /// </summary>
    public class DataItemMultiStorage
    {
        private Dictionary<Type, List<DataItem>> items_ = new Dictionary<Type, List<DataItem>>();

        public List<DataItem> GetItems(Type type)
        {
            return items_.ContainsKey(type) ? new List<DataItem>(items_[type]) : new List<DataItem>();
        }

        public void ClearItems(Type type)
        {
            items_.Remove(type);
        }

        public void AddItem(DataItem item)
        {
            if (!items_.ContainsKey(item.GetType()))
                items_[item.GetType()] = new List<DataItem>();
            items_[item.GetType()].Add(item);
        }

        public void AddItems(IEnumerable<DataItem> items)
        {
            foreach (DataItem item in items)
                AddItem(item);
        }

        public List<DataItem> ActiveOnDate(DateTime date, Type type)
        {
            return GetItems(type).Where(x => x.ActiveOnDate(date, date)).ToList();
        }

        public DataItem FirstActiveOnDate(DateTime date, Type type)
        {
            return ActiveOnDate(date, type).FirstOrDefault();
        }
    }

    /// <summary>
    /// The length of one unit of a visit or schedule, by its stored step number.
    /// </summary>
    public class StepType
    {
        /// <summary>
        /// Stored step numbers; an unlisted unit counts minutes.
        /// </summary>
        public enum Type
        {
            Hour = 1,
            Unlisted = 2,
            Min30 = 3,
            Min15 = 4,
        }

        public Type Step { get; private set; }
        public TimeSpan Time { get; private set; }

        public static readonly Dictionary<Type, StepType> Steps = new Dictionary<Type, StepType>
        {
            { Type.Hour, new StepType { Step = Type.Hour, Time = TimeSpan.FromHours(1) } },
            { Type.Unlisted, new StepType { Step = Type.Unlisted, Time = TimeSpan.FromMinutes(1) } },
            { Type.Min30, new StepType { Step = Type.Min30, Time = TimeSpan.FromMinutes(30) } },
            { Type.Min15, new StepType { Step = Type.Min15, Time = TimeSpan.FromMinutes(15) } },
        };
    }
}
