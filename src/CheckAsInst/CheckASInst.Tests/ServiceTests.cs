using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace CheckASInst.Tests
{
    // Runs the built service under mono-service as a user does; one class, so no two tests run at once.
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Six levels up from the test binaries' folder; used to find the built exe and the stubs
        /// folder.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../.."));
        /// <summary>
        /// Exists only while the service runs and holds the process id that StopService kills.
        /// </summary>
        static readonly string LockFile = Path.Combine(Path.GetTempPath(), "CheckASInst.exe.lock");
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        readonly List<Process> watched = new List<Process>();

        string ReadFile(string name)
        {
            string file = Path.Combine(dir, name);
            // A missing file reads as empty, so callers can poll for it or assert that nothing was
            // written.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// On Unix this Windows path is not rooted, so Path.Combine makes it one oddly named file
        /// inside dir.
        /// </summary>
        string Log => ReadFile(@"c:\windows\CheckASInst_log.txt");

        static void WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 200 ms and fails the test once the deadline passes.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(200);
            }
        }

        int StartWatched(string name)
        {
            string copy = Path.Combine(dir, name);
            // The copy's file name is the process name the service sees; "300" keeps it alive for
            // five minutes.
            File.Copy("/bin/sleep", copy);
            watched.Add(Process.Start(copy, "300"));
            return watched[watched.Count - 1].Id;
        }

        void StartService()
        {
            var start = new ProcessStartInfo("mono-service", "-d:" + dir + " " + Root + "/src/CheckAsInst/CheckASInst/bin/Debug/net48/CheckASInst.exe");
            // Commands in the stubs folder take precedence over system ones, so the service's
            // restart request is recorded in shutdown_calls.txt in dir.
            start.Environment["PATH"] = Root + "/stubs:" + start.Environment["PATH"];
            // mono-service returns once the service is launched, so readiness is judged by the
            // lock file and the start line.
            Process.Start(start).WaitForExit();
            WaitFor(() => File.Exists(LockFile) && Log.Contains("Start the Service...."), 30);
        }

        void StopService()
        {
            // kill sends SIGTERM; the wait ends when mono-service removes the lock file.
            Process.Start("kill", File.ReadAllText(LockFile).Trim()).WaitForExit();
            WaitFor(() => !File.Exists(LockFile), 30);
        }

        public void Dispose()
        {
            // Stops a service left running by a test that failed before stopping it.
            if (File.Exists(LockFile))
            {
                StopService();
            }
            foreach (Process program in watched)
            {
                program.Kill();
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StartAndStopAreLogged()
        {
            StartService();
            StopService();
            WaitFor(() => Log.Contains("Service stop!"), 10);
        }

        [Fact]
        public void RunningAsInstIsFoundAndNothingRestarts()
        {
            int id = StartWatched("AsInst");
            StartService();
            WaitFor(() => Log.Contains("Service status ==>"), 90);
            Assert.Contains("Found ID_" + id + ",AsInst. Do nothing", Log);
            Assert.Contains("Stop the service timer.CheckASinst_Running", Log);
            Assert.Equal("", ReadFile("shutdown_calls.txt"));
        }

        [Fact]
        public void AsFacCtrlIsCheckedBeforeSerror()
        {
            int id = StartWatched("AsFacCtrl");
            StartWatched("SERROR");
            StartService();
            WaitFor(() => Log.Contains("Service status ==>"), 90);
            Assert.Contains("Found ID_" + id + ",AsFacCtrl. Do nothing", Log);
            // Finding AsFacCtrl first means SERROR is never stopped.
            Assert.DoesNotContain("SERROR ,Stop!", Log);
        }

        [Fact]
        public void NoneRunningRestartsTheMachine()
        {
            StartService();
            WaitFor(() => ReadFile("shutdown_calls.txt") != "", 90);
            Assert.Equal("-r -t 10\n", ReadFile("shutdown_calls.txt"));
            WaitFor(() => Log.Contains("Make system restart after 10 sec"), 10);
            Assert.Contains("ASInst.exe , AsFaCtrl.exe and SERROR.exe are not found", Log);
        }
    }
}
