/*
 * Contract for the transport to one portable device, addressed by DeviceHandle. It covers opening
 * and closing, listing handles, sending request frames and reading replies raw or as 16- and
 * 32-bit values, and exposing failure flags. CommunicatorVirtual implements it from JSON files.
 */
using EvneLia.Helpers;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ConnectCore.Interfaces
{
    public interface IPortableCommunicator
    {
        /// <summary>
        /// The handle (address) to a device
        /// Handle may be PortName or virtual file name
        /// </summary>
        public string DeviceHandle { get; set; }
        public int BaudRate { get; set; }
        public bool IsVirtual { get; set; }
        /// <summary>
        /// ModbusMap is left out when System.Text.Json serializes a communicator.
        /// </summary>
        [JsonIgnore]
        public Dictionary<ModbusRegisters, ushort> ModbusMap { get; set; }
        public bool OpenDeviceHandle();
        public bool CloseDeviceHandle();
        public List<string> GetAllHandles(IAppSettings appSettings);
        public List<string> GetAvailableHandles();
        public byte[] ReadFromDevice(byte[] command, int ExpectedNumberOfBytes = 0);
        public uint ReadUInt32FromDevice(byte[] command);
        public ushort ReadUInt16FromDevice(byte[] command);
        public bool WriteBytesToDevice(byte[] command);
        public bool CommunicationFailureFromDeviceFlag { get; set; }
        public bool CrcCheckFailureFlag { get; set; }
        public bool ModbusExceptionFlag { get; set; }
    }
}
