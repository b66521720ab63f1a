/*
 * Envelope for progress replies, with ProgressDataResponse as Data.
 */
namespace UpdateService
{
    public class ProgressResponse : CommonResponse<ProgressDataResponse>
    {
    }
}
