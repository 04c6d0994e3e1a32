/*
 * Reads and decodes a Tetra3's configuration, replacing the base class's register-map lookups for
 * the channel count and the threshold flag with scans of fixed per-channel addresses. A channel
 * counts as active when the word at 1000 times its number is nonzero. ReadChannelConfiguration
 * uses that same test to pick which channels to serialize, so the count matches the number of
 * records when the device does not change between reads. Each active channel becomes a 54-byte
 * record after the 7-byte header, and ProcessDeviceConfig walks the buffer with the same offsets
 * to build ChannelInfo and the per-channel name and unit properties.
 */
using ConnectCore;
using ConnectCore.Interfaces;
using AlveRio.Devices;
using NLog;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Text;

namespace AlveRio.DeviceConfig
{
    public class PortableTetra3Config : PortableBaseDeviceConfig
    {
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Sets SerialNumber and ProductType here so that every log line from the reads names the
        /// device.
        /// </summary>
        public PortableTetra3Config(IPortableCommunicator communicator, Dictionary<ModbusRegisters, ushort> modbusRegisterMap, string SerialNum, PortableProductType DeviceType) : base(communicator, modbusRegisterMap)
        {
            SerialNumber = SerialNum;
            ProductType = DeviceType;
        }

        public override void ReadNumberOfChannels(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            NumberofActiveChannels = 0;
            try
            {
                lock (lockDeviceComPort)
                {
                    reportBackStatus("Reading Number of channels");
                    //See if any channels are connected
                    for (int currentChannel = 1; currentChannel <= 4; currentChannel++)
                    {
                        // Channel n's block starts at register 1000 times n, for example 1000 for
                        // channel 1 and 4000 for channel 4; its first word is read as the sensor
                        // UID.
                        ushort startReg = (ushort)(1000 * currentChannel);
                        var readUIDPacket = ModbusProtocol.ConstructReadPacket(startReg, 1);
                        ushort uidResponse = Communicator.ReadUInt16FromDevice(readUIDPacket);

                        //if UID is not 0 then the channel is active
                        if (uidResponse != 0)
                            NumberofActiveChannels++;
                    }
                }

                // Stored as 2 bytes to match the header layout that ProcessDeviceConfig decodes.
                byte[] channeltotalBytes = BitConverter.GetBytes((Int16)NumberofActiveChannels);
                AddBytesToList(channeltotalBytes);
                applicationLogger.Info($"The total number of channels for {SerialNumber} is {NumberofActiveChannels}");
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, MethodBase.GetCurrentMethod().Name, $"Failed to read number of channels for {SerialNumber}");
                throw;
            }
        }

        public override void ReadThresholdLoggingEnabledStatus(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            try
            {
                lock (lockDeviceComPort)
                {
                    reportBackStatus("Reading data logging threshold");
                    //For Tetra3 we have to check per channel.  This is the start address of Logging threshold for each channel
                    for (int currentChannel = 0; currentChannel < 4; currentChannel++)
                    {
                        // Loop values 0 to 3 give addresses 0x0104 to 0x0107, the same threshold
                        // addresses ReadChannelConfiguration reaches as 0x0103 plus channel 1 to
                        // 4.
                        int logThresholdAddress = 0x0104 + currentChannel;
                        var readLogstatus = ModbusProtocol.ConstructReadPacket((ushort)logThresholdAddress, 2);
                        ushort readLogThreshold = Communicator.ReadUInt16FromDevice(readLogstatus);



                        // The first channel with a nonzero threshold sets the flag and ends the
                        // scan; if none is nonzero, this method does not assign the property.
                        if (readLogThreshold > 0)
                        {
                            IsThresholdLoggingEnabled = true;
                            break;
                        }
                    }
                }

                // Appends one byte, the last of the 7 header bytes.
                byte[] loggingThresholdEnabledBytes = BitConverter.GetBytes(IsThresholdLoggingEnabled);
                AddBytesToList(loggingThresholdEnabledBytes);
                applicationLogger.Info($"Logging threshold enabled for {SerialNumber} is {IsThresholdLoggingEnabled}");

            }
            catch (Exception e)
            {
                applicationLogger.Error(e, MethodBase.GetCurrentMethod().Name, $"Failed to read threshold enabled status for {SerialNumber}");
                throw;
            }
        }

