// Stand-in for the product's sign-in service, which is not rebuilt here: /Login takes the operator's fields
// as they are sent and keeps them in the session, where OperatorProvider reads them. It checks no password.
using System.Web;
using AlviZo.Code;
using Newtonsoft.Json;

namespace AlviZo.Web
{
    public static class SignInStandIn
    {
        public static void SignIn(HttpContext context)
        {
            HttpRequest request = context.Request;
            OperatorModel operatorModel = new OperatorModel
            {
                UserId = request["UserId"],
                UserCode = request["UserCode"],
                UserName = request["UserName"],
                Location = request["Location"],
                RoleEnCode = request["RoleEnCode"],
                RoleFullName = request["RoleFullName"],
                VenCode = request["VenCode"]
            };
            OperatorProvider.Provider.AddCurrent(operatorModel);
            context.Response.Write(JsonConvert.SerializeObject(operatorModel));
        }
    }
}
