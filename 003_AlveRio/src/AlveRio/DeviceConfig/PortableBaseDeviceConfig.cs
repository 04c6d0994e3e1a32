/*
 * Defines a per-channel settings record and an abstract base that reads a portable device's
 * configuration over Modbus into a flat byte buffer, which a subclass decodes later.
 * ReadDeviceConfig creates a fresh DeviceConfigRawBytesList. It then reads the active channel
 * count, the logging interval and the threshold-logging flag, appending each value's bytes to the
 * list in that order. Last, it hands off to the subclass's ReadChannelConfiguration. Each device
 * exchange holds the caller's port lock, while the list appends happen after the lock is released;
 * subclasses supply the register map through the constructor and implement the channel read and
 * ProcessDeviceConfig.
 */
#region
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;
using ConnectCore;
using ConnectCore.Interfaces;
using AlveRio.Devices;
using NLog;
#endregion

namespace AlveRio.DeviceConfig;

/// <summary>
/// Holds one decoded channel as filled by a subclass's ProcessDeviceConfig; edge types are kept as
/// the text Falling or Rising, not as the raw register word.
/// </summary>
public class ChannelConfiguration
{
    public int channelNumber { get; set; }
    public string sensorDisplayName { get; set;} 
    public string sensorUoM { get; set;} 
    public uint sensorUid { get; set;} 
    public float alarm1Level { get; set;} 
    public string alarm1EdgeType { get; set;} 
    public float alarm2Level { get; set;} 
    public string alarm2EdgeType { get; set;} 
    public float gasLogThresholdValue { get; set;}
    
    public ChannelConfiguration()
    {
    }
}
public abstract class PortableBaseDeviceConfig
{
    /// <summary>
    /// Maps logical register names to device addresses; a read that indexes a key absent from the
    /// map throws KeyNotFoundException.
    /// </summary>
    protected Dictionary<ModbusRegisters, ushort> _modbusRegisterMap;

    /// <summary>
    /// Set by ReadNumberOfChannels and overwritten again when ProcessDeviceConfig decodes the
    /// buffer.
    /// </summary>
    public int NumberofActiveChannels { get; set; }
    public uint DataLoggingInterval { get; set; }
    public bool IsThresholdLoggingEnabled { get; set; }
    public virtual IPortableCommunicator Communicator { get; set; }
    public string SerialNumber { get; set; }
    public virtual PortableProductType ProductType { get; set; }
    public Guid DeviceGuid { get; set; }
    /// <summary>
    /// Filled by a subclass's ProcessDeviceConfig; it stays null until then, since it has no
    /// initializer.
    /// </summary>
    public List<ChannelConfiguration> ChannelInfo { get; set; }

    /// <summary>
    /// The finished buffer that ProcessDeviceConfig decodes; JsonIgnore keeps it, and the list
    /// below, out of serialized output.
    /// </summary>
    [JsonIgnore] public byte[] DeviceConfigRawBytes { get; set; }
    /// <summary>
    /// Staging list that the Read methods append to in call order; the byte layout depends entirely
    /// on that order.
    /// </summary>
    [JsonIgnore] public List<byte> DeviceConfigRawBytesList { get; set; }

    public uint UidChannel1 { get; set; }
    public uint UidChannel2 { get; set; }
    public uint UidChannel3 { get; set; }
    public uint UidChannel4 { get; set; }
    public uint UidChannel5 { get; set; }
    public string UnitChannel1 { get; set; }
    public string UnitChannel2 { get; set; }
    public string UnitChannel3 { get; set; }
    public string UnitChannel4 { get; set; }
    public string UnitChannel5 { get; set; }
    public string Channel1Name { get; set; }
    public string Channel2Name { get; set; }
    public string Channel3Name { get; set; }
    public string Channel4Name { get; set; }
    public string Channel5Name { get; set; }

    private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

    #region [Constructors]
    /// <summary>
    /// A null communicator makes this constructor skip the assignment, so Communicator must be set
    /// some other way before any read.
    /// </summary>
    public PortableBaseDeviceConfig(IPortableCommunicator communicator,
        Dictionary<ModbusRegisters, ushort> modbusRegisterMap)
    {
        _modbusRegisterMap = modbusRegisterMap;
        if (communicator != null)
        {
            Communicator = communicator;
        }
    }
    #endregion

