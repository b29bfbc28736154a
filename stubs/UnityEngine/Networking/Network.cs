// Stands in for Unity's legacy (pre-UNet) UnityEngine.Network class and NetworkLogLevel enum: only the log level.
namespace UnityEngine
{
    public enum NetworkLogLevel
    {
        Full = 3
    }

    public sealed class Network
    {
        public static NetworkLogLevel logLevel { get; set; }
    }
}
