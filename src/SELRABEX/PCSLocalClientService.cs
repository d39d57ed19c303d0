using System.Data;

namespace PCS
{
    /// <summary>
    /// This program's side of a client's link to the cloud: the remote id is saved on the client,
    /// with its history row.
    /// </summary>
    public class PCSLocalClientService : KDC.Persistence.Facade.Cloud.Common.ILocalClientService
    {
        public bool SetRemoteId(Client client, int remoteId, out string error)
        {
            error = "";
            IDbConnection conn = DBUtils.OpenConnection;
            IDbTransaction tran = DBUtils.BeginTransaction(conn);
            if (client.UpdateMember(conn, tran, "remoteId", remoteId, ref error))
            {
                tran.Commit();
                return true;
            }
            tran.Rollback();
            return false;
        }
    }
}
