namespace Calbevex.BELVIZA.DCCI.Device.Plugin.PinPad.DemoPinPad
{
    using Calbevex.BELVIZA.DCCI.Device.Api;
    using Calbevex.BELVIZA.Utilities;

    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Diagnostics;

    /// <summary>
    /// Demo capture device that reads text from a file and hands it to the host as document data.
    /// Every change to State raises PropertyChanged, and once initialized that also pushes a status
    /// to the host.
    /// </summary>
    public class DemoPinPad : CMCaptureDevice, INotifyPropertyChanged
    {
        #region Plugin and Demo Version Constants

        private const string _pluginVersion = "Demo PinPad Capture";
        private const string _demoVersion = "Demo 1.0";
        internal const string DefaultTitle = "PinPad Capture";

        /// <summary>
        /// Event to handle incoming preview results.
        /// </summary>
        private previewResultDelegate _previewResultDelegate;

        /// <summary>
        /// Event to handle incoming capture results.
        /// </summary>
        private capturedResultDelegate _capturedResultDelegate;

        /// <summary>
        /// Event to handle incoming status changes from capture device.
        /// </summary>
        private statusDelegate _statusDelegate;

        /// <summary>
        /// Filed to keep track of when the device has an exception.  Gets set when an exception is caught and the device state is in Error
        /// </summary>
        private Exception _error;

        #endregion

        #region Private Data

        /// <summary>
        /// Event for when a property changes.  This is used to call back to the host.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Field to reflect the <see cref="State"/> of the device.  Gets initial state of <see cref="Status.States.NotInitialized"/>
        /// </summary>
        private Status.States _state = Status.States.NotInitialized;

        /// <summary>
        /// Collection of all properties returned in the <see cref="Parameters"/> property, when the parameter is being reflected.
        /// </summary>
        private Dictionary<string, object> _properties = new Dictionary<string, object>();

        /// <summary>
        /// Object used to lock incoming requests.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// A relative path, so it resolves against the process's current directory, not the
        /// plugin's own folder.
        /// </summary>
        private string demoFile = "demoPinPad.txt";
        #endregion

        #region Contructors
        /// <summary>
        /// Registers every public property, inherited ones included, under its name. Parameters
        /// hands out this same dictionary, and SetValues reads it.
        /// </summary>
        public DemoPinPad()
        {
            this.Title = DefaultTitle;
            foreach (PropertyInfo pi in this.GetType().GetProperties())
            {
                // Add throws on a duplicate key, so two public properties with the same name would
                // make construction fail.
                _properties.Add(pi.Name, pi);
            }
        }
        #endregion

