/*
 * GET to /v2/progress that sends only the three common fields.
 */
using Cvte.Net.Http;

namespace UpdateService
{
    [Request(PathAbsolute = "/v2/progress", Method = RequestMethods.Get)]
    public class ProgressRequest : CommonRequest
    {
    }
}
