/*
 * Reply to the install request; AutoUpdater checks only Success and logs Error and Html when it
 * fails.
 */
namespace UpdateService
{
    public class InstallResponse : CommonResponse<DataResponse>
    {
    }
}
