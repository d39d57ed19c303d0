using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using KDC.DomainModel;
using KDC.DomainModel.Billing;
using KDC.DomainModel.Cloud.Common;
using KDC.DomainModel.Common;

namespace KDC.Persistence.Facade.Cloud.Common
{
    /// <summary>
    /// Diagnosis sets of cloud clients, as copied to the database the caller's connection reaches.
    /// </summary>
    public static class ClientICDFacade
    {
        public static IEnumerable<ClientICD> Load(IDbConnection conn, List<int> remoteIds)
        {
            return Rows.Read(conn, "select * from client_icd where client in (" + Rows.IdList(remoteIds) + ")",
                r => new ClientICD { Id = (int)Rows.Int(r, "id"), ClientId = (int)Rows.Int(r, "client"), StartDate = Convert.ToDateTime(r["startdate"]), ICD = Rows.Str(r, "icd") });
        }

        /// <summary>
        /// Inserts the diagnosis set (its Id then set) or updates it.
        /// </summary>
        public static void Save(IDbConnection conn, ClientICD icd)
        {
            if (icd.Id == 0)
                icd.Id = Convert.ToInt32(Rows.Exec(conn, "insert into client_icd (client, startdate, icd) values (@p0, @p1, @p2); select last_insert_id()", icd.ClientId, icd.StartDate.Date, icd.ICD));
            else
                Rows.Exec(conn, "update client_icd set startdate = @p1, icd = @p2 where id = @p0", icd.Id, icd.StartDate.Date, icd.ICD);
        }

        public static void Delete(IDbConnection conn, ClientICD icd)
        {
            Rows.Exec(conn, "delete from client_icd where id = @p0", icd.Id);
        }

        /// <summary>
        /// The ICD-10 codes of a diagnosis set; with names, each named (ClientICD10Service.FromString).
        /// </summary>
        public static IEnumerable<ClientICD10> Codes10(ClientICD diagnosis, bool withNames)
        {
            return KDC.Persistence.Common.ClientICD10Service.FromString(diagnosis.ICD, withNames);
        }
    }

    /// <summary>
    /// Program assignments of cloud clients, through the caller's connection.
    /// </summary>
    public static class ClientLockInProviderFacade
    {
        public static IEnumerable<ClientLockInProvider> Load(IDbConnection conn, List<int> remoteIds)
        {
            return Rows.Read(conn, "select * from client_lockin_providers where client in (" + Rows.IdList(remoteIds) + ")",
                r => new ClientLockInProvider { Id = (int)Rows.Int(r, "id"), ClientId = (int)Rows.Int(r, "client"), Date = Convert.ToDateTime(r["date"]), LockInProviderId = Rows.Int(r, "lockinprovider") });
        }

        /// <summary>
        /// Inserts the assignment (its Id then set) or updates it.
        /// </summary>
        public static void Save(IDbConnection conn, ClientLockInProvider p)
        {
            if (p.Id == 0)
                p.Id = Convert.ToInt32(Rows.Exec(conn, "insert into client_lockin_providers (client, date, lockinprovider) values (@p0, @p1, @p2); select last_insert_id()", p.ClientId, p.Date.Date, p.LockInProviderId));
            else
                Rows.Exec(conn, "update client_lockin_providers set date = @p1, lockinprovider = @p2 where id = @p0", p.Id, p.Date.Date, p.LockInProviderId);
        }

        public static void Delete(IDbConnection conn, ClientLockInProvider p)
        {
            Rows.Exec(conn, "delete from client_lockin_providers where id = @p0", p.Id);
        }
    }

    /// <summary>
    /// Medication profiles of cloud clients with their lines, through the caller's connection.
    /// </summary>
    public static class ClientMedicationFacade
    {
        public static IEnumerable<ClientMedication> Load(IDbConnection conn, List<int> remoteIds)
        {
            List<ClientMedication> ls = Rows.Read(conn, "select * from client_medications where client in (" + Rows.IdList(remoteIds) + ")",
                r => new ClientMedication { Id = (int)Rows.Int(r, "id"), ClientId = (int)Rows.Int(r, "client"), Date = Convert.ToDateTime(r["date"]) });
            var lines = Rows.Read(conn, "select * from client_medication_lines where medication in (" + Rows.IdList(ls.Select(x => x.Id)) + ") order by id",
                r => new { Medication = (int)Rows.Int(r, "medication"), Line = new ClientMedicationLine { Name = Rows.Str(r, "name"), Dose = Rows.Str(r, "dose"), Route = Rows.Str(r, "route"), Comment = Rows.Str(r, "comment") } });
            foreach (ClientMedication m in ls)
                m.Lines = lines.Where(x => x.Medication == m.Id).Select(x => x.Line).ToList();
            return ls;
        }
    }

