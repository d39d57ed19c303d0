using System.Data;
using MySqlConnector;

namespace KDC.Persistence.Facade.Common
{
    /// <summary>
    /// The program's connection to the agency's cloud service (App.config's Cloud), opened on
    /// first use and again when it has closed.
    /// </summary>
    public class ApplicationService
    {
        public static ApplicationService Current { get; } = new ApplicationService();

        private MySqlConnection cloud_ = null;

        public IDbConnection CloudConnection
        {
            get
            {
                return cloud_ = DBUtils.Opened(cloud_, "Cloud");
            }
        }
    }
}
