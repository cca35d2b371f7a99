using System.Data;
using System.Web;
using System.Web.SessionState;

namespace AlviZo.Code
{
    /// <summary>
    /// A DataTable kept in the web session, so that each signed-in user holds their own rows.
    /// </summary>
    public static class SessionTable
    {
        public static DataTable Get(string name)
        {
            HttpSessionState session = HttpContext.Current.Session;
            if (!(session[name] is DataTable))
            {
                session[name] = new DataTable();
            }
            return (DataTable)session[name];
        }
    }
}