    public static class ClientBillingInfoFacade
    {
        /// <summary>
        /// The unit of the latest billing info for the Medicaid number and provider type on date;
        /// 15 minutes when there is none.
        /// </summary>
        public static PCSUnitType GetUnitType(string medicaid, DateTime date, MedicaidProviderType providerType)
        {
            IDbConnection conn = KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection;
            List<int> units = Rows.Read(conn, "select unittype from billing_info where medicaid = @p0 and providertype = @p1 and date <= @p2 order by date desc limit 1",
                r => (int)Rows.Int(r, "unittype"), medicaid, (int)providerType, date.Date);
            return units.Count == 0 ? PCSUnitType.UNIT_15_MIN : (PCSUnitType)units[0];
        }
    }

    public static class HospitalFacade
    {
        /// <summary>
        /// Every hospital of the cloud service.
        /// </summary>
        public static IEnumerable<Hospital> All
        {
            get
            {
                return Rows.Read(KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection, "select * from hospitals",
                    r => new Hospital { HospitalId = (int)Rows.Int(r, "id"), Name = Rows.Str(r, "name") });
            }
        }
    }

    /// <summary>
    /// The program's side of a link to a cloud client: it stores the remote id on its client.
    /// </summary>
    public interface ILocalClientService
    {
        bool SetRemoteId(global::Client client, int remoteId, out string error);
    }

    public static class RemoteClientFacade
    {
        /// <summary>
        /// The cloud client with that id; null for none.
        /// </summary>
        public static RemoteClient Get(int? remoteId)
        {
            if (remoteId == null) return null;
            return Rows.Read(KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection, "select * from clients where id = @p0", Make, remoteId.Value).FirstOrDefault();
        }

        /// <summary>
        /// Links the client to the cloud client of its remote id, else to the one of its Medicaid
        /// number, else to a new cloud client made from its name, birth date and Medicaid number,
        /// and has the service store the link. Null with the error when the client has no Medicaid
        /// number or the link can't be stored.
        /// </summary>
        public static RemoteClient AssignRemoteClient(global::Client client, ILocalClientService service, out string error)
        {
            error = "";
            RemoteClient remote = Get(client.RemoteId);
            if (remote != null) return remote;
            if (client.Medicaid == "")
            {
                error = "The client has no Medicaid number to find it in the cloud by.";
                return null;
            }
            IDbConnection conn = KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection;
            remote = Rows.Read(conn, "select * from clients where medicaid = @p0 order by id", Make, client.Medicaid).FirstOrDefault();
            if (remote == null)
            {
                remote = new RemoteClient { Medicaid = client.Medicaid, LastName = client.LastName, FirstName = client.FirstName, DOB = client.DOB };
                remote.ClientId = Convert.ToInt32(Rows.Exec(conn, "insert into clients (medicaid, lastname, firstname, dob) values (@p0, @p1, @p2, @p3); select last_insert_id()",
                    remote.Medicaid, remote.LastName, remote.FirstName, remote.DOB));
            }
            return service.SetRemoteId(client, remote.ClientId, out error) ? remote : null;
        }

        private static RemoteClient Make(IDataRecord r)
        {
            return new RemoteClient { ClientId = (int)Rows.Int(r, "id"), Medicaid = Rows.Str(r, "medicaid"), LastName = Rows.Str(r, "lastname"), FirstName = Rows.Str(r, "firstname"),
                DOB = r["dob"] is DBNull ? (DateTime?)null : Convert.ToDateTime(r["dob"]) };
        }
    }

    /// <summary>
    /// The cloud's web portal, at App.config's CloudUrl, opened in the browser.
    /// </summary>
    public static class RemoteUserFacade
    {
        private static string Url(string path)
        {
            return System.Configuration.ConfigurationManager.AppSettings["CloudUrl"] + path;
        }

        /// <summary>
        /// The packages sent in for the cloud client; all of them without one.
        /// </summary>
        public static void OpenIncomingPackages(int? remoteClientId)
        {
            System.Diagnostics.Process.Start(Url("packages/incoming" + (remoteClientId == null ? "" : "?client=" + remoteClientId.Value)));
        }

