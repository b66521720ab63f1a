/*
 * Envelope returned by GetUpdateInfoAsync, with DataResponse as Data.
 */
namespace UpdateService
{
    public class UpdateResponse : CommonResponse<DataResponse>
    {
    }
}
