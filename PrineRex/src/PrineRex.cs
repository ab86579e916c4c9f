/*
 * Restarts the named Windows service: Main stops it if it is running and stoppable, waits five
 * seconds, then starts it once it reports Stopped. Any exception from either step is written to
 * the event log, using the service name as the source, and the process then ends.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics;

namespace PrineRex
{
    class PrineRex
    {
        private const string NAS_SERVICE_NAME = "LTA_NAS_Service";

        static void Main(string[] args)
        {
            PrineRex aPrineRex = new PrineRex();
			
			try
            {
                aPrineRex.StopService(NAS_SERVICE_NAME);
                // The pause gives the stop request time to take effect, and StartService then
                // waits up to 30 seconds more for Stopped.
                Thread.Sleep(5000);
                aPrineRex.StartService(NAS_SERVICE_NAME);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry(NAS_SERVICE_NAME, ex.Message + Environment.NewLine + ex.StackTrace,
                   EventLogEntryType.Error);
            }
        }

        private void StopService(string pstrServiceName)
        {
            ServiceController myServiceController = new ServiceController(pstrServiceName);
            myServiceController.Refresh();
            // A service that is stopped, paused or not stoppable is left alone, and Stop only
            // sends the request without waiting for it.
            if (myServiceController.CanStop && myServiceController.Status.Equals(ServiceControllerStatus.Running))
            {
                myServiceController.Stop();
            }            
        }

        private void StartService(string pstrServiceName)
        {
            ServiceController myServiceController = new ServiceController(pstrServiceName);
            myServiceController.Refresh();
            // A service that does not reach Stopped within 30 seconds (for example, it was not
            // stoppable) makes WaitForStatus throw, so the tool ends with the error logged.
            myServiceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            if (myServiceController.Status.Equals(ServiceControllerStatus.Stopped))
            {
                myServiceController.Start();
            }
        }
    }
}