        protected override void ReadChannelConfiguration(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            try
            {
                applicationLogger.Info("Starting to read channel configuration for " + SerialNumber);
                lock (lockDeviceComPort)
                {
                    reportBackStatus("Reading channel configuration");

                    for (int currentChannel = 1; currentChannel <= 4; currentChannel++)
                    {
                        // startReg is the channel's register block, and the name, unit and alarm
                        // words sit at fixed offsets inside it; for example, channel 2 reads its
                        // name from 2301 and its alarm 1 level from 2303.
                        var startReg = (ushort)(1000 * currentChannel);
                        int logThresholdAddress = 0x0103 + currentChannel;

                        //check whether the channel has a sensor attached
                        var readUIDPacket = ModbusProtocol.ConstructReadPacket(startReg, 1);
                        ushort uidResponse = Communicator.ReadUInt16FromDevice(readUIDPacket);

                        //no gas attached to the unit. Read next gas
                        if (uidResponse == 0)
                            continue;

                        //Aadd the current channel number to the totallist.T reat the channel number as 16 bit- datalogfetch requirement
                        byte[] channelBytes = BitConverter.GetBytes((Int16)currentChannel);
                        AddBytesToList(channelBytes);

                        //copy name
                        var namePacket = ModbusProtocol.ConstructReadPacket((ushort)(startReg + 301), 8);
                        // A Modbus reply starts with the address, function code and byte count, so
                        // data begins at index 3; 8 registers give the 16 name bytes copied below.
                        byte[] nameBytes = Communicator.ReadFromDevice(namePacket, 0);
                        byte[] nameBuffer = new byte[16];
                        // The name bytes are copied as received; any NUL padding is removed later
                        // when ProcessDeviceConfig decodes them.
                        Array.Copy(nameBytes, 3, nameBuffer, 0, 16);
                        AddBytesToList(nameBuffer);

                        //copy UID
                        var uidPacket = ModbusProtocol.ConstructReadPacket((ushort)(startReg + 2), 2);
                        byte[] uidBytes = Communicator.ReadFromDevice(uidPacket, 0);
                        // Reverses the 4 data bytes at indexes 3 to 6, turning the big-endian
                        // Modbus value into the order BitConverter.ToUInt32 reads on a
                        // little-endian host; for example, 00 00 01 2C becomes 2C 01 00 00, which
                        // decodes as 300.
                        byte[] uidBuffer = new byte[] { uidBytes[6], uidBytes[5], uidBytes[4], uidBytes[3] };
                        AddBytesToList(uidBuffer);

                        //copy unit
                        var unitPacket = ModbusProtocol.ConstructReadPacket((ushort)(startReg + 302), 8);
                        byte[] unitBytes = Communicator.ReadFromDevice(unitPacket, 0);
                        byte[] unitBuffer = new byte[16];
                        Array.Copy(unitBytes, 3, unitBuffer, 0, 16);
                        AddBytesToList(unitBuffer);

                        //copy alarm level 1
                        var alarm1LevelPacket = ModbusProtocol.ConstructReadPacket((ushort)(startReg + 303), 2);
                        byte[] alarm1LevelBytes = Communicator.ReadFromDevice(alarm1LevelPacket, 0);
                        // The same 4-byte reversal, so that the alarm level later decodes as a
                        // float.
                        byte[] alarm1LevelBuffer = new byte[] { alarm1LevelBytes[6], alarm1LevelBytes[5], alarm1LevelBytes[4], alarm1LevelBytes[3] };
                        AddBytesToList(alarm1LevelBuffer);

                        //copy alarm type 1
                        var alarm1TypePacket = ModbusProtocol.ConstructReadPacket((ushort)(startReg + 304), 1);
                        byte[] alarm1TypeBytes = Communicator.ReadFromDevice(alarm1TypePacket, 0);
                        // One register gives 2 data bytes at indexes 3 and 4, swapped for the same
                        // reason.
                        byte[] alarm1TypeBuffer = new byte[] { alarm1TypeBytes[4], alarm1TypeBytes[3] };
                        AddBytesToList(alarm1TypeBuffer);

                        //copy alarm level 2
                        var alarm2LevelPacket = ModbusProtocol.ConstructReadPacket((ushort)(startReg + 308), 2);
                        byte[] alarm2LevelBytes = Communicator.ReadFromDevice(alarm2LevelPacket, 0);
                        byte[] alarm2LevelBuffer = new byte[] { alarm2LevelBytes[6], alarm2LevelBytes[5], alarm2LevelBytes[4], alarm2LevelBytes[3] };
                        AddBytesToList(alarm2LevelBuffer);

                        //copy alarm type 2
                        var alarm2TypePacket = ModbusProtocol.ConstructReadPacket((ushort)(startReg + 309), 1);
                        byte[] alarm2TypeBytes = Communicator.ReadFromDevice(alarm2TypePacket, 0);
                        byte[] alarm2TypeBuffer = new byte[] { alarm2TypeBytes[4], alarm2TypeBytes[3] };
                        AddBytesToList(alarm2TypeBuffer);

                        //copy gas threshold
                        var thresholdPacket = ModbusProtocol.ConstructReadPacket((ushort)logThresholdAddress, 2);
                        byte[] thresholdBytes = Communicator.ReadFromDevice(thresholdPacket, 0);
                        byte[] thresholdBuffer = new byte[] { thresholdBytes[6], thresholdBytes[5], thresholdBytes[4], thresholdBytes[3] };
                        AddBytesToList(thresholdBuffer);
                    }
                }
                // The array is taken after the last channel; ProcessDeviceConfig parses this
                // array, and ToArray copies the list, so later appends do not reach it.
                DeviceConfigRawBytes = new byte[DeviceConfigRawBytesList.Count];
                DeviceConfigRawBytes = DeviceConfigRawBytesList.ToArray();
                applicationLogger.Info("Done reading channel configuration for " + SerialNumber);

            }
            catch (Exception e)
            {
                applicationLogger.Error(e, MethodBase.GetCurrentMethod().Name, $"Failed to read channel configuration for {SerialNumber}");
                throw;
            }
        }

