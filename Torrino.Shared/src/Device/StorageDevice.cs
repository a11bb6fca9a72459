/*
 * Carries one storage device's name, path, size, free space, message and status as plain settable
 * properties.
 */
namespace Torrino.Shared.Device
{
    public class StorageDevice
    {
        public StorageDevice(string name, string path, long size, long free, string message, DiskUsageStatus status)
        {
            Name = name;
            Path = path;
            Size = size;
            Free = free;
            Message = message;
            Status = status;
            PreviousInstall = false;
            PreviousInstallCount = 0;
        }

        /// <summary>
        /// Both constructors start with PreviousInstall false and a count of zero; this one also
        /// empties the strings and leaves Status at the enum's zero value.
        /// </summary>
        public StorageDevice()
        {
            Name = "";
            Path = "";
            Size = 0L;
            Free = 0L;
            Message = "";
            PreviousInstall = false;
            PreviousInstallCount = 0;
        }

        public string Name { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }

        public long Free { get; set; }

        public string Message { get; set; }

        public DiskUsageStatus Status { get; set; }

        public bool PreviousInstall { get; set; }

        public int PreviousInstallCount { get; set; }
    }
}
