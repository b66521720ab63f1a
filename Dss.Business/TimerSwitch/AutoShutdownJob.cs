/*
 * Quartz job fired by the one-shot trigger that TimingShutdownAction schedules; it only hands off
 * to TimingShutdownAction.ShutDown.
 */
using Quartz;
using System.Threading.Tasks;

namespace Dss.Business.TimerSwitch
{
    public class AutoShutdownJob : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            return TimingShutdownAction.ShutDown();
        }
    }
}
