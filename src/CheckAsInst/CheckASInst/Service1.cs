/*
 * Runs as a Windows service that, once started, checks every 60 seconds whether a process named
 * AsInst, AsFacCtrl or SERROR is running, and appends each outcome to a text log. OnStart writes a
 * start line and sets up a timer whose handler does the check. Finding any one of the three
 * processes stops and disposes the timer, so no further checks happen. Finding none schedules a
 * system restart in 10 seconds and leaves the timer running. All three methods append to the same
 * log file.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;
using System.IO;

namespace CheckASInst
{
    public partial class Service1 : ServiceBase
    {
        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared log file; File.AppendText creates it if missing, otherwise appends, and each
        /// write opens and closes it.
        /// </summary>
        string path = @"c:\windows\CheckASInst_log.txt";

        protected override void OnStart(string[] args)
        {
            using (StreamWriter sw = File.AppendText(path))
            {
                sw.WriteLine(DateTime.Now.ToString() + " : Start the Service....");
            }

            // The timer is a local captured by the handler below, so only that handler can stop
            // it; no field keeps a reference.
            System.Timers.Timer MyTimer = new System.Timers.Timer();
            MyTimer.Elapsed += (sender, e) =>
            {
                // Used only to read ServiceName and Status for log lines.
                ServiceController sc = new ServiceController("CheckASinst");
                Process[] AsInstProcesses = Process.GetProcessesByName("AsInst");
                Process[] AsFacCtrlProcesses = Process.GetProcessesByName("AsFacCtrl");
                Process[] SerrorProcesses = Process.GetProcessesByName("SERROR");

                using (StreamWriter sw = File.AppendText(path))
                {
                    // Checks are ordered: AsInst takes precedence over AsFacCtrl, which takes
                    // precedence over SERROR. Only the first process in the matching array is
                    // logged.
                    if (AsInstProcesses.Length != 0)
                    {
                        sw.WriteLine(DateTime.Now.ToString() + " : Found ID_" + AsInstProcesses[0].Id + "," + AsInstProcesses[0].ProcessName + ". Do nothing");
                        // Stopping and disposing ends all later checks for this run; the using
                        // block still finishes writing the log lines that follow.
                        MyTimer.Stop();
                        MyTimer.Dispose();
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service timer." + sc.ServiceName + "_" + sc.Status);
                        sw.WriteLine(DateTime.Now.ToString() + "Service status ==> " + sc.Status);
                    }
                    else if (AsFacCtrlProcesses.Length != 0)
                    {
                        sw.WriteLine(DateTime.Now.ToString() + " : Found ID_" + AsFacCtrlProcesses[0].Id + "," + AsFacCtrlProcesses[0].ProcessName + ". Do nothing");
                        MyTimer.Stop();
                        MyTimer.Dispose();
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service.");
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service timer." + sc.ServiceName + "_" + sc.Status);
                        sw.WriteLine(DateTime.Now.ToString() + "Service status ==> " + sc.Status);
                    }
                    else if (SerrorProcesses.Length != 0)
                    {
                        sw.WriteLine(DateTime.Now.ToString() + " : Found ID_" + SerrorProcesses[0].Id + "," + SerrorProcesses[0].ProcessName + ". found SERROR ,Stop!");
                        MyTimer.Stop();
                        MyTimer.Dispose();
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service.");
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service timer." + sc.ServiceName + "_" + sc.Status);
                        sw.WriteLine(DateTime.Now.ToString() + "Service status ==> " + sc.Status);
                    }
                    else
                    {
                        sw.WriteLine(DateTime.Now.ToString() + ": !!ASInst.exe , AsFaCtrl.exe and SERROR.exe are not found.!!," + sc.Status);
                        // Starts the shutdown tool with a restart after 10 seconds. The timer is
                        // not stopped here, so the handler fires again if the machine is still up
                        // one interval later.
                        Process.Start("shutdown", "-r -t 10");
                        sw.WriteLine(DateTime.Now.ToString() + ": !!Make system restart after 10 sec!!," + sc.Status);
                    }
                }
            };


            // Interval is in milliseconds, so 60000 means 60 s. The first Elapsed comes one
            // interval after Start, so the first check runs a minute after the service starts.
            MyTimer.Interval = 60000;  //run every 60 sec
            MyTimer.Start();
        }


        /// <summary>
        /// Only logs; it cannot reach the timer, which is local to OnStart.
        /// </summary>
        protected override void OnStop()
        {
            using (StreamWriter sw = File.AppendText(path))
            {
                sw.WriteLine(DateTime.Now.ToString() + " :Service stop!");
            }
        }
    }
}
