/*
 * Tests DemoPinPad through the calls a host makes, checking the statuses and results it sends back
 * through its delegates. A nested Host collects statuses in a blocking collection, so a test can
 * wait for those reported from another thread, and collects results in a list. Tests whose call
 * opens a form run it through AnswerDialog, which puts the call on an STA thread and answers the
 * first form from that thread's Idle event. Each test builds its own device. One test writes
 * demoPinPad.txt in the working directory, which the device reads when no Filename is set.
 */
namespace Calbevex.BELVIZA.DCCI.Device.Plugin.PinPad.DemoPinPad.Tests
{
    using Calbevex.BELVIZA.DCCI.Device.Api;

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    public class DemoPinPadTests
    {
        /// <summary>
        /// Does the host's part: hands the device its delegates and collects what comes back.
        /// </summary>
        private sealed class Host
        {
            public readonly DemoPinPad Device = new DemoPinPad();
            /// <summary>
            /// A blocking collection because statuses can arrive from a pool task, so Take can wait
            /// for them instead of racing the device.
            /// </summary>
            public readonly BlockingCollection<Status> Statuses = new BlockingCollection<Status>();
            public readonly List<Result> Results = new List<Result>();

            public Host()
            {
                // Method groups are handed in as the delegates, so each status and result lands
                // here in the order it was sent.
                Device.StatusDelegate = Statuses.Add;
                Device.CapturedResultDelegate = Results.Add;
            }

            /// <summary>
            /// Removes the next count statuses in arrival order, waiting up to 5000 ms for each; a
            /// status that never comes fails the test with the message instead of hanging it.
            /// </summary>
            public Status[] Take(int count)
            {
                Status[] taken = new Status[count];
                for (int i = 0; i < count; i++)
                {
                    Assert.True(Statuses.TryTake(out taken[i], 5000), "a status did not arrive");
                }
                return taken;
            }

            public Status.States[] TakeStates(int count)
            {
                return Take(count).Select(s => s.State).ToArray();
            }

            /// <summary>
            /// Brings a new device to Armed; the three states must be the first statuses queued, so
            /// Initialize may report nothing before Initialized.
            /// </summary>
            public void InitializeAndStart()
            {
                Device.Initialize(Device.Parameters);
                Device.Start();
                Assert.Equal(new[] { Status.States.Initialized, Status.States.Arming, Status.States.Armed }, TakeStates(3));
            }
        }

        /// <summary>
        /// Runs the call on an STA thread and answers the first form it opens from the thread's Idle event.
        /// </summary>
        private static void AnswerDialog(Action call, Action<Form> answer)
        {
            // Holds an exception from the call so that it is asserted on the test thread, where it
            // fails this test.
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                EventHandler idle = null;
                // Idle fires once the dialog's modal loop has drained its messages, so the form is
                // already shown; the handler unsubscribes before answering so it answers only once
                // although Idle keeps firing.
                idle = (sender, e) =>
                {
                    if (Application.OpenForms.Count > 0)
                    {
                        Application.Idle -= idle;
                        answer(Application.OpenForms[0]);
                    }
                };
                Application.Idle += idle;
                try
                {
                    call();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            // Forms and the file dialog need a single-threaded apartment; showing a file dialog
            // from an MTA thread throws.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The 30 seconds cover the whole call, dialog included; a dialog left open makes Join
            // time out and the test fail.
            Assert.True(thread.Join(30000), "the dialog was not answered");
            Assert.Null(failure);
        }

        [Fact]
        public void IdentifiesItselfFromTheStringsResource()
        {
            // Typed as the base class so the members are read as the host sees them.
            CMCaptureDevice device = new DemoPinPad();

            Assert.Equal("Pin Pads From File", device.Name);
            Assert.Equal("Used to get Pin pad input", device.Description);
            Assert.Equal(DevType.PinPad, device.DeviceType);
        }

        [Fact]
        public void SettingsCarryLocalizedNamesDescriptionsAndCategory()
        {
            // TypeDescriptor yields the names, categories and descriptions from the properties'
            // attributes, as a property grid would show them.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(new DemoPinPad());
            PropertyDescriptor title = properties["Title"];
            PropertyDescriptor filename = properties["Filename"];

            Assert.Equal("Title", title.DisplayName);
            Assert.Equal("Options", title.Category);
            Assert.Equal("The title of the capture activity (Property: string Title)", title.Description);
            Assert.Equal("Document file", filename.DisplayName);
            Assert.Equal("Options", filename.Category);
            Assert.StartsWith("The file whose text is captured", filename.Description);

            // SR logs a missing string resource to the error output.
            TextWriter errorOutput = Console.Error;
            StringWriter errors = new StringWriter();
            Console.SetError(errors);
            try
            {
                // SR is internal, so it is reached by reflection, and the target is null because
                // GetString is static.
                typeof(DemoPinPad).Assembly.GetType("Calbevex.BELVIZA.Utilities.SR").GetMethod("GetString").Invoke(null, new object[] { "NoSuchString" });
            }
            finally
            {
                // Restored in finally so that later tests write to the real error stream even if
                // the call throws.
                Console.SetError(errorOutput);
            }
            Assert.Contains("Missing string resource: NoSuchString.", errors.ToString());
        }

        [Fact]
        public void HostSequenceCapturesTheWholeFileAndMayInitializeAgain()
        {
            // The text holds an empty line and ends without a newline, so the equality below shows
            // the file comes back whole, neither split nor trimmed.
            const string text = "PIN 1234\nAmount 12.50\n\nlast line";
            File.WriteAllText("demoPinPad.txt", text);
            try
            {
                Host host = new Host();
                host.InitializeAndStart();

                host.Device.Capture(null);
                Assert.Equal(new[] { Status.States.Capturing, Status.States.DataCaptured }, host.TakeStates(2));
                // Single fails if Capture delivered more or fewer than one result.
                Result result = Assert.Single(host.Results);
                Assert.Equal(Result.DataTypes.DocumentDataString, result.TypeElement);
                Assert.Equal(text, result.DataElement);

                host.Device.Stop();
                Assert.Equal(new[] { Status.States.Disarming, Status.States.Stopped }, host.TakeStates(2));

                // Initialized is reported once, however often the device was initialized before.
                host.Device.Initialize(null);
                Assert.Equal(new[] { Status.States.Initialized }, host.TakeStates(1));
                // Nothing else may be queued, such as a second Initialized.
                Assert.Empty(host.Statuses);
            }
            finally
            {
                // Deleted even when an assertion fails.
                File.Delete("demoPinPad.txt");
            }
        }

        [Fact]
        public void MissingFileWithCancelledDialogGivesNoFileError()
        {
            Host host = new Host();
            // A name that does not exist makes Capture open its file dialog instead of reading.
            host.Device.Filename = "no such file.txt";
            host.InitializeAndStart();

            // Closing the form cancels the dialog; AnswerDialog returns only after Capture has
            // returned, so its statuses are already queued.
            AnswerDialog(() => host.Device.Capture(null), dialog => dialog.Close());

            Status[] statuses = host.Take(2);
            Assert.Equal(Status.States.Capturing, statuses[0].State);
            Assert.Equal(Status.States.Error, statuses[1].State);
            Assert.Equal("No file", statuses[1].Message);
            Assert.Empty(host.Results);
        }

        [Fact]
        public void CalibrateAppliesTheValueReadThroughTheGivenProperty()
        {
            DemoPinPad device = new DemoPinPad();
            device.Filename = "calibrated.txt";

            // The value under Title is a PropertyInfo: Calibrate reads Filename from the device
            // through it and stores that in Title.
            device.Calibrate(new Dictionary<string, object> { { "Title", typeof(DemoPinPad).GetProperty("Filename") } });

            Assert.Equal("calibrated.txt", device.Title);
        }

        [Fact]
        public void TerminateStopsTheStatusesReachingTheHost()
        {
            Host host = new Host();
            host.Device.Initialize(null);
            Assert.Equal(new[] { Status.States.Initialized }, host.TakeStates(1));

            host.Device.Terminate();
            host.Device.Start();

            // No status reaches the host after Terminate, so the test polls State; reaching Armed
            // shows Start still ran.
            Assert.True(SpinWait.SpinUntil(() => host.Device.State == Status.States.Armed, 5000));
            Assert.Empty(host.Statuses);
        }

        [Fact]
        public void CallsOutOfOrderAndBadParameterValuesGiveError()
        {
            Host host = new Host();
            host.Device.Initialize(null);
            Assert.Equal(new[] { Status.States.Initialized }, host.TakeStates(1));

            // Capture before Start is out of order: it reports Error with message Invalid State
            // and code FF, and leaves the device in Error for the calls below.
            host.Device.Capture(null);
            Status error = Assert.Single(host.Take(1));
            Assert.Equal(Status.States.Error, error.State);
            Assert.Equal("Invalid State", error.Message);
            Assert.Equal("FF", error.Code);

            // In Error, Start and Initialize are refused the same way.
            host.Device.Start();
            Assert.Equal("Invalid State", Assert.Single(host.Take(1)).Message);
            host.Device.Initialize(null);
            Assert.Equal("Invalid State", Assert.Single(host.Take(1)).Message);

            // Stop brings the device back from Error.
            host.Device.Stop();
            Assert.Equal(new[] { Status.States.Disarming, Status.States.Stopped }, host.TakeStates(2));

            // A second Stop, made while Stopped, is refused too.
            host.Device.Stop();
            Assert.Equal("Invalid State", Assert.Single(host.Take(1)).Message);

            // A value that is not a PropertyInfo makes Calibrate report Error rather than throw to
            // the caller.
            host.Device.Calibrate(new Dictionary<string, object> { { "Title", "not a PropertyInfo" } });
            Assert.Equal(Status.States.Error, Assert.Single(host.Take(1)).State);
        }

        [Fact]
        public void ShowDialogReturnsTheTypedText()
        {
            string typed = null;

            AnswerDialog(() => typed = DemoPinPad.ShowDialog("PIN:", "Pin pad"), dialog =>
            {
                // Single also asserts that the form holds exactly one text box and one button
                // among its top-level controls; the click closes it and ShowDialog returns the
                // box's text.
                dialog.Controls.OfType<TextBox>().Single().Text = "4321";
                dialog.Controls.OfType<Button>().Single().PerformClick();
            });

            Assert.Equal("4321", typed);
        }
    }
}
