// Plays the host's part: loads DemoPinPad, shows its identity and settings, and drives it through
// Initialize, Start, Capture, Stop and Terminate, printing every status and the captured result.
namespace Calbevex.BELVIZA.DCCI.Device.Plugin.PinPad.Example
{
    using Calbevex.BELVIZA.DCCI.Device.Api;
    using Calbevex.BELVIZA.DCCI.Device.Plugin.PinPad.DemoPinPad;

    using System;
    using System.ComponentModel;
    using System.Threading;

    public static class Program
    {
        /// <summary>
        /// Set when the status that ends Start or Stop (Armed, Stopped or Error) arrives.
        /// </summary>
        private static readonly ManualResetEvent StepEnded = new ManualResetEvent(false);

        /// <summary>
        /// Runs on an STA thread: a missing file opens the plug-in's file dialog on this thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            DemoPinPad device = new DemoPinPad();
            if (args.Length > 0)
            {
                device.Filename = args[0];
            }

            Console.WriteLine("Name: " + device.Name);
            Console.WriteLine("Description: " + device.Description);
            Console.WriteLine("PluginVersion: " + device.PluginVersion);
            Console.WriteLine("DeviceVersion: " + device.DeviceVersion);
            Console.WriteLine("DeviceType: " + device.DeviceType);
            foreach (PropertyDescriptor setting in TypeDescriptor.GetProperties(device))
            {
                if (setting.IsBrowsable)
                {
                    Console.WriteLine("Setting {0} [{1}]: {2} = {3}", setting.DisplayName, setting.Category, setting.Description, setting.GetValue(device));
                }
            }

            device.StatusDelegate = PrintStatus;
            device.CapturedResultDelegate = result => Console.WriteLine("Result {0}:{1}{2}", result.TypeElement, Environment.NewLine, result.DataElement);

            device.Initialize(device.Parameters);
            RunStep(device.Start);
            device.Capture(null);
            RunStep(device.Stop);
            device.Terminate();
        }

        /// <summary>
        /// Start and Stop return at once and report on a pool task, so the host waits for the step's last status.
        /// </summary>
        private static void RunStep(Action step)
        {
            StepEnded.Reset();
            step();
            StepEnded.WaitOne(10000);
        }

        private static void PrintStatus(Status status)
        {
            if (status.State == Status.States.Error)
            {
                Console.WriteLine("Status: Error: {0} (code {1})", status.Message, status.Code);
            }
            else
            {
                Console.WriteLine("Status: " + status.State);
            }

            if (status.State == Status.States.Armed || status.State == Status.States.Stopped || status.State == Status.States.Error)
            {
                StepEnded.Set();
            }
        }
    }
}
