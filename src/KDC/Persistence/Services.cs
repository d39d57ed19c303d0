using System;
using System.Data;
using System.Linq;
using KDC.DomainModel.Cloud.Common;
using KDC.Persistence.Facade.Cloud.Common;

namespace KDC.Persistence.Facade.Common.Services
{
    public static class SexService
    {
        public static string GetName(ILocalClient client)
        {
            return Lookup.Name(LookupHeaderEnum.Genders, client.SexId);
        }
    }

    public static class RaceService
    {
        public static string GetName(ILocalClient client)
        {
            return Lookup.Name(LookupHeaderEnum.Races, client.RaceId);
        }

        public static string GetAbbreviation(ILocalClient client)
        {
            return client.RaceId == null ? "" : LookupFacade.GetValues((int)LookupHeaderEnum.Races, client.RaceId).FirstOrDefault()?.Abbreviation ?? "";
        }
    }

    public static class MaritalService
    {
        public static string GetName(ILocalClient client)
        {
            return Lookup.Name(LookupHeaderEnum.MaritalStatuses, client.MaritalId);
        }
    }

    static class Lookup
    {
        /// <summary>
        /// The value's name; "" for none or an unknown id.
        /// </summary>
        public static string Name(LookupHeaderEnum header, int? id)
        {
            return id == null ? "" : LookupFacade.GetValues((int)header, id).FirstOrDefault()?.Value ?? "";
        }
    }

    public static class HospitalService
    {
        /// <summary>
        /// The name of the client's first or second hospital; "" for none.
        /// </summary>
        public static string GetName(ILocalClient client, int slot)
        {
            int? id = slot == 1 ? client.HospitalId1 : client.HospitalId2;
            if (id == null) return "";
            return Rows.Read(ApplicationService.Current.CloudConnection, "select name from hospitals where id = @p0", r => Rows.Str(r, "name"), id.Value).FirstOrDefault() ?? "";
        }
    }

    public static class ClientEmergencyRoomService
    {
        /// <summary>
        /// The client's latest emergency room visit as "MM/dd/yyyy hospital: reason"; "" for none.
        /// </summary>
        public static string GetLastInfo(ILocalClient client)
        {
            if (client.RemoteId == null) return "";
            return Rows.Read(ApplicationService.Current.CloudConnection, "select * from client_emergency_rooms where client = @p0 order by date desc limit 1",
                r => DTime.ToMMddyyyy(Convert.ToDateTime(r["date"]), "/") + " " + Rows.Str(r, "hospital") + ": " + Rows.Str(r, "reason"), client.RemoteId.Value).FirstOrDefault() ?? "";
        }
    }

    public static class AllergyService
    {
        /// <summary>
        /// The client's allergies as entered; "" for none.
        /// </summary>
        public static string Get(global::Client client)
        {
            return client.getString("allergies");
        }
    }

    public static class ClientTBTestService
    {
        public static string GetLastInfo(global::Client client)
        {
            return global::Client.TBTest.LastInfo(client.Storage);
        }
    }
}
