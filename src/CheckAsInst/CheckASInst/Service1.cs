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

        string path = @"c:\windows\CheckASInst_log.txt";

        protected override void OnStart(string[] args)
        {
            using (StreamWriter sw = File.AppendText(path))
            {
                sw.WriteLine(DateTime.Now.ToString() + " : Start the Service....");
            }

            System.Timers.Timer MyTimer = new System.Timers.Timer();
            MyTimer.Elapsed += (sender, e) =>
            {
                ServiceController sc = new ServiceController("CheckASinst");
                Process[] MyProcess = Process.GetProcessesByName("AsInst");
                Process[] MyProcess1 = Process.GetProcessesByName("AsFacCtrl");
                Process[] MyProcess2 = Process.GetProcessesByName("SERROR");

                using (StreamWriter sw = File.AppendText(path))
                {
                    if (MyProcess.Length != 0)
                    {
                        sw.WriteLine(DateTime.Now.ToString() + " : Found ID_" + MyProcess[0].Id + "," + MyProcess[0].ProcessName + ". Do nothing");
                        MyTimer.Stop();
                        MyTimer.Dispose();
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service timer." + sc.ServiceName + "_" + sc.Status);
                        sw.WriteLine(DateTime.Now.ToString() + "Service status ==> " + sc.Status);
                    }
                    else if (MyProcess1.Length != 0)
                    {
                        sw.WriteLine(DateTime.Now.ToString() + " : Found ID_" + MyProcess1[0].Id + "," + MyProcess1[0].ProcessName + ". Do nothing");
                        MyTimer.Stop();
                        MyTimer.Dispose();
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service.");
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service timer." + sc.ServiceName + "_" + sc.Status);
                        sw.WriteLine(DateTime.Now.ToString() + "Service status ==> " + sc.Status);
                    }
                    else if (MyProcess2.Length != 0)
                    {
                        sw.WriteLine(DateTime.Now.ToString() + " : Found ID_" + MyProcess2[0].Id + "," + MyProcess2[0].ProcessName + ". found SERROR ,Stop!");
                        MyTimer.Stop();
                        MyTimer.Dispose();
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service.");
                        sw.WriteLine(DateTime.Now.ToString() + ": Stop the service timer." + sc.ServiceName + "_" + sc.Status);
                        sw.WriteLine(DateTime.Now.ToString() + "Service status ==> " + sc.Status);
                    }
                    else
                    {
                        sw.WriteLine(DateTime.Now.ToString() + ": !!ASInst.exe , AsFaCtrl.exe and SERROR.exe are not found.!!," + sc.Status);
                        System.Diagnostics.Process.Start("shutdown", "-r -t 10");
                        sw.WriteLine(DateTime.Now.ToString() + ": !!Make system restart after 10 sec!!," + sc.Status);
                    }
                }
            };


            MyTimer.Interval = 60000;  //run every 60 sec
            MyTimer.Start();
        }


        protected override void OnStop()
        {
            using (StreamWriter sw = File.AppendText(path))
            {
                sw.WriteLine(DateTime.Now.ToString() + " :Service stop!");
            }
        }
    }
}
