using System.ServiceProcess;
using System.Configuration.Install;

namespace TimecheckDataProcess
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new TimeCheckDataProcessService() 
			};
            // ServiceBase.Run blocks until the services stop. It only works when the Service
            // Control Manager starts the process, not when it is run from a console.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
