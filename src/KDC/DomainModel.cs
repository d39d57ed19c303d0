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
    }

    public interface ILocalClientWithAddress : ILocalClient
    {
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
