/*
 * Holds care plan form fields as DataRecord objects keyed by code, which CCPRecordManager reads
 * from client_ccp_records into a CodeDict_t and writes back. Save deletes all of the plan's rows,
 * then inserts each given record in the caller's transaction, so a failure partway leaves the old
 * rows deleted unless the caller rolls back.
 */
using System.Collections.Generic;
using System.Data;

/// <summary>
/// One field of a care plan form: its code and its value as text.
/// </summary>
public class DataRecord
{
    public class CodeDict_t : Dictionary<string, DataRecord> { }

    private string options_;

    public DataRecord(string options, string code)
    {
        options_ = options;
        Code = code;
    }

    public uint Id { get; set; }
    public uint Owner { get; set; }
    public string Code { get; private set; }
    public string Value { get; set; } = "";

    public object AsObject
    {
        get { return Value; }
        // Null becomes empty text and anything else its ToString, so 5 is stored as "5" and read
        // back as a string.
        set { Value = value == null ? "" : value.ToString(); }
    }

    public DataRecord Copy()
    {
        return new DataRecord(options_, Code) { Id = Id, Owner = Owner, Value = Value };
    }
}

/// <summary>
/// Reads and writes the records of care plans (table client_ccp_records).
/// </summary>
public class CCPRecordManager
{
    public static CCPRecordManager Manager { get; } = new CCPRecordManager();

    public bool Load(uint ccpId, IDbConnection conn, DataRecord.CodeDict_t into)
    {
        try
        {
            IDbCommand cmd = CMN.DB.AddParam(SqlMacros.QueryCommand("select * from client_ccp_records where owner = @owner", conn), "owner", ccpId);
            using (IDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    // Loaded records get empty options. A NULL value reads as empty text, while a
                    // NULL id makes Convert.ToUInt32 throw.
                    DataRecord rec = new DataRecord("", r["code"].ToString()) { Id = System.Convert.ToUInt32(r["id"]), Owner = ccpId, Value = r["value"].ToString() };
                    // Nothing in into is cleared first, and a repeated code keeps the last row
                    // read.
                    into[rec.Code] = rec;
                }
            }
            return true;
        }
        catch (System.Exception e)
        {
            // On failure, into keeps the records added before the error.
            System.Console.Error.WriteLine(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Replaces the care plan's records with these, each given its new id; false with the
    /// message on an error.
    /// </summary>
    public bool Save(uint ccpId, IDbConnection conn, IDbTransaction tran, IEnumerable<DataRecord> records, ref string err)
    {
        try
        {
            CMN.DB.AddParam(SqlMacros.QueryCommand("delete from client_ccp_records where owner = @owner", conn, tran), "owner", ccpId).ExecuteNonQuery();
            foreach (DataRecord rec in records)
            {
                IDbCommand cmd = SqlMacros.QueryCommand("insert into client_ccp_records (owner, code, value) values (@owner, @code, @value); select last_insert_id()", conn, tran);
                CMN.DB.AddParam(CMN.DB.AddParam(CMN.DB.AddParam(cmd, "owner", ccpId), "code", rec.Code), "value", rec.Value);
                // The scalar is the second statement's last_insert_id. Ids are set on the caller's
                // objects as the loop runs, so after a failure partway and a rollback some records
                // hold ids of undone rows.
                rec.Id = System.Convert.ToUInt32(cmd.ExecuteScalar());
                rec.Owner = ccpId;
            }
            return true;
        }
        catch (System.Exception e)
        {
            err = e.Message;
            return false;
        }
    }
}
