using System.Web;

namespace AlviZo.Code
{
    /// <summary>
    /// The signed-in operator, kept in the web session.
    /// </summary>
    public class OperatorProvider
    {
        private const string SessionKey = "AlviZo_Operator";

        public static OperatorProvider Provider
        {
            get { return new OperatorProvider(); }
        }

        /// <summary>the operator of this session, null when no one is signed in</summary>
        public OperatorModel GetCurrent()
        {
            HttpContext context = HttpContext.Current;
            return context == null || context.Session == null ? null : context.Session[SessionKey] as OperatorModel;
        }

        public void AddCurrent(OperatorModel operatorModel)
        {
            HttpContext.Current.Session[SessionKey] = operatorModel;
        }
    }

    public class OperatorModel
    {
        public string UserId { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
        /// <summary>work point codes, comma-terminated ("1001,")</summary>
        public string Location { get; set; }
        public string RoleEnCode { get; set; }
        public string RoleFullName { get; set; }
        public string VenCode { get; set; }
    }
}