        /// <summary>
        /// Decodes the 7-byte header and then NumberofActiveChannels records of 54 bytes each,
        /// overwriting the header properties with the buffered values. For example, a buffer from 2
        /// channels is 7 + 2 × 54 = 115 bytes. A null or too-short buffer makes a BitConverter or
        /// Encoding call throw, which is logged and rethrown.
        /// </summary>
        public override void ProcessDeviceConfig(Action<string> reportBackStatus)
        {
            applicationLogger.Info("Processing device configuration for " + SerialNumber);
            reportBackStatus("Processing Device configuration");
            ChannelInfo = new List<ChannelConfiguration>();
            int currentByte = 0;
            try
            {
                //get the total number of enabled channels
                do
                {
                    NumberofActiveChannels = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByte);
                    currentByte += 2;
                    DataLoggingInterval = BitConverter.ToUInt32(DeviceConfigRawBytes, currentByte);
                    currentByte += 4;
                    IsThresholdLoggingEnabled = BitConverter.ToBoolean(DeviceConfigRawBytes, currentByte);
                    currentByte += 1;

                    for (int currentChannel = 1; currentChannel <= NumberofActiveChannels; currentChannel++)
                    {
                        ChannelConfiguration channelConfiguration = new ChannelConfiguration();
                        // Record layout: channel number 2, name 16, UID 4, unit 16, alarm 1 level
                        // 4 and type 2, alarm 2 level 4 and type 2, threshold 4, in the order
                        // ReadChannelConfiguration wrote them.
                        channelConfiguration.channelNumber = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByte);
                        currentByte += 2;
                        // NUL padding is removed before trimming, so a short name padded with zero
                        // bytes decodes without them.
                        channelConfiguration.sensorDisplayName = Encoding.UTF8.GetString(DeviceConfigRawBytes, currentByte, 16).Replace("\0", string.Empty).Trim();
                        currentByte += 16;
                        channelConfiguration.sensorUid = BitConverter.ToUInt32(DeviceConfigRawBytes, currentByte);
                        currentByte += 4;
                        channelConfiguration.sensorUoM = Encoding.UTF8.GetString(DeviceConfigRawBytes, currentByte, 16).Replace("\0", string.Empty).Trim();
                        currentByte += 16;

                        channelConfiguration.alarm1Level = BitConverter.ToSingle(DeviceConfigRawBytes, currentByte);
                        currentByte += 4;
                        // A type word of 0 is Falling; any other value is Rising.
                        channelConfiguration.alarm1EdgeType = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByte) == 0 ? "Falling" : "Rising";
                        currentByte += 2;

                        channelConfiguration.alarm2Level = BitConverter.ToSingle(DeviceConfigRawBytes, currentByte);
                        currentByte += 4;
                        channelConfiguration.alarm2EdgeType = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByte) == 0 ? "Falling" : "Rising";
                        currentByte += 2;