        /// <summary>
        /// The registration packages of the cloud client.
        /// </summary>
        public static void OpenRegistration(int? remoteClientId)
        {
            System.Diagnostics.Process.Start(Url("packages/registration" + (remoteClientId == null ? "" : "?client=" + remoteClientId.Value)));
        }

        /// <summary>
        /// The letters (MIFs, CCNFs) of the program's client in the module's list.
        /// </summary>
        public static void OpenLetterList(int clientId, string module)
        {
            System.Diagnostics.Process.Start(Url("letters?module=" + Uri.EscapeDataString(module) + "&client=" + clientId));
        }

        /// <summary>
        /// The address of the client's photo, named by the hash of its Medicaid number.
        /// </summary>
        public static string ClientPictureUrl(string medicaidHash)
        {
            return Url("pictures/" + medicaidHash + ".jpg");
        }
    }

    public static class LookupFacade
    {
        /// <summary>
        /// The values of a lookup of the cloud service; with a value id, only that value.
        /// </summary>
        public static IEnumerable<LookupValue> GetValues(int lookupHeaderId, int? lookupValueId = null)
        {
            IDbConnection conn = KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection;
            return Rows.Read(conn, "select * from lookup_values where header = @p0 and (@p1 is null or id = @p1)",
                r => new LookupValue { LookupValueId = (int)Rows.Int(r, "id"), LookupHeaderId = lookupHeaderId, Value = Rows.Str(r, "value"), Abbreviation = Rows.Str(r, "abbreviation"), Sort = Rows.Int(r, "sort") ?? 0 },
                lookupHeaderId, lookupValueId);
        }
    }
}

namespace KDC.Persistence.Billing
{
    public static class LockInProviderFacade
    {
        static LockInProvider Make(IDataRecord r)
        {
            return new LockInProvider { LockInProviderId = (int)Rows.Int(r, "id"), ShortName = Rows.Str(r, "shortname"), Name = Rows.Str(r, "name"), DbId = Rows.Int(r, "dbid") };
        }

        /// <summary>
        /// The cloud program with that id; null for none or an unknown id.
        /// </summary>
        public static LockInProvider Get(int? lockInProviderId)
        {
            if (lockInProviderId == null) return null;
            IDbConnection conn = KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection;
            return Rows.Read(conn, "select * from lockin_providers where id = @p0",
                Make,
                lockInProviderId.Value).FirstOrDefault();
        }

        /// <summary>
        /// Every cloud program, by short name.
        /// </summary>
        public static List<LockInProvider> All
        {
            get
            {
                return Rows.Read(KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection, "select * from lockin_providers order by shortname",
                    Make);
            }
        }
    }
}

namespace KDC.Persistence.Common
{
    public static class ClientICD10Service
    {
        /// <summary>
        /// The codes of a diagnosis set in their order; with names, each named from the cloud's
        /// ICD-10 list. No codes for a null or empty set.
        /// </summary>
        public static ClientICD10[] FromString(string icd, bool withNames)
        {
            List<ClientICD10> codes = (icd ?? "").Split(',', ';').Select(x => x.Trim()).Where(x => x != "")
                .Select(x => new ClientICD10 { PointCode = x, Name = "" }).ToList();
            if (withNames && codes.Count > 0)
            {
                IDbConnection conn = KDC.Persistence.Facade.Common.ApplicationService.Current.CloudConnection;
                foreach (ClientICD10 c in codes)
                    c.Name = Rows.Read(conn, "select name from icd10_codes where code = @p0", r => Rows.Str(r, "name"), c.PointCode).FirstOrDefault() ?? "";
            }
            return codes.ToArray();
        }
    }
}

namespace KDC.Persistence.Facade.LocalCloud
{
    public static class BCS
    {
        /// <summary>
        /// Every client column; callers add their own where and order by.
        /// </summary>
        public const string SelectClientsQuery = "select * from clients";
    }
}

// EmployeeForm imports it; nothing of it is used.
namespace KDC.Persistence.Facade.Technical
{
}

// MonthlyReport imports them; nothing of them is used.
namespace KDC.Persistence.SqlExceptions
{
}

namespace KDC.Persistence.SqlQueries
{
}

namespace KDC.Persistence.SqlConnections
{
}

namespace KDC.Persistence.Facade.Internal.Sql.Queries.Billing
{
}
