// Stand-in for the host's device API: the program that loads the plug-in hands in the real one.
namespace Calbevex.BELVIZA.DCCI.Device.Api
{
    using System;
    using System.Collections.Generic;

    public enum DevType
    {
        PinPad
    }

    public delegate void statusDelegate(Status status);

    public delegate void capturedResultDelegate(Result result);

    public delegate void previewResultDelegate(Result result);

    /// <summary>
    /// Base class of a capture device. The host calls Initialize, Start, Capture, Stop and Terminate.
    /// </summary>
    public abstract class CMCaptureDevice
    {
        public abstract Status.States State { get; set; }

        public abstract Exception Error { get; set; }

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract DevType DeviceType { get; }

        public abstract string DeviceVersion { get; }

        public abstract string PluginVersion { get; }

        public abstract Dictionary<string, object> Parameters { get; }

        public abstract statusDelegate StatusDelegate { set; }

        public abstract capturedResultDelegate CapturedResultDelegate { set; }

        public abstract previewResultDelegate PreviewResultDelegate { set; }

        public void Initialize(Dictionary<string, object> initParameters)
        {
            InitializeImpl(initParameters);
        }

        public void Start()
        {
            StartImpl();
        }

        public void Capture(Dictionary<string, object> parameters)
        {
            CaptureImpl(parameters);
        }

        public abstract void Calibrate(Dictionary<string, object> calibrationParameters);

        public abstract void Stop();

        public abstract void Terminate();

        public abstract void Dispose();

        protected abstract void InitializeImpl(Dictionary<string, object> initParameters);

        protected abstract void StartImpl();

        protected abstract void CaptureImpl(Dictionary<string, object> parameters);
    }
}
