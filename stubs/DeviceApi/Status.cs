// Stand-in for the host's device API: the program that loads the plug-in hands in the real one.
namespace Calbevex.BELVIZA.DCCI.Device.Api
{
    /// <summary>
    /// A state change that a device reports to the host, with the error's details for Error.
    /// </summary>
    public class Status
    {
        public enum States
        {
            NotInitialized,
            Initializing,
            Initialized,
            Arming,
            Armed,
            Capturing,
            DataCaptured,
            Disarming,
            Stopped,
            Error
        }

        public Status(States state)
        {
            State = state;
        }

        public Status(States state, string message, string stackTrace, string code)
        {
            State = state;
            Message = message;
            StackTrace = stackTrace;
            Code = code;
        }

        public States State { get; private set; }

        public string Message { get; private set; }

        public string StackTrace { get; private set; }

        public string Code { get; private set; }
    }
}
