using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

/// <summary>
/// The record base classes and the static helpers that run their commands.
/// </summary>
public static partial class Sql
{
    /// <summary>
    /// A record held as values by key: column names, or member names where a subclass maps them.
    /// Keys are compared without case, as MariaDB compares column names. A missing key and a
    /// NULL column both read as null.
    /// </summary>
    public class BaseObject<T> where T : BaseObject<T>
    {
        public class List_t : List<T> { }
        public class Dict_t : Dictionary<uint, T> { }
        /// <summary>
        /// Records by person, then by day: takes the plain dictionary of that shape as it is.
        /// </summary>
        public class Dict2_t
        {
            private Dictionary<uint, Dictionary<DateTime, List_t>> dict_;
            public static implicit operator Dict2_t(Dictionary<uint, Dictionary<DateTime, List_t>> d) { return new Dict2_t { dict_ = d }; }
            public bool ContainsKey(uint key) { return dict_.ContainsKey(key); }
        }

        protected uint id_ = 0;
        protected Dictionary<string, object> values_ = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 0 until the record is saved.
        /// </summary>
        public uint Id
        {
            get { return id_; }
            set { id_ = value; }
        }

        public Dictionary<string, object> DbValues { get { return values_; } }

        public object get(string key)
        {
            object v;
            return values_.TryGetValue(key, out v) && !(v is DBNull) ? v : null;
        }

        public void set(string key, object value)
        {
            values_[key] = value is DateTime ? new DTime((DateTime)value) : value;
        }

        public string getString(string key)
        {
            object v = get(key);
            return v == null ? "" : v.ToString();
        }

        public uint getUInt(string key, uint def = 0)
        {
            object v = get(key);
            return v == null ? def : Convert.ToUInt32(v);
        }

        public int getInt(string key, int def)
        {
            object v = get(key);
            return v == null ? def : Convert.ToInt32(v);
        }

        public int? getNullInt(string key)
        {
            object v = get(key);
            return v == null ? (int?)null : Convert.ToInt32(v);
        }

        public float getFloat(string key, float def)
        {
            object v = get(key);
            return v == null ? def : Convert.ToSingle(v);
        }

        public bool getBool(string key)
        {
            object v = get(key);
            return v != null && Convert.ToInt64(v) != 0;
        }

        /// <summary>
        /// A date, a datetime or a time of day; null for a missing or NULL value or a number.
        /// </summary>
        public DTime getDate(string key)
        {
            object v = get(key);
            if (v is DTime) return (DTime)v;
            if (v is TimeSpan) return new DTime(new DateTime(((TimeSpan)v).Ticks));
            return null;
        }

        /// <summary>
        /// Reads every column under its own name, and the id from the column id.
        /// </summary>
        public virtual bool Read(IDataReader r)
        {
            return ReadAllMembers(r);
        }

        protected bool ReadAllMembers(IDataReader r)
        {
            for (int i = 0; i < r.FieldCount; i++)
                ReadColumn(r, i, r.GetName(i));
            return true;
        }

        /// <summary>
        /// Reads the mapped columns under their member names, and the id from the column id.
        /// </summary>
        protected bool ReadMembers(IDataReader r, Dictionary<string, string> memberToColumn)
        {
            Dictionary<string, string> members = memberToColumn.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < r.FieldCount; i++)
            {
                string member;
                if (members.TryGetValue(r.GetName(i), out member))
                    ReadColumn(r, i, member);
                else if (string.Equals(r.GetName(i), "id", StringComparison.OrdinalIgnoreCase))
                    id_ = r.IsDBNull(i) ? 0 : Convert.ToUInt32(r.GetValue(i));
            }
            return true;
        }

        private void ReadColumn(IDataReader r, int i, string key)
        {
            if (string.Equals(key, "id", StringComparison.OrdinalIgnoreCase))
                id_ = r.IsDBNull(i) ? 0 : Convert.ToUInt32(r.GetValue(i));
            else
                set(key, r.IsDBNull(i) ? null : r.GetValue(i));
        }

        /// <summary>
        /// Runs after each read; subclasses derive values there.
        /// </summary>
        public virtual bool InitMembers(IDbConnection conn, IDbTransaction tran)
        {
            return true;
        }

        protected virtual string DBTable()
        {
            return "";
        }

        public virtual uint GetHistoryType()
        {
            return 0;
        }

        public virtual bool AddUserRec()
        {
            return false;
        }

        public bool DBSave(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            return id_ == 0 ? DBCreate(conn, tran, ref err) : DBUpdate(conn, tran, ref err);
        }

