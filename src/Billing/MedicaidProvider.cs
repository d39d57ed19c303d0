/*
 * Keeps the rows of table providers, ordered by alias, in a static list that Load replaces and
 * FindByDBId searches; each property reads one column of its row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using KDC.DomainModel.Billing;

namespace Billing
{
    /// <summary>
    /// The agency's Medicaid provider programs (table providers); DBId is the program id the
    /// cloud's lock-in providers point at.
    /// </summary>
    public class MedicaidProvider : Sql.IdObject<MedicaidProvider>
    {
        private static List_t all_ = new List_t();

        public static IEnumerable<MedicaidProvider> All { get { return all_; } }

        public static bool Load(IDbConnection conn)
        {
            List_t ls = new List_t();
            // Rows go into a fresh list first, so a failed load leaves the previous list in place
            // and All never shows a partly filled one.
            bool ok = LoadList(SqlMacros.QueryCommand("select * from providers order by alias", conn), ls);
            if (ok) all_ = ls;
            return ok;
        }

        public static MedicaidProvider FindByDBId(uint dbId)
        {
            // A linear search that returns null when no loaded provider has the id, which is every
            // id before a successful Load.
            return all_.FirstOrDefault(x => x.DBId == dbId);
        }

        public uint DBId { get { return Id; } }
        public MedicaidProviderType ProviderType { get { return (MedicaidProviderType)getInt("type", 0); } }
        public string Alias { get { return getString("alias"); } }
        public string Name { get { return getString("name"); } }
        public string City { get { return getString("city"); } }
        public string ProviderId { get { return getString("providerid"); } }

        protected override string DBTable()
        {
            return "providers";
        }
    }
}
