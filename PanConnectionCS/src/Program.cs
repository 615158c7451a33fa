using System;

namespace PanConnectionCS
{
    /// <summary>
    /// The start: PanConnectionCS.exe &lt;device name&gt; connects the device's network, or
    /// disconnects it when it is connected. The exit code is the run's RC.
    /// </summary>
    internal class Program
    {
        public static int Main(string[] args)
        {
            Logger.Init();
            Logger.ActivateLogFile();
            if (args.Length != 1 || String.IsNullOrEmpty(args[0]))
            {
                Console.WriteLine("Usage: PanConnectionCS.exe <device name>");
                return (int)RC.ERROR_WRONG_ARGUMENTS;
            }

            RC rc;
            try
            {
                rc = PanUIAutomation.Run(new Settings { DeviceName = args[0] }, new Timeout());
            }
            catch (PanAutomationException exception)
            {
                rc = exception.RC;
            }
            Logger.Log("result: " + rc + " (" + (int)rc + ")");
            return (int)rc;
        }
    }
}