        #region Private Methods
        [SRPropertyDescriptionAttribute("ActivityTitleDesc", "string Title")]
        [SRDisplayName("ActivityTitleName")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategoryAttribute("OptionsCategory")]
        [DefaultValue(DefaultTitle)]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(UITypeEditor))]
        public string Title
        {
            get;
            set;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]

        [SRPropertyDescriptionAttribute("DemoDocumentFileDesc", "string name")]
        [SRDisplayName("DemoDocumentFile")]
        [Browsable(true)]
        [SRCategoryAttribute("OptionsCategory")]
        [DefaultValue(typeof(string), "demoPinPad.txt")]
        public string Filename
        {
            get { return demoFile; }
            set { demoFile = value; }
        }

        /// <summary>
        /// Gets the <see cref="Status.States"/> of the device
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override Status.States State
        {
            get
            {
                return _state;
            }
            set
            {
                // No equality check: assigning the same state again still raises a notification.
                _state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Gets and sets the error that has occured in the capture device.  This will change the state of the device to <see cref="Status.States.Error"/>
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override Exception Error
        {
            get
            {
                return _error;
            }
            set
            {
                // Null is ignored, so the only way out of the Error state is through another state
                // transition, not by clearing Error.
                if (value != null)
                {
                    _error = value;
                    // Must follow the _error assignment, because the status pushed for Error reads
                    // Error.Message and Error.StackTrace.
                    State = Status.States.Error;
                }
            }
        }

        /// <summary>
        /// Renders the result to the output area, 
        /// this is where the dependent modules will
        /// perform operations
        /// </summary>
        private void OutputResults()
        {
            // Capture is allowed only after Start has armed the device, or after a previous
            // capture.
            if (State != Status.States.Armed &&
               State != Status.States.DataCaptured)
            {
                this.Error = new Exception("Invalid State");
                return;
            }

            try
            {
                // Reported before the file is opened, so the host sees Capturing even while the
                // file dialog is waiting on the operator.
                State = Status.States.Capturing;
                Stream stream;
                string printData = "";
                if (File.Exists(demoFile))
                {
                    stream = File.OpenRead(demoFile);
                }
                else
                {
                    // Shown only when the configured file does not exist. It needs a thread that
                    // can host a modal dialog.
                    using (System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog())
                    {
                        fd.ShowDialog();
                        // A cancelled dialog leaves FileName empty. That sets Error and returns,
                        // so the device stays in Error.
                        if (string.IsNullOrEmpty(fd.FileName))
                        {
                            this.Error = new Exception(Strings.NoFile);
                            return;
                        }
                        // The stream is opened before the dialog is disposed. The StreamReader
                        // below then owns it and closes it.
                        stream = fd.OpenFile();
                    }
                }

                using (StreamReader sr = new StreamReader(stream))
                {
                    printData = sr.ReadToEnd();
                }

                // Reported before the result is delivered. If no captured-result delegate is set,
                // the data is read and then dropped.
                State = Status.States.DataCaptured;

                if (this._capturedResultDelegate != null)
                {
                    Result result = new Result();
                    result.TypeElement = Result.DataTypes.DocumentDataString;
                    result.DataElement = printData;
                    this._capturedResultDelegate(result);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a read error or an exception thrown by the host's result
                // delegate, moves the device to Error.
                this.Error = ex;
            }
        }

        /// <summary>
        /// Sets the properties of this <see cref="DemoPinPad"/> class.  Typically this is used for hidden properties that are not available to the host.
        /// </summary>
        /// <param name="newValues"></param>
        private void SetValues(Dictionary<string, object> newValues)
        {
            try
            {
                if (newValues != null)
                {

                    foreach (KeyValuePair<string, object> element in newValues)
                    {
                        // Only names registered at construction are applied. Unknown keys are
                        // skipped without any error.
                        if (_properties.ContainsKey(element.Key) &&
                            _properties[element.Key] is PropertyInfo)
                        {
                            PropertyInfo property = (PropertyInfo)_properties[element.Key];
                            if (property.GetSetMethod() != null)
                            {
                                // Each value is expected to be a PropertyInfo. Any other type
                                // makes the cast throw, which moves the device to Error and skips
                                // the remaining entries.
                                PropertyInfo input = (PropertyInfo)element.Value;
                                if (input.GetGetMethod() != null)
                                {
                                    // The value is read from this instance through the supplied
                                    // PropertyInfo, not from another object.
                                    property.SetValue(this, input.GetValue(this, null), null);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error = ex;
            }
        }

        /// <summary>
        /// Worker method used to start the capture activity
        /// </summary>
        /// <param name="threadContext"></param>
        private void Start(object threadContext)
        {
            // Start is allowed only from Initialized or Stopped. Arming and Armed are reported one
            // right after the other, since the demo has nothing to arm.
            if (State != Status.States.Initialized &&
                State != Status.States.Stopped)
            {
                Error = new Exception("Invalid State");
                return;
            }

            try
            {
                State = Status.States.Arming;
                State = Status.States.Armed;
            }
            catch (Exception e)
            {
                Error = e;
            }
        }


        /// <summary>
        /// Worker method used to stop the capture activity
        /// </summary>
        /// <param name="threadContext"></param>
        private void Stop(object threadContext)
        {
            // Stop is allowed from Error, so this is how the device leaves the Error state.
            if (State != Status.States.Armed &&
                State != Status.States.DataCaptured &&
                State != Status.States.Error)
            {
                Error = new Exception("Invalid State");
                return;
            }
            State = Status.States.Disarming;
            State = Status.States.Stopped;
        }

        /// <summary>
        /// Method to invoke when a plugin property changes
        /// </summary>
        /// <param name="name"></param>
        private void OnPropertyChanged(string name)
        {
            // Copied to a local first so the null check and the call use the same delegate, even
            // if a handler is removed in between.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Event method used to pass a status while state is changing.  This allows the client to see the state without
        /// prolling for the State property.
        /// </summary>
        private void PropertyChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes are forwarded as status. Changes to other properties stay on
            // PropertyChanged.
            if (e.PropertyName == "State")
            {
                UpdateStatus();
            }
        }

        /// <summary>
        /// Method that invokes the Status event.  This is a requirement of implementing the capture device API interface.
        /// </summary>
        private void UpdateStatus()
        {
            if (_statusDelegate == null)
                return;

            // Start and Stop run on pool tasks, so status pushes can come from several threads.
            // The lock keeps the delegate calls one at a time.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_lock, ref lockTaken);

                // Assumes Error is set whenever State is Error. Setting State to Error directly
                // without an Error would throw here.
                if (State == Status.States.Error)
                    _statusDelegate(new Status(Status.States.Error, Error.Message, Error.StackTrace, "FF"));
                else
                    _statusDelegate(new Status(State));
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }


        #endregion

        /// <summary>
        /// Blocks until the form closes and returns whatever text was typed, empty if none. The
        /// form is disposed once it closes.
        /// </summary>
        public static string ShowDialog(string text, string caption)
        {
            Form prompt = new Form();
            prompt.Width = 500;
            prompt.Height = 150;
            prompt.FormBorderStyle = FormBorderStyle.FixedDialog;
            prompt.Text = caption;
            prompt.StartPosition = FormStartPosition.CenterScreen;
            Label textLabel = new Label() { Left = 50, Top = 20, Text = text };
            TextBox inputBox = new TextBox() { Left = 50, Top = 50, Width = 400 };
            Button confirmation = new Button() { Text = "Ok", Left = 350, Width = 100, Top = 70 };
            confirmation.Click += (sender, e) => { prompt.Close(); };
            prompt.Controls.Add(inputBox);
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(textLabel);
            prompt.AcceptButton = confirmation;

            prompt.ShowDialog();
            string typed = inputBox.Text;
            prompt.Dispose();
            return typed;
        }

        #region Capture Device API Methods

        /// <summary>
        /// Method called by the host to calibrate the <see cref="DemoPinPad"/>.
        /// </summary>
        /// <param name="calibrationParameters">Dictionary collection of name value pairs.</param>
        public override void Calibrate(Dictionary<string, object> calibrationParameters)
        {
            // Calibration parameters take the same path as the initialization parameters: only
            // matching, writable properties are set.
            SetValues(calibrationParameters);
        }

        /// <summary>
        /// Gets the description of this <see cref="DemoPinPad"/> class.
        /// </summary>
        public override string Description
        {
            get { return Strings.PinPadCaptureActivityDesc; }
        }

        /// <summary>
        /// Method that gets called by the host of this <see cref="DemoPinPad"/> class, gets the <see cref="DevType"/> of the <see cref="ICardDevice"/>.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public override DevType DeviceType
        {
            get { return DevType.PinPad; }
        }

        /// <summary>
        /// Method that gets called by the host of this <see cref="DemoPinPad"/> class, gets the manufacturer version of the device
        /// </summary>
        public override string DeviceVersion
        {
            get { return _demoVersion; }
        }

        /// <summary>
        /// Method called to initialize the device.  This method sets some event handlers and performs other device specific operations.
        /// </summary>
        /// <param name="initParameters"></param>
        protected override void InitializeImpl(Dictionary<string, object> initParameters)
        {
            // Initialization is allowed from NotInitialized or Stopped.
            if (State != Status.States.NotInitialized &&
                State != Status.States.Stopped)
            {
                Error = new Exception("Invalid State");
                return;
            }

            // Detached first, so re-initializing after Stop leaves a single attachment and each
            // State change is reported once.
            this.PropertyChanged -= new PropertyChangedEventHandler(PropertyChangedEvent);
            State = Status.States.Initializing;
            // Values are applied before the handler below is attached, so any State changes during
            // SetValues produce no status push.
            SetValues(initParameters);
            this.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedEvent);
            State = Status.States.Initialized;
        }

        /// <summary>
        /// Gets the name of this plugin
        /// </summary>
        public override string Name
        {
            get { return Strings.PinPadFromFileName; }
        }

        /// <summary>
        /// Gets the parameter list of properties that can be set by the host
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public override Dictionary<string, object> Parameters
        {
            get { return this._properties; }
        }

        /// <summary>
        /// Gets the plugin version
        /// </summary>
        public override string PluginVersion
        {
            get { return _pluginVersion; }
        }

        /// <summary>
        /// Method used to start the device.  This method runs the Start worker method in a task.
        /// </summary>
        protected override void StartImpl()
        {
            // Returns immediately. Start checks the state later on a pool thread, so an invalid
            // state shows up as an Error status, not as an exception.
            new Task(new Action<object>(Start), 1).Start();
        }

        /// <summary>
        /// Sets the status event to handle incoming status changes.
        /// </summary>
        public override statusDelegate StatusDelegate
        {
            set { _statusDelegate = value; }
        }

        /// <summary>
        /// Method called to stop the device.  This method runs the Stop worker method in a task.
        /// </summary>
        public override void Stop()
        {
            // Returns immediately. The state checks in the Stop worker run later on a pool thread.
            new Task(new Action<object>(Stop), 2).Start();
        }

        /// <summary>
        /// Method called by the host to terminate the <see cref="DemoPinPad"/>.
        /// </summary>
        public override void Terminate()
        {
            // Detaches the status forwarding, so later state changes no longer reach the host.
            this.Dispose();
        }

        /// <summary>
        /// Capture implementation method
        /// </summary>
        /// <param name="parameters"></param>
        protected override void CaptureImpl(Dictionary<string, object> parameters)
        {
            // Runs on the caller's thread, so the file dialog and the result delegate both run
            // there as well.
            OutputResults();
        }
        /// <summary>
        /// Method called by the host registering the <see cref="DemoPinPad"/> to route the captured result.
        /// </summary>
        public override capturedResultDelegate CapturedResultDelegate
        {
            set { _capturedResultDelegate = value; }
        }

        /// <summary>
        /// Method called by the host registering the <see cref="DemoPinPad"/> to route the preview result.
        /// </summary>
        public override previewResultDelegate PreviewResultDelegate
        {
            set { _previewResultDelegate = value; }
        }

        public override void Dispose()
        {
            // Clearing the event after removing the handler also drops any other PropertyChanged
            // subscribers.
            if (PropertyChanged != null)
            {
                this.PropertyChanged -= new PropertyChangedEventHandler(PropertyChangedEvent);
                this.PropertyChanged = null;
            }
        }

        #endregion
    }
}