                        channelConfiguration.gasLogThresholdValue = BitConverter.ToSingle(DeviceConfigRawBytes, currentByte);
                        currentByte += 4;

                        //add the channelconfiguration for that channel
                        ChannelInfo.Add(channelConfiguration);

                        //Depending on the channel number, add the channel name and unit of measure in the corresponding property for display within the view
                        if (channelConfiguration.channelNumber == 1)
                        {
                            // The record's own channel number, not its position, picks the
                            // property, so a gap such as channels 1 and 3 still fills Channel1Name
                            // and Channel3Name.
                            Channel1Name = channelConfiguration.sensorDisplayName;
                            UnitChannel1 = channelConfiguration.sensorUoM;
                        }

                        if (channelConfiguration.channelNumber == 2)
                        {
                            Channel2Name = channelConfiguration.sensorDisplayName;
                            UnitChannel2 = channelConfiguration.sensorUoM;
                        }

                        if (channelConfiguration.channelNumber == 3)
                        {
                            Channel3Name = channelConfiguration.sensorDisplayName;
                            UnitChannel3 = channelConfiguration.sensorUoM;
                        }

                        if (channelConfiguration.channelNumber == 4)
                        {
                            Channel4Name = channelConfiguration.sensorDisplayName;
                            UnitChannel4 = channelConfiguration.sensorUoM;
                        }
                        // Channel5 properties are filled only if a record carries number 5; the
                        // Tetra3 read writes numbers 1 to 4 only.
                        if (channelConfiguration.channelNumber == 5)
                        {
                            Channel5Name = channelConfiguration.sensorDisplayName;
                            UnitChannel5 = channelConfiguration.sensorUoM;
                        }
                    }
                }
                while (currentByte < DeviceConfigRawBytes.Length);

            }
            catch (Exception e)
            {
                applicationLogger.Error(e, MethodBase.GetCurrentMethod().Name, $"Failed to process device config for {SerialNumber}. Aborting..");
                throw;
            }

        }

        /// <summary>
        /// Works like the base append, except that the message and the exception are logged as two
        /// entries; the failure is still not rethrown.
        /// </summary>
        protected override void AddBytesToList(byte[] rawBytes)
        {
            try
            {
                foreach (byte rawByte in rawBytes)
                {
                    DeviceConfigRawBytesList.Add(rawByte);
                }
            }
            catch (Exception e)
            {
                applicationLogger.Error("Error in adding raw bytes to DeviceConfigRawBytesList for " + SerialNumber);
                applicationLogger.Error(e);
                return;
            }
        }
    }
}
