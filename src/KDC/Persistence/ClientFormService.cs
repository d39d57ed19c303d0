using System.Data;
using KDC.DomainModel.Cloud.Common;
using KDC.Persistence.Facade.Cloud.Common;

namespace KDC.Persistence.Forms.Cloud.Common
{
    /// <summary>
    /// The client form's members that the cloud service answers: General.Id and General.Name, the
    /// cloud client the client is linked to ("" when it is not), and the button Registration,
    /// which opens the client's registration packages in the portal.
    /// </summary>
    public static class ClientFormService
    {
        /// <summary>
        /// True when the member is the cloud's, with its value set.
        /// </summary>
        public static bool GetValue(global::Client client, string member, ref object value)
        {
            if (!member.StartsWith("General.") || member.StartsWith("General.Edit")) return false;
            RemoteClient remote = RemoteClientFacade.Get(client.RemoteId);
            if (member == "General.Id")
                value = remote == null ? "" : remote.ClientId.ToString();
            else if (member == "General.Name")
                value = remote == null ? "" : remote.LastName + ", " + remote.FirstName;
            else
                value = "";
            return true;
        }

        /// <summary>
        /// The members to show again after the cloud's own button; null for a member that is not
        /// the cloud's.
        /// </summary>
        public static string[] ClickButton(global::Client client, string member, IDbConnection conn)
        {
            if (member != "Registration") return null;
            RemoteUserFacade.OpenRegistration(client.RemoteId);
            return new string[0];
        }
    }
}