    #region [Read Device Configuration]
        /// <summary>
        /// The steps run in a fixed order because the buffer has no field tags: the decoder expects
        /// the count (2 bytes), then the interval (4 bytes), then the flag (1 byte), then the
        /// channel records. Each step logs and rethrows on failure, so a failed read stops the
        /// sequence.
        /// </summary>
        public virtual void ReadDeviceConfig(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            applicationLogger.Info("Starting to read device configuration for " + SerialNumber);
            //initialize list and read number of channels, which is used later
            DeviceConfigRawBytesList = new List<byte>();
            ReadNumberOfChannels(reportBackStatus, lockDeviceComPort);
            ReadDataLoggingInterval(reportBackStatus, lockDeviceComPort);
            ReadThresholdLoggingEnabledStatus(reportBackStatus, lockDeviceComPort);
            ReadChannelConfiguration(reportBackStatus, lockDeviceComPort);
            applicationLogger.Info("Done reading device configuration for " + SerialNumber);
        }

        /* order of event when reading device configuration 
         *  1. get the total number of channels
         *  2. read the UIDs
         *  3. process rest of the channel parameters using the number of channels expected
         */
        public virtual void ReadNumberOfChannels(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            // Reset first so that a failed read leaves zero rather than an earlier count.
            NumberofActiveChannels = 0;
            try
            {
                lock (lockDeviceComPort)
                {
                    reportBackStatus.Invoke("Reading Number of channels");
                    var readPacket =
                        Devices.ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.NumberOfActiveChannels],
                            1);
                    NumberofActiveChannels = Communicator.ReadUInt16FromDevice(readPacket);
                }
                
                // The cast to short makes exactly 2 bytes go into the list; for example, 3
                // channels become 03 00 on a little-endian host.
                var readPacketBytes = BitConverter.GetBytes((short)NumberofActiveChannels);
                AddBytesToList(readPacketBytes);
                applicationLogger.Info($"Number of channels for {SerialNumber} is {NumberofActiveChannels}");
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name,"Failed to read number of channels for "  + SerialNumber);
                throw;
            }
        }

        public virtual void ReadDataLoggingInterval(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            try
            {
                lock (lockDeviceComPort)
                {
                    reportBackStatus.Invoke("Reading data logging interval");
                    var readPacket =
                        Devices.ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.LoggingInterval],
                            1);
                    DataLoggingInterval = Communicator.ReadUInt16FromDevice(readPacket);
                }
                
                // GetBytes on the uint yields 4 bytes, so the interval fills 4 buffer bytes even
                // though the register holds 16 bits.
                var readPacketBytes = BitConverter.GetBytes(DataLoggingInterval);
                AddBytesToList(readPacketBytes);
                applicationLogger.Info($"Logging interval for {SerialNumber} is {DataLoggingInterval}");
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to read data logging interval for "  + SerialNumber);
                throw;
            }
        }

        public virtual void ReadThresholdLoggingEnabledStatus(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            try
            {
                lock (lockDeviceComPort)
                {
                    reportBackStatus.Invoke("Reading data logging threshold");
                    var readPacket =
                    Devices.ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.ThresholdEnable], 1);
                    var readResponse = Communicator.ReadUInt16FromDevice(readPacket);
                    
                    // Any nonzero register value counts as enabled.
                    IsThresholdLoggingEnabled = readResponse == 0 ? false : true;
                }
                
                // A bool converts to a single byte, 1 or 0.
                var readPacketBytes = BitConverter.GetBytes(IsThresholdLoggingEnabled);
                AddBytesToList(readPacketBytes);
                applicationLogger.Info($"Data logging threshold enabled for {SerialNumber} is {IsThresholdLoggingEnabled}");
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, MethodBase.GetCurrentMethod().Name, "Failed to read threshold enabled status for "  + SerialNumber);
                throw;
            }
        }

        /// <summary>
        /// Appends the bytes one at a time; an exception here, such as from a list that was never
        /// created, is logged but not rethrown, so the read carries on without those bytes.
        /// </summary>
        protected virtual void AddBytesToList(byte[] rawBytes)
        {
            try
            {
                foreach (var readByte in rawBytes)
                {
                    DeviceConfigRawBytesList.Add(readByte);
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Error in adding raw bytes to DeviceConfigRawBytesList for " + SerialNumber);
            }
        }

        /// <summary>
        /// Runs last in ReadDeviceConfig, so an implementation sees the whole header already in the
        /// list and can copy the finished list into DeviceConfigRawBytes.
        /// </summary>
        protected abstract void ReadChannelConfiguration(Action<string> reportBackStatus, object lockDeviceComPort);

    #endregion

    #region [Process Device Configuration]

    /// <summary>
    /// Decodes DeviceConfigRawBytes into the properties and ChannelInfo, relying on the byte layout
    /// the Read methods produced.
    /// </summary>
    public abstract void ProcessDeviceConfig(Action<string> reportBackStatus);
    #endregion
}
