/*
 * Reads the configuration of a multi-channel gas device over Modbus by selecting each channel in
 * turn and appending its fields to the inherited byte list. Channels whose sensor UID reads 0 are
 * skipped and leave no bytes behind. ProcessDeviceConfig then splits the buffer into a 7-byte
 * header (2-byte channel count, 4-byte logging interval, 1-byte threshold flag) followed by one
 * 26-byte record per counted channel. The header count must equal the number of channels actually
 * appended, or the parse misaligns and throws. Errors are logged and rethrown, except in
 * AddBytesToList.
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
    public class PortableHarmonyConfig : PortableBaseDeviceConfig
    {
        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The communicator and register map go to the base. ProductType decides how many channels
        /// ReadChannelConfiguration polls.
        /// </summary>
        public PortableHarmonyConfig(IPortableCommunicator communicator, Dictionary<ModbusRegisters, ushort> modbusRegisterMap, string SerialNum, PortableProductType DeviceType) : base(communicator, modbusRegisterMap)
        {
            SerialNumber = SerialNum;
            ProductType = DeviceType;
        }

        /// <summary>
        /// Everything device-related runs under one lock, so no other user of the shared port
        /// object can change the selected channel between the select write and the reads that
        /// depend on it.
        /// </summary>
        protected override void ReadChannelConfiguration(Action<string> reportBackStatus, object lockDeviceComPort)
        {
            try
            {
                applicationLogger.Info("Starting to read channel configuration for " + SerialNumber);
                lock (lockDeviceComPort)
                {
                    reportBackStatus("Reading channel configuration");

                    //check number of channels
                    int totalNumberOfChannels = 1;
                    // T4 polls four channels, Gaspro five, and every other product type one.
                    if (ProductType == PortableProductType.T4)
                        totalNumberOfChannels = 4;

                    if (ProductType == PortableProductType.Gaspro)
                        totalNumberOfChannels = 5;

                    //select each channel
                    for (int currentChannel = 1; currentChannel <= totalNumberOfChannels; currentChannel++)
                    { 
                        //select the channel
                        byte[] channelToSelect = { 0, (byte)currentChannel };
                        // The two bytes form a big-endian 16-bit value, so channel 3 is written as
                        // 00 03. Every read later in this iteration returns values for the channel
                        // selected here, so this write must come first.
                        var selectChannelPacket = ModbusProtocol.ConstructWritePacket(_modbusRegisterMap[ModbusRegisters.SelectedChannel], 1, channelToSelect);
                        bool result = Communicator.WriteBytesToDevice(selectChannelPacket);


                        //check whether the channel has a sensor attached.if it doesnt have a sensor attached then the UID will be 0.
                        var readUIDPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.UID], 1);
                        byte[] uidResponse = Communicator.ReadFromDevice(readUIDPacket, 0);
                        // One register gives two data bytes at indices 3 and 4, swapped into
                        // little-endian order. A result of 0 means no sensor, and the channel is
                        // skipped before anything is appended for it.
                        byte[] uidBuffer = new byte[] { uidResponse[4], uidResponse[3] };
                        ushort uidValue = BitConverter.ToUInt16(uidBuffer);

                        //no gas attached to the unit. Read next gas
                        if (uidValue == 0)
                            continue;

                        //Aadd the current channel number to the totallist.T reat the channel number as 16 bit- datalogfetch requirement
                        byte[] channelBytes = BitConverter.GetBytes((Int16)currentChannel);
                        AddBytesToList(channelBytes);

                        //copy name
                        var namePacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Name], 2);
                        byte[] nameBytes = Communicator.ReadFromDevice(namePacket, 0);
                        byte[] nameBuffer = new byte[4];
                        // Name bytes start at index 3 of the reply and stay in their received
                        // order because they are text.
                        Array.Copy(nameBytes, 3, nameBuffer, 0, 4);
                        AddBytesToList(nameBuffer);

                        //copy UID
                        AddBytesToList(uidBuffer);

                        //copy unit
                        var unitPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Unit], 1);
                        ushort unitResult = Communicator.ReadUInt16FromDevice(unitPacket);
                        byte[] unitBytes = BitConverter.GetBytes((Int16)unitResult);
                        AddBytesToList(unitBytes);

                        //copy alarm level 1
                        var alarm1LevelPacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Alarm1Level], 2);
                        byte[] alarm1LevelBytes = Communicator.ReadFromDevice(alarm1LevelPacket, 0);
                        // Reply bytes 3 to 6 arrive most significant first and are reversed for
                        // BitConverter. For example, 42 C8 00 00 becomes 00 00 C8 42, which reads
                        // as 100.0 on a little-endian host.
                        byte[] alarm1LevelBuffer = new byte[] { alarm1LevelBytes[6], alarm1LevelBytes[5], alarm1LevelBytes[4], alarm1LevelBytes[3] };
                        AddBytesToList(alarm1LevelBuffer);

                        //copy alarm type 1
                        var alarm1TypePacket = ModbusProtocol.ConstructReadPacket(_modbusRegisterMap[ModbusRegisters.Alarm1Type], 1);
                        byte[] alarm1TypeBytes = Communicator.ReadFromDevice(alarm1TypePacket, 0);
                        // Two-byte values from a single register are swapped for the same
                        // byte-order reason.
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
                        byte[] thresholdBytes = Communicator.ReadFromDevice(thresholdPacket, 0);
                        byte[] thresholdBuffer = new byte[] { thresholdBytes[6], thresholdBytes[5], thresholdBytes[4], thresholdBytes[3] };
                        AddBytesToList(thresholdBuffer);
                    }
                }
                // The snapshot holds every byte appended so far, header bytes from earlier calls
                // included. Those calls therefore must run first.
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
        /// Harmony codes differ from the other device family: 0 is PPM, 1 is % VOL and 2 is % LEL.
        /// Any other code returns an empty string.
        /// </summary>
        private string FindUnitOfMeasurement(ushort unit)
        {
            string uom = "";
            if (unit == 0)
            {
                uom = "PPM";
            }
            else if (unit == 1)
            {
                uom = "% VOL";
            }
            else if (unit == 2)
            {
                uom = "% LEL";
            }
            return uom;
        }

        /// <summary>
        /// A record is 2 channel + 4 name + 2 UID + 2 unit + 4 + 2 alarm 1 + 4 + 2 alarm 2 + 4
        /// threshold, 26 bytes in total. Two attached sensors therefore give 7 + 52 = 59 bytes. The
        /// do-while treats any leftover bytes as another header block.
        /// </summary>
        public override void ProcessDeviceConfig(Action<string> reportBackStatus)
        {
            applicationLogger.Info("Processing device configuration for " + SerialNumber);
            reportBackStatus("Processing Device configuration");
            //start processing
            ChannelInfo = new List<ChannelConfiguration>();
            int currentByte = 0;
            try
            {
                //process every channel
                do
                {
                    NumberofActiveChannels = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByte);
                    currentByte += 2;
                    DataLoggingInterval = BitConverter.ToUInt32(DeviceConfigRawBytes, currentByte);
                    currentByte += 4;
                    IsThresholdLoggingEnabled = BitConverter.ToBoolean(DeviceConfigRawBytes, currentByte);
                    currentByte += 1;

                    // The loop trusts the header count. If it says 4 but only 3 channels had
                    // sensors, the fourth record reads past the end and BitConverter throws, which
                    // is logged and rethrown.
                    for (int currentChannel = 1; currentChannel <= NumberofActiveChannels; currentChannel++)
                    {
                        ChannelConfiguration channelConfiguration = new ChannelConfiguration();
                        channelConfiguration.channelNumber = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByte);
                        currentByte += 2;
                        // NUL padding is stripped and whitespace trimmed, so four bytes "O2" plus
                        // two zeros give "O2".
                        channelConfiguration.sensorDisplayName = Encoding.UTF8.GetString(DeviceConfigRawBytes, currentByte, 4).Replace("\0", string.Empty).Trim();
                        currentByte += 4;
                        channelConfiguration.sensorUid = BitConverter.ToUInt16(DeviceConfigRawBytes, currentByte);
                        currentByte += 2;

                        // The 2-byte unit code is looked up directly. It is not stored as a
                        // number.
                        channelConfiguration.sensorUoM = FindUnitOfMeasurement(BitConverter.ToUInt16(DeviceConfigRawBytes, currentByte));
                        currentByte += 2;

                        channelConfiguration.alarm1Level = BitConverter.ToSingle(DeviceConfigRawBytes, currentByte);
                        currentByte += 4;
                        // Edge code 0 means Falling and anything else means Rising.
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

                        //Add each unique ID with its corresponding channel
                        if (channelConfiguration.channelNumber == 1)
                            UidChannel1 = channelConfiguration.sensorUid;
                        if (channelConfiguration.channelNumber == 2)
                            UidChannel2 = channelConfiguration.sensorUid;
                        if (channelConfiguration.channelNumber == 3)
                            UidChannel3 = channelConfiguration.sensorUid;
                        if (channelConfiguration.channelNumber == 4)
                            UidChannel4 = channelConfiguration.sensorUid;
                        if (channelConfiguration.channelNumber == 5)
                            UidChannel5 = channelConfiguration.sensorUid;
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
        /// Failures are logged and swallowed instead of rethrown. The read sequence then continues
        /// with a shorter buffer, which the parser later rejects through a BitConverter exception.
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
