/*
 * Nurse visits move through the cloud's nurse_visits table in three steps. SendVisits writes the
 * given visits, replacing any row for the same visit that is still Prepared. DownloadCompleted
 * reads back the rows whose status is Completed, including the SVForm filled in on the cloud side.
 * Close then sets those rows to Closed by their row Id. Every call works on the connection the
 * caller passes in, and the status values come from NurseVisitStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using KDC.DomainModel.Cloud.PCS;

namespace KDC.Persistence.Facade.Cloud.PCS
{
    /// <summary>
    /// Nurse visits in the cloud service's nurse_visits, through the connection given.
    /// </summary>
    public class NurseVisitFacade
    {
        /// <summary>
        /// Shared instance through which SendVisits and DownloadCompleted are called; Close is
        /// static and needs no instance.
        /// </summary>
        public static NurseVisitFacade Instance { get; } = new NurseVisitFacade();

        /// <summary>
        /// Adds each visit, sent by username; a visit sent again replaces its row while that is
        /// still prepared.
        /// </summary>
        public void SendVisits(List<NurseVisit> visits, IDbConnection conn, string username, Utils.IProgressForm progress)
        {
            // Progress is optional: with a null form nothing is reported, otherwise the bar spans
            // 0 to visits.Count and starts at 0.
            if (progress != null)
            {
                progress.Range(0, visits.Count);
                progress.Progress(0);
            }
            // Counts the visits written so far, so the bar reaches visits.Count after the last
            // insert.
            int index = 0;
            foreach (NurseVisit v in visits)
            {
                // Only a row of this VisitId still in Prepared status is removed; a row in any
                // other status stays, and the insert adds a second row beside it.
                Rows.Exec(conn, "delete from nurse_visits where visitid = @p0 and status = @p1", v.VisitId, (int)NurseVisitStatus.Prepared);
                // Dates are cut to their day, and null previous-visit and birth dates stay null;
                // the status is taken from the visit as given, and sent is stamped with local
                // time.
                Rows.Exec(conn, "insert into nurse_visits (visitid, medicaid, visitdate, previousvisitdate, firstname, lastname, middlename, address, dob, "
                    + "status, email, previoussvform, context, username, sent) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                    v.VisitId, v.Medicaid, v.VisitDate.Date, v.PreviousVisitDate?.Date, v.FirstName, v.LastName, v.MiddleName, v.Address, v.DOB?.Date,
                    v.Status, v.EMail, v.PreviousSVForm, v.Context, username, DateTime.Now);
                // Pre-increment, so after the first visit the bar shows 1 of visits.Count.
                if (progress != null)
                    progress.Progress(++index);
            }
        }

        /// <summary>
        /// The visits whose SV form the nurse has completed.
        /// </summary>
        public IEnumerable<NurseVisit> DownloadCompleted(IDbConnection conn)
        {
            // Reads only Completed rows in id order; the row Id read here is the key that Close
            // updates by, and DBNull dates come back as null.
            return Rows.Read(conn, "select * from nurse_visits where status = @p0 order by id", r => new NurseVisit
            {
                Id = (int)Rows.Int(r, "id"),
                VisitId = (int)Rows.Int(r, "visitid"),
                Medicaid = Rows.Str(r, "medicaid"),
                VisitDate = Convert.ToDateTime(r["visitdate"]),
                PreviousVisitDate = r["previousvisitdate"] is DBNull ? (DateTime?)null : Convert.ToDateTime(r["previousvisitdate"]),
                FirstName = Rows.Str(r, "firstname"),
                LastName = Rows.Str(r, "lastname"),
                MiddleName = Rows.Str(r, "middlename"),
                Address = Rows.Str(r, "address"),
                DOB = r["dob"] is DBNull ? (DateTime?)null : Convert.ToDateTime(r["dob"]),
                Status = (int)Rows.Int(r, "status"),
                EMail = Rows.Str(r, "email"),
                PreviousSVForm = Rows.Str(r, "previoussvform"),
                SVForm = Rows.Str(r, "svform"),
                Context = Rows.Str(r, "context"),
            }, (int)NurseVisitStatus.Completed);
        }

        /// <summary>
        /// Marks the visits closed.
        /// </summary>
        public static void Close(List<NurseVisit> visits, IDbConnection conn)
        {
            // One update per visit, matched by row Id rather than VisitId.
            foreach (NurseVisit v in visits)
                Rows.Exec(conn, "update nurse_visits set status = @p0 where id = @p1", (int)NurseVisitStatus.Closed, v.Id);
        }
    }
}
