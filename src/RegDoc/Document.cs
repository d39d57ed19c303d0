using System;
using System.Data;
using System.Linq;

namespace RegDoc
{
    /// <summary>
    /// The registration packages of the cloud's clients (cloud table reg_packages).
    /// </summary>
    public static class Document
    {
        /// <summary>
        /// The date of the cloud client's first package not yet completed; null for none or no
        /// client.
        /// </summary>
        public static DateTime? FirstIncompleteRemotePackage(IDbConnection cloud, int? remoteClientId)
        {
            if (remoteClientId == null) return null;
            return KDC.Persistence.Rows.Read(cloud, "select date from reg_packages where client = @p0 and completed = 0 order by date limit 1",
                r => (DateTime?)Convert.ToDateTime(r["date"]), remoteClientId.Value).FirstOrDefault();
        }
    }
}
