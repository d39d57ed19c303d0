using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace KDC.DomainModel.Cloud.PCS
{
    /// <summary>
    /// The state of a nurse visit in the cloud: prepared when sent, completed when the nurse has
    /// filled in its SV form, closed once the program has taken the form.
    /// </summary>
    public enum NurseVisitStatus
    {
        Prepared = 1,
        Completed = 2,
        Closed = 3,
    }

    /// <summary>
    /// A nurse visit as exchanged with the cloud service. Id is the cloud's; VisitId the local RN
    /// visit's. The SV forms are JSON (SVVisit.ToJSON); Context is a JSON array of documents.
    /// </summary>
    public class NurseVisit
    {
        public int Id { get; set; }
        public int VisitId { get; set; }
        public string Medicaid { get; set; }
        public DateTime VisitDate { get; set; }
        public DateTime? PreviousVisitDate { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Address { get; set; }
        public DateTime? DOB { get; set; }
        public int Status { get; set; }
        public string EMail { get; set; }
        public string PreviousSVForm { get; set; }
        public string SVForm { get; set; }
        public string Context { get; set; }
    }

    /// <summary>
    /// A titled document of the visit's context: rows of named values.
    /// </summary>
    public class ContextDocument
    {
        public class Row : Dictionary<string, string>
        {
            public Row Set(string name, string value)
            {
                this[name] = value;
                return this;
            }
        }

        public string Key { get; set; }
        public string Title { get; set; }
        public List<Row> Rows { get; } = new List<Row>();

        public Row AddRow()
        {
            Row r = new Row();
            Rows.Add(r);
            return r;
        }

        /// <summary>
        /// {"key": …, "title": …, "rows": [{name: value, …}, …]}.
        /// </summary>
        public string ToJSON()
        {
            return JsonConvert.SerializeObject(new { key = Key, title = Title, rows = Rows });
        }
    }
}
