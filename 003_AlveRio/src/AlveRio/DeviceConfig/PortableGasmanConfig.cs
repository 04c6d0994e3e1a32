/*
 * Reads a single-channel gas device's configuration over Modbus into the inherited byte list and
 * later parses that buffer back into ChannelConfiguration records. The read methods append fields
 * in a fixed order. The header is a 2-byte channel count, then a 4-byte logging interval, then a
 * 1-byte threshold flag. The channel record comes after it. ProcessDeviceConfig walks exactly that
 * layout, so field order and widths on both sides must change together. Device traffic happens
 * inside a lock on the caller's shared port object. Failures are logged and rethrown everywhere
 * except AddBytesToList, which logs and carries on.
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
    public class PortableGasmanConfig : PortableBaseDeviceConfig
    {
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The communicator and register map go to the base, which exposes them as Communicator and
        /// _modbusRegisterMap for every read below. SerialNumber is used only to tag log messages
        /// here.
        /// </summary>
        public PortableGasmanConfig(IPortableCommunicator communicator, Dictionary<ModbusRegisters, ushort> modbusRegisterMap, string SerialNum, PortableProductType DeviceType) : base(communicator, modbusRegisterMap)
        {
            SerialNumber = SerialNum;
            ProductType = DeviceType;
        }

        /// <summary>
        /// Talks to no device, so it takes no lock. The count is fixed at 1 and appended as a
        /// 2-byte Int16, which ProcessDeviceConfig reads back with ToUInt16 as the first header
        /// field. It is zeroed first, so if the status callback throws, the count stays 0 and the
        /// exception is rethrown.
        /// </summary>
        public override void ReadNumberOfChannels(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            NumberofActiveChannels = 0;
            try
            {
                reportBackStatus("Reading Number of channels");
                NumberofActiveChannels = 1;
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
                    // The read requests two registers, but ReadUInt16FromDevice reduces the reply
                    // to one ushort. Any nonzero value counts as enabled, so the 32-bit value of
                    // the same register is not stored here.
                    var loggingThresholdPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.LoggingThresholdValue], 2);
                    ushort loggingThresholdStatus = Communicator.ReadUInt16FromDevice(loggingThresholdPacket);
                    IsThresholdLoggingEnabled = loggingThresholdStatus != 0;
                }

                // GetBytes(bool) yields a single byte, which is why ProcessDeviceConfig advances
                // only 1 byte for this flag. Appending happens outside the lock because it does
                // not touch the port.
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

                    int currentChannel = 1;         // always singlechannel so hardcoding this value

                    //copy channel number. this is an int16 type now
                    byte[] channelBytes = BitConverter.GetBytes((Int16)currentChannel);
                    AddBytesToList(channelBytes);

                    //copy name
                    var namePacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Name], 2);
                    // Register data in the reply starts at index 3, after the leading header
                    // bytes. The four name bytes are copied in their received order because they
                    // are text, not a number.
                    byte[] nameBytes = Communicator.ReadFromDevice(namePacket, 0);
                    byte[] nameBuffer = new byte[4];
                    Array.Copy(nameBytes, 3, nameBuffer, 0, 4);
                    AddBytesToList(nameBuffer);

                    //copy UID
                    var uidPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.UID], 2);
                    byte[] uidBytes = Communicator.ReadFromDevice(uidPacket, 0);
                    // Data bytes 3 to 6 arrive most significant first and are reversed so
                    // BitConverter can decode them later. For example, reply bytes 41 20 00 00
                    // become 00 00 20 41, which ToSingle reads as 10.0 on a little-endian host.
                    byte[] uidBuffer = new byte[] { uidBytes[6], uidBytes[5], uidBytes[4], uidBytes[3] };
                    AddBytesToList(uidBuffer);

                    //copy unit. this is an enum now
                    var unitPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Unit], 1);
                    // The ushort is cast to Int16 only to pick a 2-byte GetBytes overload.
                    // ToUInt16 in the parser recovers the same bit pattern.
                    ushort unitResult = Communicator.ReadUInt16FromDevice(unitPacket);
                    byte[] unitBytes = BitConverter.GetBytes((Int16)unitResult);
                    AddBytesToList(unitBytes);

                    //copy alarm level 1
                    var alarm1LevelPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Alarm1Level], 2);
                    byte[] alarm1LevelBytes = Communicator.ReadFromDevice(alarm1LevelPacket, 0);
                    byte[] alarm1LevelBuffer = new byte[] { alarm1LevelBytes[6], alarm1LevelBytes[5], alarm1LevelBytes[4], alarm1LevelBytes[3] };
                    AddBytesToList(alarm1LevelBuffer);

                    //copy alarm type 1
                    var alarm1TypePacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Alarm1Type], 1);
                    byte[] alarm1TypeBytes = Communicator.ReadFromDevice(alarm1TypePacket, 0);
                    // A one-register reply carries two data bytes at indices 3 and 4. These are
                    // swapped for the same byte-order reason as the 4-byte fields.
                    byte[] alarm1TypeBuffer = new byte[] { alarm1TypeBytes[4], alarm1TypeBytes[3] };
                    AddBytesToList(alarm1TypeBuffer);

                    //copy alarm level 2
                    var alarm2LevelPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Alarm2Level], 2);
                    byte[] alarm2LevelBytes = Communicator.ReadFromDevice(alarm2LevelPacket, 0);
                    byte[] alarm2LevelBuffer = new byte[] { alarm2LevelBytes[6], alarm2LevelBytes[5], alarm2LevelBytes[4], alarm2LevelBytes[3] };
                    AddBytesToList(alarm2LevelBuffer);

                    //copy alarm type 2
                    var alarm2TypePacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Alarm2Type], 1);
                    byte[] alarm2TypeBytes = Communicator.ReadFromDevice(alarm2TypePacket, 0);
                    byte[] alarm2TypeBuffer = new byte[] { alarm2TypeBytes[4], alarm2TypeBytes[3] };
                    AddBytesToList(alarm2TypeBuffer);

                    //copy gas threshold
                    var thresholdPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.LoggingThresholdValue], 2);
                    // This is the same register that ReadThresholdLoggingEnabledStatus tests for
                    // nonzero. Here all four bytes are kept and later decoded as a float
                    // threshold.
                    byte[] thresholdBytes = Communicator.ReadFromDevice(thresholdPacket, 0);
                    byte[] thresholdBuffer = new byte[] { thresholdBytes[6], thresholdBytes[5], thresholdBytes[4], thresholdBytes[3] };
                    AddBytesToList(thresholdBuffer);
                }
                // The array snapshots everything appended so far, including header bytes from
                // earlier read calls. That is why those calls must run before this one.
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
        /// Maps the device unit code 0 to PPB, 1 to PPM, 2 to % VOL and 3 to % LEL. Any other code
        /// yields an empty string rather than an error.
        /// </summary>
        private string FindUnitOfMeasurement(in UInt16 unit)
        {
            string uom = "";
            if (unit == 0)
            {
                uom = "PPB";
            }
            else if (unit == 1)
            {
                uom = "PPM";
            }
            else if (unit == 2)
            {
                uom = "% VOL";
            }
            else if (unit == 3)
            {
                uom = "% LEL";
            }
            return uom;
        }

        /// <summary>
        /// Each pass consumes 7 header bytes plus one 28-byte channel record, 35 bytes in all. The
        /// do-while repeats while bytes remain. A buffer whose length is not a multiple of 35 makes
        /// a BitConverter call run past the end and throw, which is logged and rethrown.
        /// </summary>
        public override void ProcessDeviceConfig(Action<string> reportBackStatus)
        {
            applicationLogger.Info("Processing device configuration for " + SerialNumber);
            reportBackStatus("Processing Device configuration");
            ChannelInfo = new List<ChannelConfiguration>();
            int currentByteCounter = 0;
            try
            {
                do
                {
                    // The header is re-read on every pass, so each repeated block overwrites the
                    // count, interval and flag with its own values.
                    NumberofActiveChannels = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByteCounter);
                    currentByteCounter += 2;
                    DataLoggingInterval = BitConverter.ToUInt32(DeviceConfigRawBytes, currentByteCounter);
                    currentByteCounter += 4;
                    IsThresholdLoggingEnabled = BitConverter.ToBoolean(DeviceConfigRawBytes, currentByteCounter);
                    currentByteCounter += 1;

                    ChannelConfiguration channelConfiguration = new ChannelConfiguration();
                    channelConfiguration.channelNumber = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByteCounter);
                    currentByteCounter += 2;
                    // Four bytes are decoded as UTF-8, then NULs are stripped and whitespace
                    // trimmed. For example, "CO" followed by two zero bytes becomes "CO".
                    channelConfiguration.sensorDisplayName = Encoding.UTF8.GetString(DeviceConfigRawBytes, currentByteCounter, 4).Replace("\0", string.Empty).Trim();
                    currentByteCounter += 4;
                    channelConfiguration.sensorUid = BitConverter.ToUInt32(DeviceConfigRawBytes, currentByteCounter);
                    currentByteCounter += 4;

                    UInt16 unit = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByteCounter);
                    channelConfiguration.sensorUoM = FindUnitOfMeasurement(in unit);                    

                    currentByteCounter += 2;

                    channelConfiguration.alarm1Level = BitConverter.ToSingle(DeviceConfigRawBytes, currentByteCounter);
                    currentByteCounter += 4;
                    // An edge code of 0 means Falling and any other value means Rising.
                    channelConfiguration.alarm1EdgeType = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByteCounter) == 0 ? "Falling" : "Rising";
                    currentByteCounter += 2;

                    channelConfiguration.alarm2Level = BitConverter.ToSingle(DeviceConfigRawBytes, currentByteCounter);
                    currentByteCounter += 4;
                    channelConfiguration.alarm2EdgeType = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByteCounter) == 0 ? "Falling" : "Rising";
                    currentByteCounter += 2;

                    channelConfiguration.gasLogThresholdValue = BitConverter.ToSingle(DeviceConfigRawBytes, currentByteCounter);
                    currentByteCounter += 4;

                    //add the channelconfiguration for that channel
                    ChannelInfo.Add(channelConfiguration);
                    // These are overwritten on each pass, so after several blocks they hold the
                    // last record's name and unit.
                    Channel1Name = channelConfiguration.sensorDisplayName;
                    UnitChannel1 = channelConfiguration.sensorUoM;
                }
                while (currentByteCounter < DeviceConfigRawBytes.Length);
            }
            catch (Exception e)
            {
                applicationLogger.Error(e, MethodBase.GetCurrentMethod().Name, $"Failed to process device config for {SerialNumber}. Aborting..");
                throw;
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, not rethrown. A failing or null input therefore
        /// leaves the list unchanged, or partly appended, while the caller continues and later
        /// parses a shorter buffer.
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
