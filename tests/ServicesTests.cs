using System.Diagnostics;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    // The "start a program" task of the tasks manager (SyneTro.Process): waiting for the program,
    // and the watchdog that kills a program that stays idle when it may not sleep.
    public class StartProgramTests
    {
        [Fact]
        public void Start_with_wait_returns_once_the_program_has_ended()
        {
            var program = new SyneTro.Process { FilePath = "/bin/sleep", Parameters = "1", IsWait = true };
            var start = Task.Run(() => program.Start());

            Assert.True(start.Wait(15000), "Start still waits after the program ended");
            Assert.True(start.Result);
            Assert.Equal(SyneTro.eProcessState.Stopped, program.State);
        }

        [Fact]
        public void An_idle_program_is_killed_and_a_busy_one_is_left_running()
        {
            var idle = new SyneTro.Process { FilePath = "/bin/sleep", Parameters = "30", IsWait = true, IsAllowToSleep = false, TimeOutOfSleeping = 1500 };
            var watch = Stopwatch.StartNew();
            Assert.True(idle.Start());
            Assert.Equal(SyneTro.eProcessState.Stopped, idle.State);
            Assert.True(watch.ElapsedMilliseconds < 15000);

            // busy for longer than the sleeping timeout; Start gives the thread back after TimeOut
            var busy = new SyneTro.Process { FilePath = "/bin/sh", Parameters = "-c \"while :; do :; done\"", IsWait = true, TimeOut = 3000, IsAllowToSleep = false, TimeOutOfSleeping = 1500 };
            try
            {
                Assert.True(busy.Start());
                Assert.Equal(SyneTro.eProcessState.Running, busy.State);
                Assert.True(busy.GetCpuUsage() > 0);
            }
            finally
            {
                busy.Stop();
            }
        }
    }
}
