// Stand-in for the host's device API: the program that loads the plug-in hands in the real one.
namespace Calbevex.BELVIZA.DCCI.Device.Api
{
    /// <summary>
    /// Data that a device captured, with its type.
    /// </summary>
    public class Result
    {
        public enum DataTypes
        {
            DocumentDataString
        }

        public DataTypes TypeElement { get; set; }

        public object DataElement { get; set; }
    }
}
