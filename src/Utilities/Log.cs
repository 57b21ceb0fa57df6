namespace Calbevex.BELVIZA.Utilities
{
    using System;

    /// <summary>
    /// Writes the plug-in's error messages to the error output.
    /// </summary>
    internal static class Log
    {
        public static void WriteError(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
