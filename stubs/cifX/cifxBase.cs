// Stand-in for the cifX card API's error helpers (see cifXUser.cs): the error codes the simulated
// card returns, their text, and the NUL-terminated name buffers as strings.
using System.Text;

namespace TelleVan
{
    public static class cifxBase
    {
        public const int CIFX_NO_ERROR = 0;
        public const int CIFX_INVALID_PARAMETER = -101;
        public const int CIFX_INVALID_COMMAND = -102;
        public const int CIFX_INVALID_BUFFERSIZE = -103;
        public const int CIFX_INVALID_ACCESS_SIZE = -104;
        public const int CIFX_INVALID_HANDLE = -105;
        public const int CIFX_INVALID_BOARD = -106;
        public const int CIFX_INVALID_CHANNEL = -107;
        public const int CIFX_NO_MORE_ENTRIES = -108;
        public const int CIFX_DRV_NOT_OPENED = -109;
        public const int CIFX_FILE_NOT_FOUND = -110;
        public const int CIFX_DEV_CONFIG_LOCKED = -111;
        public const int CIFX_DEV_NO_COM_FLAG = -112;

        public static string SetLastError(int error)
        {
            switch (error)
            {
                case CIFX_NO_ERROR: return "No error";
                case CIFX_INVALID_PARAMETER: return "Invalid parameter";
                case CIFX_INVALID_COMMAND: return "Invalid command";
                case CIFX_INVALID_BUFFERSIZE: return "Invalid buffer size";
                case CIFX_INVALID_ACCESS_SIZE: return "Invalid access size";
                case CIFX_INVALID_HANDLE: return "Invalid handle";
                case CIFX_INVALID_BOARD: return "Invalid board";
                case CIFX_INVALID_CHANNEL: return "Invalid channel";
                case CIFX_NO_MORE_ENTRIES: return "No more entries";
                case CIFX_DRV_NOT_OPENED: return "Driver not opened";
                case CIFX_FILE_NOT_FOUND: return "File not found";
                case CIFX_DEV_CONFIG_LOCKED: return "Configuration locked";
                case CIFX_DEV_NO_COM_FLAG: return "Device not communicating";
                default: return "Unknown error " + error;
            }
        }

        public static string ByteArrayToString(byte[] data)
        {
            int end = System.Array.IndexOf(data, (byte)0);
            return Encoding.ASCII.GetString(data, 0, end < 0 ? data.Length : end);
        }
    }
}
