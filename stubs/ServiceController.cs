// Stand-in for the Windows service manager behind System.ServiceProcess.ServiceController,
// which Mono does not have on Linux: a service runs while mono-service holds its lock file
// (the exe's file name plus ".lock") in the temp folder, and mono-service deletes it on stop.
using System.IO;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                foreach (string lockFile in Directory.GetFiles(Path.GetTempPath()))
                {
                    if (string.Equals(Path.GetFileName(lockFile), ServiceName + ".exe.lock", StringComparison.OrdinalIgnoreCase))
                    {
                        return ServiceControllerStatus.Running;
                    }
                }
                // An unknown service gives Stopped here, unlike .NET, which throws.
                return ServiceControllerStatus.Stopped;
            }
        }
    }
}
