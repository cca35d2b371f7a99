namespace AlviZo.Application.SRM
{
    /// <summary>
    /// Calls to the OA REST interface (token, process start, affair cancel).
    /// </summary>
    public static class CertifiCationApp
    {
        //Post请求: body as JSON (UTF-8), returns the response text
        public static string HttpPost(string url, string body)
        {
            return RFQManagerApp.HttpPost(url, body);
        }
    }
}
