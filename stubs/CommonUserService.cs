// Stand-in for the agency's sign-in service, which is not rebuilt: the signed-in user is the one
// App.config names in its settings UserId, UserName and Roles (a comma-separated list).
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

public class CommonUser
{
    public int UserId { get; set; }
    public string Name { get; set; }
    public List<string> Roles = new List<string>();

    /// <summary>
    /// The user as the cloud service knows it: the same user here.
    /// </summary>
    public CommonUser RemoteUser { get { return this; } }

    public IEnumerable<string> GetRoles()
    {
        return Roles;
    }
}

namespace KDC.Persistence.Facade.Common
{
    public static class CommonUserService
    {
        private static CommonUser current_ = null;

        public static CommonUser Current
        {
            get
            {
                if (current_ == null)
                {
                    current_ = new CommonUser
                    {
                        UserId = int.Parse(ConfigurationManager.AppSettings["UserId"] ?? "0"),
                        Name = ConfigurationManager.AppSettings["UserName"] ?? "",
                        Roles = (ConfigurationManager.AppSettings["Roles"] ?? "").Split(',').Select(r => r.Trim()).Where(r => r != "").ToList(),
                    };
                }
                return current_;
            }
        }
    }
}
