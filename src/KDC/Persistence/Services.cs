using System;
using System.Data;
using System.Linq;
using KDC.Admin;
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

    /// <summary>
    /// The client's residence address and phones, from the client's own record.
    /// </summary>
    public static class ClientAddressService
    {
        public static ClientAddress GetReal(ILocalClientWithAddress client)
        {
            return new ClientAddress
            {
                Address = client.RealAddress, Room = client.RealRoom, City = client.RealCity, State = client.RealState, Zip = client.RealZip,
                CountyId = client.RealCountyId, CountyName = Lookup.Name(LookupHeaderEnum.Counties, client.RealCountyId), MapAddress = client.MapAddress
            };
        }

        /// <summary>
        /// The client's legal address.
        /// </summary>
        public static ClientAddress GetLegal(ILocalClientWithAddress client)
        {
            return new ClientAddress
            {
                Address = client.LegalAddress, Room = client.LegalRoom, City = client.LegalCity, State = client.LegalState, Zip = client.LegalZip,
                CountyId = client.LegalCountyId, CountyName = Lookup.Name(LookupHeaderEnum.Counties, client.LegalCountyId)
            };
        }

        public static ClientPhones GetPhones(ILocalClientWithAddress client)
        {
            return new ClientPhones { Phone1 = client.Phone1, Phone2 = client.Phone2 };
        }
    }

    /// <summary>
    /// The client's Medicare number and answers on advance directives and a living will, from the
    /// client's own record.
    /// </summary>
    public static class ClientInsuranceService
    {
        public static ClientInsurance Get(global::Client client)
        {
            return new ClientInsurance
            {
                Medicare = client.getString("Medicare"),
                AdvanceDirectives = (LookupYesNo?)client.getNullInt("AdvanceDirectives"),
                LivingWill = (LookupYesNo?)client.getNullInt("LivingWill")
            };
        }
    }

    public static class DoctorService
    {
        /// <summary>
        /// The client's physician from the cloud's doctors; null for none.
        /// </summary>
        public static Doctor Get(ILocalClient client)
        {
            if (client.DoctorId == null) return null;
            return Rows.Read(ApplicationService.Current.CloudConnection, "select * from doctors where id = @p0", r => new Doctor
            {
                Name = Rows.Str(r, "name"), Phone = Rows.Str(r, "phone"), PhoneExt = Rows.Str(r, "phoneext"), Fax = Rows.Str(r, "fax"),
                FaxExt = Rows.Str(r, "faxext"), UPIN = Rows.Str(r, "upin"), Address = Rows.Str(r, "address")
            }, client.DoctorId.Value).FirstOrDefault();
        }
    }

    public static class PharmacyService
    {
        /// <summary>
        /// The client's pharmacy from the cloud's pharmacies; null for none.
        /// </summary>
        public static Pharmacy Get(ILocalClient client)
        {
            if (client.PharmacyId == null) return null;
            return Rows.Read(ApplicationService.Current.CloudConnection, "select * from pharmacies where id = @p0", r => new Pharmacy
            {
                Name = Rows.Str(r, "name"), Phone = Rows.Str(r, "phone"), PhoneExt = Rows.Str(r, "phoneext"), Fax = Rows.Str(r, "fax"),
                FaxExt = Rows.Str(r, "faxext")
            }, client.PharmacyId.Value).FirstOrDefault();
        }
    }

    public static class NurseService
    {
        /// <summary>
        /// The name of the client's first or second supervising nurse, an employee; "" for none.
        /// </summary>
        public static string GetName(global::Client client, int slot)
        {
            global::Employee e = global::Employee.Get(client.getUInt(slot == 1 ? "Nurse" : "Nurse1"));
            return e == null ? "" : e.FullName;
        }
    }

    public static class ClientContactService
    {
        /// <summary>
        /// The client's first or second emergency contact from the cloud; null for none.
        /// </summary>
        public static ClientContact Get(ILocalClient client, int slot)
        {
            if (client.RemoteId == null) return null;
            return Rows.Read(ApplicationService.Current.CloudConnection, "select * from client_contacts where client = @p0 and slot = @p1", r => new ClientContact
            {
                Name = Rows.Str(r, "name"), Relation = Rows.Str(r, "relation"), HomePhone = Rows.Str(r, "homephone"), WorkPhone = Rows.Str(r, "workphone"),
                Address = Rows.Str(r, "address"), City = Rows.Str(r, "city"), State = Rows.Str(r, "state"), Zip = Rows.Str(r, "zip")
            }, client.RemoteId.Value, slot).FirstOrDefault();
        }
    }
}
