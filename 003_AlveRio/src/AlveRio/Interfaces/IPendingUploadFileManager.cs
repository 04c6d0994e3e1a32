using System.Collections.Concurrent;
using System.Threading.Tasks;
using ConnectCore.Interfaces;

namespace AlveRio.Interfaces
{
    /// <summary>
    /// Rebuilds devices from pending-upload files, as the shell uses it.
    /// </summary>
    public interface IPendingUploadFileManager
    {
        ConcurrentBag<IPortableDevice> PendingDevicesInProcess { get; }
        ConcurrentBag<string> PendingFilesInProcess { get; }
        Task<IPortableDevice> CreateSingleDevice(string pendingLogFile);
    }
}
