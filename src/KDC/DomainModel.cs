using System;
using System.Collections.Generic;

namespace KDC.DomainModel
{
    /// <summary>
    /// A medication profile of a cloud client (ClientId is the client's remote id).
    /// </summary>
    public class ClientMedication
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public DateTime Date { get; set; }
        public List<ClientMedicationLine> Lines { get; set; } = new List<ClientMedicationLine>();
    }

    public class ClientMedicationLine
    {
        public string Name { get; set; }
        public string Dose { get; set; }
        public string Route { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// A diagnosis set of a cloud client from StartDate: ICD-10 codes separated by commas.
    /// </summary>
    public class ClientICD
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public DateTime StartDate { get; set; }
        public string ICD { get; set; }
    }

    /// <summary>
    /// The program (lock-in provider) a cloud client is assigned to from Date.
    /// </summary>
    public class ClientLockInProvider
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public DateTime Date { get; set; }
        public int? LockInProviderId { get; set; }
    }
}

namespace KDC.DomainModel.Common
{
    /// <summary>
    /// A prior authorization of a client; the program only carries it.
    /// </summary>
    public class ClientPA
    {
    }

    /// <summary>
    /// A client's Medicaid eligibility; the program only carries it.
    /// </summary>
    public class EligibilityStatus
    {
    }

    /// <summary>
    /// One ICD-10 code with its name.
    /// </summary>
    public class ClientICD10
    {
        public string PointCode { get; set; }
        public string Name { get; set; }

        public string FullName
        {
            get { return string.IsNullOrEmpty(Name) ? PointCode : PointCode + " - " + Name; }
        }
    }
}

namespace KDC.DomainModel.Billing
{
    public enum MedicaidProviderType
    {
        ProviderTypeSELRABEX = 0,
        ProviderTypeRN = 1,
        Hourly = 2,
        Certificated = 3,
        Authorized = 4,
    }

    /// <summary>
    /// A program of the cloud service; DbId is the program's local provider id.
    /// </summary>
    public class LockInProvider
    {
        public int LockInProviderId { get; set; }
        public string ShortName { get; set; }
        public string Name { get; set; }
        public int? DbId { get; set; }
    }
}

namespace KDC.DomainModel.Cloud.Common
{
    /// <summary>
    /// The unit a client's PCS visits are billed in.
    /// </summary>
    public enum PCSUnitType
    {
        UNIT_15_MIN = 0,
        UNIT_30_MIN = 1,
        Hour = 2,
    }

    public enum LookupHeaderEnum
    {
        Counties = 1,
        Genders = 2,
        Races = 3,
        MaritalStatuses = 4,
    }

    public class LookupValue
    {
        public int LookupValueId { get; set; }
        public int LookupHeaderId { get; set; }
        public string Value { get; set; }
        public string Abbreviation { get; set; }
        public int Sort { get; set; }
    }

    /// <summary>
    /// A client of the program as the cloud services see it.
    /// </summary>
    public interface ILocalClient
    {
        int ClientId { get; }
        int? RemoteId { get; }
        string Medicaid { get; }
        int? SexId { get; }
        int? RaceId { get; }
        int? MaritalId { get; }
        int? HospitalId1 { get; }
        int? HospitalId2 { get; }
        int? DoctorId { get; }
        int? PharmacyId { get; }
    }

    /// <summary>
    /// A client with its legal address, the real one where it lives, and its phones.
    /// </summary>
    public interface ILocalClientWithAddress : ILocalClient
    {
        string LegalAddress { get; }
        string LegalRoom { get; }
        string LegalCity { get; }
        string LegalState { get; }
        string LegalZip { get; }
        int? LegalCountyId { get; }
        string RealAddress { get; }
        string RealRoom { get; }
        string RealCity { get; }
        string RealState { get; }
        string RealZip { get; }
        int? RealCountyId { get; }
        string MapAddress { get; }
        string Phone1 { get; }
        string Phone2 { get; }
    }

    public enum LookupYesNo
    {
        No = 0,
        Yes = 1,
    }

    /// <summary>
    /// A client's address as the services give it; CountyName is the county lookup's value.
    /// </summary>
    public class ClientAddress
    {
        public string Address { get; set; }
        public string Room { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public int? CountyId { get; set; }
        public string CountyName { get; set; }
        public string MapAddress { get; set; }
    }

    public class Hospital
    {
        public int HospitalId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A client of the cloud service, which a local client is linked to by its remote id.
    /// </summary>
    public class RemoteClient
    {
        public int ClientId { get; set; }
        public string Medicaid { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public DateTime? DOB { get; set; }
    }

    /// <summary>
    /// A client's Medicare number and answers on advance directives and a living will (null when
    /// not answered).
    /// </summary>
    public class ClientInsurance
    {
        public string Medicare { get; set; }
        public LookupYesNo? AdvanceDirectives { get; set; }
        public LookupYesNo? LivingWill { get; set; }
    }

    public class Doctor
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string PhoneExt { get; set; }
        public string Fax { get; set; }
        public string FaxExt { get; set; }
        public string UPIN { get; set; }
        public string Address { get; set; }
    }

    public class Pharmacy
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string PhoneExt { get; set; }
        public string Fax { get; set; }
        public string FaxExt { get; set; }
    }

    /// <summary>
    /// One of a client's emergency contacts; a new one is blank.
    /// </summary>
    public class ClientContact
    {
        public string Name { get; set; } = "";
        public string Relation { get; set; } = "";
        public string HomePhone { get; set; } = "";
        public string WorkPhone { get; set; } = "";
        public string Address { get; set; } = "";
        public string City { get; set; } = "";
        public string State { get; set; } = "";
        public string Zip { get; set; } = "";

        public string FullAddress
        {
            get { return string.Format("{0}, {1} {2} {3}", Address, City, State, Zip).Trim(' ', ','); }
        }
    }
}

namespace KDC.Admin
{
    /// <summary>
    /// A client's two phone numbers; either may be null.
    /// </summary>
    public class ClientPhones
    {
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
    }
}

namespace KDC.DomainModel.Cloud.PCS
{
    /// <summary>
    /// The state of a supervisory visit form in the cloud.
    /// </summary>
    public enum SVStatus
    {
        Draft = 2,
        Published = 3,
        Signed = 4,
        Expired = 5,
    }

    /// <summary>
    /// A supervisory visit form of the cloud service; the program only carries it.
    /// </summary>
    public class VSVForm
    {
    }
}

// EmployeeForm imports it; nothing of it is used.
namespace KDC.DomainModel.Technical
{
}

// ClientForm imports it; nothing of it is used.
namespace KDC.Map
{
}

// ClientForm imports it; nothing of it is used.
namespace Transportation.Form
{
}
