namespace GARTARO.CameraSdk
{
    /// <summary>
    /// Describes a camera that is attached and detected, open or not.
    /// </summary>
    public class CameraDescriptor
    {
        /// <param name="connection">Kind of connection to the camera.</param>
        /// <param name="name">Name (model) of the camera.</param>
        /// <param name="serialNumber">Serial number of the camera.</param>
        /// <param name="isOpen">Whether the camera is open.</param>
        /// <param name="ipAddress">IPv4 address of the camera, empty for a USB camera.</param>
        public CameraDescriptor(TetherConnection connection, string name, string serialNumber, bool isOpen, string ipAddress)
        {
            Connection = connection;
            Name = name;
            SerialNumber = serialNumber;
            IsOpen = isOpen;
            IpAddress = ipAddress;
        }

        /// <summary>Kind of connection to the camera.</summary>
        public TetherConnection Connection { get; }

        /// <summary>Name (model) of the camera.</summary>
        public string Name { get; }

        /// <summary>Serial number of the camera; opens it with <see cref="Camera.OpenUsbCamera"/>.</summary>
        public string SerialNumber { get; }

        /// <summary>Whether the camera was open when listed.</summary>
        public bool IsOpen { get; }

        /// <summary>IPv4 address of the camera; opens it with <see cref="Camera.OpenIpCamera"/>.</summary>
        public string IpAddress { get; }
    }
}