        public virtual bool DBCreate(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            long newId = 0;
            bool ok = id_ == 0 && CMN.DB.InsertRow(CMN.DB.InsertCommand(conn, tran, DBTable(), values_, "id", null, null), ref newId, ref err);
            if (ok)
            {
                id_ = (uint)newId;
                if (GetHistoryType() != 0)
                    ok = Common.HistoryRecord.UpdateItem(this, conn, tran, ref err);
            }
            return ok;
        }

        public virtual bool DBUpdate(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            if (id_ == 0) return false;
            IDbCommand cmd = CMN.DB.AddParam(CMN.DB.UpdateCommand(conn, tran, DBTable(), values_, "id", "id"), "id", id_);
            bool ok = ExecuteOnRow(cmd, ref err);
            if (ok && GetHistoryType() != 0)
                ok = Common.HistoryRecord.UpdateItem(this, conn, tran, ref err);
            return ok;
        }

        public virtual bool DBDelete(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            IDbCommand cmd = CMN.DB.AddParam(SqlMacros.QueryCommand("delete from " + DBTable() + " where id = @id", conn, tran), "id", id_);
            return DeleteRows(cmd, ref err) >= 0;
        }

        /// <summary>
        /// The values packed as Base64 inside the element; the id as an attribute.
        /// </summary>
        public virtual string ToXML(string tag, string fields = null)
        {
            Dictionary<string, object> values = values_;
            if (fields != null)
            {
                values = new Dictionary<string, object>();
                foreach (string f in fields.Split(','))
                    values[f.Trim()] = get(f.Trim());
            }
            return "<" + tag + " id='" + id_.ToString() + "'>" + Convert.ToBase64String(CMN.Utils.PackRecord(values)) + "</" + tag + ">";
        }

        public virtual bool FromXML(XmlTextReader reader, ref string err)
        {
            try
            {
                id_ = Convert.ToUInt32(reader.GetAttribute("id"));
                return CMN.Utils.UnpackRecord(values_, Convert.FromBase64String(reader.ReadString()));
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            return false;
        }

        public static bool LoadList(IDbCommand cmd, List_t list)
        {
            return Sql.LoadList<T>(cmd, list);
        }

        /// <summary>
        /// Reads the first row into obj, made anew when null; false when there is no row.
        /// </summary>
        public static bool LoadOne(IDbCommand cmd, ref T obj)
        {
            List<T> ls = new List<T>();
            if (!Sql.LoadList<T>(cmd, ls) || ls.Count == 0) return false;
            if (obj == null)
                obj = ls[0];
            else
            {
                obj.id_ = ls[0].id_;
                copy(ls[0].values_, obj.values_);
            }
            return true;
        }
    }

    /// <summary>
    /// A record whose table has an auto-increment id.
    /// </summary>
    public class IdObject<T> : BaseObject<T> where T : BaseObject<T>
    {
    }

    public abstract class Factory<T>
    {
        public abstract T Create(IDataReader r);
        public abstract T Create();
    }

    /// <summary>
    /// One item a row, made by the factory or else anew and read; items that fail to read are
    /// skipped. False on a database error.
    /// </summary>
    public static bool LoadList<T>(IDbCommand cmd, List<T> list, Factory<T> factory = null) where T : BaseObject<T>
    {
        try
        {
            using (IDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    T item = factory != null ? factory.Create(r) : (T)Activator.CreateInstance(typeof(T), true);
                    if (item == null || (factory == null && !item.Read(r))) continue;
                    item.InitMembers(cmd.Connection, cmd.Transaction);
                    list.Add(item);
                }
            }
            return true;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return false;
        }
    }

    public static bool ExecuteOnRow(IDbCommand cmd, ref string err)
    {
        try
        {
            return cmd.ExecuteNonQuery() > 0;
        }
        catch (Exception e)
        {
            err = e.Message;
            return false;
        }
    }

    /// <summary>
    /// Runs an insert whose last statement gives the new id.
    /// </summary>
    public static bool InsertRow(IDbCommand cmd, ref long newId, ref string err)
    {
        try
        {
            newId = Convert.ToInt64(cmd.ExecuteScalar());
            return true;
        }
        catch (Exception e)
        {
            err = e.Message;
            return false;
        }
    }

    /// <summary>
    /// The number of rows deleted, or -1 on an error.
    /// </summary>
    public static int DeleteRows(IDbCommand cmd, ref string err)
    {
        try
        {
            return cmd.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            err = e.Message;
            return -1;
        }
    }

    public static void copy(Dictionary<string, object> from, Dictionary<string, object> to, string exclude = null)
    {
        foreach (KeyValuePair<string, object> kv in from)
        {
            if (exclude == null || !string.Equals(kv.Key, exclude, StringComparison.OrdinalIgnoreCase))
                to[kv.Key] = kv.Value;
        }
    }
}
