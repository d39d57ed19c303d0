using System.Configuration;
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
                if (cloud_ == null)
                    cloud_ = new MySqlConnection(ConfigurationManager.ConnectionStrings["Cloud"].ConnectionString);
                if (cloud_.State != ConnectionState.Open)
                {
                    cloud_.Close();
                    cloud_.Open();
                }
                return cloud_;
            }
        }
    }
}
