/*
 * Routes each request it receives by URL to a public method in the application assembly, found by
 * reflection. It binds the method's arguments from the request's fields and writes the result as
 * JSON. /Login is handled before the sign-in check. Every other path needs a signed-in operator,
 * then a type and method matching the path, then an overload whose parameters the request can
 * fill. A paged method's result is wrapped together with its grid values. Failures are answered as
 * JSON with status 401, 404, 400 or 500.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using AlviZo.Code;
using Newtonsoft.Json;

// log4net reads its settings (the <log4net> section of Web.config) when the first logger is made.
[assembly: log4net.Config.XmlConfigurator]

namespace AlviZo.Web
{
    /// <summary>
    /// The start of the web application: /{Area}/{Class}/{Method} calls AlviZo.Application.{Area}.{Class}.{Method},
    /// /{Class}/{Method} one in AlviZo.Application, with each parameter taken from the request value of its name,
    /// and answers the result as JSON.
    /// </summary>
    public class ServiceHandler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Only types in the assembly that contains DbLogType can be reached; DbLogType just
        /// anchors the lookup.
        /// </summary>
        private static readonly Assembly Application = typeof(AlviZo.Application.DbLogType).Assembly;

        public bool IsReusable
        {
            // The handler keeps no per-request fields, so one instance can serve many requests.
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            // "/ALLARIX/ASNManageApp/GetGridJson" becomes ALLARIX, ASNManageApp and GetGridJson.
            string[] parts = context.Request.Path.Trim('/').Split('/');
            if (parts.Length == 1 && parts[0].Equals("Login", StringComparison.OrdinalIgnoreCase))
            {
                SignInStandIn.SignIn(context);
                return;
            }
            if (OperatorProvider.Provider.GetCurrent() == null)
            {
                Answer(context, 401, new { error = "Unauthorized", message = "No one is signed in." });
                return;
            }
            // Two or three segments form the type name, for example
            // AlviZo.Application.ALLARIX.ASNManageApp. The lookup ignores case and returns null
            // instead of throwing, and any other segment count finds no type.
            Type type = parts.Length == 2 || parts.Length == 3
                ? Application.GetType("AlviZo.Application." + string.Join(".", parts, 0, parts.Length - 1), false, true) : null;
            // DeclaredOnly skips inherited members, and IsSpecialName drops property accessors and
            // operators; several overloads of the name may remain.
            MethodInfo[] methods = type == null ? new MethodInfo[0]
                : type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name.Equals(parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase) && !m.IsSpecialName).ToArray();
            if (methods.Length == 0)
            {
                Answer(context, 404, new { error = "NotFound", message = "No job at " + context.Request.Path });
                return;
            }
            // Among overloads whose every parameter is supplied, the one with the most parameters
            // actually sent wins, then the one with the longest list. For example, with only a
            // sent, F(a, b = 1) beats F(a).
            MethodInfo method = methods.Where(m => m.GetParameters().All(p => Supplied(context, p)))
                .OrderByDescending(m => m.GetParameters().Count(p => Sent(context, p)))
                .ThenByDescending(m => m.GetParameters().Length).FirstOrDefault();
            if (method == null)
            {
                // Only the first overload's missing parameters are reported.
                string missing = string.Join(", ", methods[0].GetParameters().Where(p => !Supplied(context, p)).Select(p => p.Name));
                Answer(context, 400, new { error = "BadRequest", message = "Missing parameters: " + missing });
                return;
            }
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                // Binding runs inside the try, so an unparsable number or malformed JSON gives a
                // 500, not a 400.
                object[] args = parameters.Select(p => Bind(context, p)).ToArray();
                // Instance methods get a fresh object for each call through the parameterless
                // constructor.
                object result = method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), args);
                int paged = Array.FindIndex(parameters, p => (p.ParameterType.GetElementType() ?? p.ParameterType) == typeof(Pagination));
                if (paged >= 0)
                {
                    Pagination pagination = (Pagination)args[paged];
                    result = new { rows = result, total = pagination.total, page = pagination.page, records = pagination.records };
                }
                Answer(context, 200, result is DataRow ? ToDictionary((DataRow)result) : result);
            }
            catch (Exception ex)
            {
                // Invoke wraps the method's exception in TargetInvocationException; unwrapping it
                // reports the method's own exception type and message.
                Exception error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Answer(context, 500, new { error = error.GetType().FullName, message = error.Message });
            }
        }

        private static bool Supplied(HttpContext context, ParameterInfo p)
        {
            return Sent(context, p) || p.HasDefaultValue || (p.ParameterType.GetElementType() ?? p.ParameterType) == typeof(Pagination);
        }

        /// <summary>whether the request carries the parameter's value</summary>
        private static bool Sent(HttpContext context, ParameterInfo p)
        {
            if ((p.ParameterType.GetElementType() ?? p.ParameterType) == typeof(Pagination))
            {
                // Either rows or page marks the grid as sent. Without them, Supplied still accepts
                // the parameter and Bind gives rows and page 0.
                return context.Request["rows"] != null || context.Request["page"] != null;
            }
            if (p.Name.Equals("savePath", StringComparison.OrdinalIgnoreCase))
            {
                // A parameter named savePath is filled from the first uploaded file rather than
                // from a field.
                return context.Request.Files.Count > 0;
            }
            return context.Request[p.Name] != null;
        }

        private static object Bind(HttpContext context, ParameterInfo p)
        {
            Type type = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
            if (type == typeof(Pagination))
            {
                return new Pagination
                {
                    rows = ToInt(context.Request["rows"]),
                    page = ToInt(context.Request["page"]),
                    sidx = context.Request["sidx"],
                    sord = context.Request["sord"]
                };
            }
            if (p.Name.Equals("savePath", StringComparison.OrdinalIgnoreCase))
            {
                return SaveFile(context);
            }
            string value = context.Request[p.Name];
            if (value == null)
            {
                return p.HasDefaultValue ? p.DefaultValue : null;
            }
            if (type == typeof(string))
            {
                return value;
            }
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (plain.IsPrimitive || plain == typeof(decimal) || plain == typeof(DateTime))
            {
                // An empty value gives null for a nullable type but throws for a non-nullable one.
                // Parsing is culture-invariant, so 1.5 means one and a half, and a bool takes true
                // or false, not 1.
                return value.Length == 0 && plain != type ? null : Convert.ChangeType(value, plain, CultureInfo.InvariantCulture);
            }
            // Objects, arrays, enums and other non-primitive types are parsed from JSON text, as
            // with queryJson.
            return JsonConvert.DeserializeObject(value, type);
        }

        /// <summary>saves the posted file under the web root's File folder and gives its server path</summary>
        private static string SaveFile(HttpContext context)
        {
            HttpPostedFile file = context.Request.Files[0];
            string folder = Path.Combine(context.Request.PhysicalApplicationPath, "File");
            Directory.CreateDirectory(folder);
            // Path.GetFileName drops any client directory, so only the name part is used under the
            // File folder.
            string path = Path.Combine(folder, Path.GetFileName(file.FileName));
            file.SaveAs(path);
            return path;
        }

        private static int ToInt(string value)
        {
            int number;
            // Missing or non-numeric text gives 0.
            return int.TryParse(value, out number) ? number : 0;
        }

        private static Dictionary<string, object> ToDictionary(DataRow row)
        {
            return row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c]);
        }

        private static void Answer(HttpContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            context.Response.Write(JsonConvert.SerializeObject(body));
        }
    }
}
