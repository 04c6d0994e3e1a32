/*
 * Simulates a portable device's Modbus link by answering request frames from a JSON file named
 * after DeviceHandle in the configured demo-devices folder. ReadFromDevice builds each reply from
 * scratch. It takes the start register and register count from the command, re-reads and parses
 * the file, and then fills the data area from one of three sources: the file's register values,
 * the event-log count, or records of its EventLogMemory array. WriteBytesToDevice acts only on the
 * event-log read-forward control register, where writing 1 rewinds EventLogBufferCounter to the
 * first record. Buffer reads then advance that counter, so this write must come before them.
 * Opening and closing do nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using AlveRio.Core;
using System.Text.Json;
using System.Text;
using System.Threading;
using ConnectCore;

namespace AlveRio.Communicators
{

    /// <summary>
    /// The file is expected to hold a ProductType string and an EventLogMemory array of objects
    /// with timeStamp, eventId, eventByte and eventData. It also needs a RegisterMap object keyed
    /// by register number, each entry giving RegSize and RegType, plus one top-level property per
    /// register number holding its value.
    /// </summary>
    public class CommunicatorVirtual : IPortableCommunicator
    {

        
        private readonly NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();
        #region properties
        /// <summary>
        /// The Basename of the virtual device  file 
        /// without extension
        /// </summary>
        public string DeviceHandle { get; set; }
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public int BaudRate { get; set; }
        /// <summary>
        /// Set to true by the constructor.
        /// </summary>
        public bool IsVirtual { get; set; }
        /// <summary>
        /// Search path for .json files, that define 
        /// the virtual device attributes
        /// </summary>
        private string VirtualDeviceSearchPath { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// Replaced on every ReadFromDevice call with the EventLogMemory array of the freshly
        /// parsed file; the EventLogSize reply is its length.
        /// </summary>
        private JsonElement EventLogMemory { get; set; }
        /// <summary>
        /// Index of the next EventLogMemory record to send. It starts at -1 and is set to 0 only
        /// when 1 is written to the EventLogReadFwdControl register. It grows by one per record
        /// sent, so that write must come before the first buffer read.
        /// </summary>
        private int EventLogBufferCounter;

        /// <summary>
        /// Maps logical registers to register numbers, which must use the same numbering as
        /// GetRegisterFromCommand, i.e. frame address plus 1. When null, ReadFromDevice serves
        /// every register from the file's RegisterMap, while WriteBytesToDevice fails on its
        /// lookup.
        /// </summary>
        public Dictionary<ModbusRegisters, ushort> ModbusMap {get; set;}
        
        #endregion properties
        #region overrides of IPortableCommunicator interface
        /// <summary>
        /// FileName becomes DeviceHandle, the base name without .json that ReadFromDevice opens.
        /// The search path comes from the settings' DemoDevicesSearchPath. Any failure, such as
        /// null settings, is logged and rethrown.
        /// </summary>
        public CommunicatorVirtual(IAppSettingsHandler appSettingsHandler, string FileName = "")
        {
            try
            {
                IsVirtual = true;
                _appSettings = appSettingsHandler.SettingsData;
                VirtualDeviceSearchPath = appSettingsHandler.SettingsData.DemoDevicesSearchPath;
                DeviceHandle = FileName;
                EventLogBufferCounter = -1;
                applicationLogger.Debug("Created Virtual Communicator. Virtual devices search path is {value1}",VirtualDeviceSearchPath);
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, "Failed to create virtual communicator");
                throw;
            }
        }
        /// <inheritdoc/>
        public bool CloseDeviceHandle()
        {
            // No handle is held, so closing always reports success.
            return true;
        }
        /// <inheritdoc/>
        public List<string> GetAllHandles(IAppSettings appSettings)
        {

            var virtualDeviceFolders = new List<string>();
            try
            {
                // Handles come from VirtualDeviceSearchPath, fixed at construction; a missing
                // folder makes Directory.GetFiles throw into the catch below.
                var fileNames = Directory.GetFiles(VirtualDeviceSearchPath,
                                                VirtualDeviceFileNamePattern).ToList();
                foreach (var file in fileNames)
                {
                    // Handles are upper-cased base names, e.g. demo_t4.json gives DEMO_T4.
                    virtualDeviceFolders.Add(Path.GetFileNameWithoutExtension(file).ToUpper());
                }
            }
            catch (Exception ex) {
                // Adds the folder and pattern to the exception's Data, once each, so the rethrown
                // error shows where the search ran.
                if (!ex.Data.Contains("VirtualDeviceSearchPath")) ex.Data.Add("VirtualDeviceSearchPath", VirtualDeviceSearchPath);
                if (!ex.Data.Contains("VirtualDeviceFileNamePattern")) ex.Data.Add("VirtualDeviceFileNamePattern", VirtualDeviceFileNamePattern);
                throw;
            }

            return virtualDeviceFolders;
        }
        /// <inheritdoc/>
        public List<string> GetAvailableHandles()
        {
            // Uses the settings saved by the constructor.
            return GetAllHandles(_appSettings);
        }
        /// <inheritdoc/>
        public bool OpenDeviceHandle()
        {
            // Nothing to open, so this always reports success.
            return true;
        }
        /// <inheritdoc/>
        public byte[] ReadFromDevice(byte[] command, int ExpectedNumberOfBytes = 0)
        {
            int SLAVE_ADDRESS_INDEX = 0;
            int READ_HOLDING_REGISTER_INDEX = 1;
            int NO_OF_BYTES_TO_READ_FROM_INDEX = 5;
            int NO_OF_BYTES_TO_READ_TO_INDEX = 4;
            int DATA_START_INDEX = 3;
            int read_response_length = 64; 
            // Every reply is delayed by half a second before the file is touched.
            Thread.Sleep(500);
            try
            {
                // Bytes 4-5 of the command are the register count, high byte first; swapping them
                // into [5],[4] lets BitConverter read a big-endian word on a little-endian host.
                byte[] numOfBytesToReadBytes = new byte[2] { command[NO_OF_BYTES_TO_READ_FROM_INDEX], command[NO_OF_BYTES_TO_READ_TO_INDEX] };
                read_response_length = BitConverter.ToUInt16(numOfBytesToReadBytes, 0);
                // Two bytes per register plus five frame bytes: a count of 2 gives 9 bytes, with
                // data at 3-6.
                read_response_length = read_response_length * 2 + 5;
                byte[] readBytes = new byte[read_response_length];
                // Zeroes the reply, so byte 2, the last two bytes and any data slot not written
                // below read as 0.
                for (int idx = 0; idx < read_response_length; idx++)
                {
                    readBytes[idx] = 0;
                }
                // Echoes the slave address and function code of the request into bytes 0 and 1.
                readBytes[SLAVE_ADDRESS_INDEX] = command[SLAVE_ADDRESS_INDEX];
                readBytes[READ_HOLDING_REGISTER_INDEX] = command[READ_HOLDING_REGISTER_INDEX];
                int register = GetRegisterFromCommand(command);
                applicationLogger.Debug("Virtual device {value1} read register is {value2}", DeviceHandle,register);
                // The file is re-read and re-parsed on every call, so edits take effect on the
                // next read. A missing file or property throws into the outer catch.
                string JSONString = File.ReadAllText(Path.Combine(VirtualDeviceSearchPath, DeviceHandle + ".json"));
                applicationLogger.Trace("Read file contents for Virtual device {value1} ", DeviceHandle);
                using var document = JsonDocument.Parse(JSONString);
                applicationLogger.Trace("Parsed JSON content of virtual device file for {value1} ", DeviceHandle);
                JsonElement root = document.RootElement;
                
                // i is the offset within the data area, which begins at DATA_START_INDEX.
                var i = 0U;
                JsonElement element = root.GetProperty("ProductType");
                // Taken from the file's ProductType on each read; it decides the event-record
                // layout below.
                DeviceName = element.ToString();
                EventLogMemory = root.GetProperty("EventLogMemory");
                applicationLogger.Debug("virtual device file {value1}, Device name is {value2} ", DeviceHandle, DeviceName);
                applicationLogger.Debug("virtual device file {value1}, Event log length is {value2}", DeviceHandle,EventLogMemory.GetArrayLength());


                // Each pass fills data from offset i with one of three sources, chosen by the
                // current register number.
                while (i < (read_response_length - 5))
                {
                    // ModbusMap?[...] yields null when the map is null, which makes the comparison
                    // false and skips this branch.
                    if (register == ModbusMap?[ModbusRegisters.EventLogsBufferStart])
                    {
                        applicationLogger.Debug("Reading event log from virtual device {value1}, event log counter is {value2}",DeviceHandle,EventLogBufferCounter);
                        // Gasman and Tetra3 records are 10 bytes, up to ten a request; the other
                        // products take five 36-byte records a request.
                        bool tenByteRecords = DeviceName.ToUpper() == PortableProductType.Gasman.ToString().ToUpper() || DeviceName.ToUpper() == PortableProductType.Tetra3.ToString().ToUpper();
                        // Ten-byte products take as many records as fit, capped at 10: a count of
                        // 50 gives 100 data bytes and 10 records, while a count of 20 gives 40
                        // bytes and 4 records.
                        int recordsPerRequest = tenByteRecords ? Math.Min(10, (read_response_length - 5) / 10) : 5;
                        // Reads the records of one request, starting at EventLogBufferCounter,
                        // and stops early at the end of EventLogMemory. Unfilled slots stay null.
                        IEventLogBinary[] bunchOfEventLogs = new IEventLogBinary[10];
                        for(int BinaryEventLogIndex_i = 0;BinaryEventLogIndex_i<recordsPerRequest;BinaryEventLogIndex_i++)
                        {
                            try
                            {
                                // Ends the batch once the counter passes the last record, leaving
                                // later slots null.
                                if (EventLogBufferCounter >= EventLogMemory.GetArrayLength())break;
                            
                                bunchOfEventLogs[BinaryEventLogIndex_i] = new EventLogBinary();
                                bunchOfEventLogs[BinaryEventLogIndex_i].timeStamp = EventLogMemory[EventLogBufferCounter].GetProperty("timeStamp").GetUInt32();
                                bunchOfEventLogs[BinaryEventLogIndex_i].eventId = EventLogMemory[EventLogBufferCounter].GetProperty("eventId").GetByte();
                                bunchOfEventLogs[BinaryEventLogIndex_i].eventByte = EventLogMemory[EventLogBufferCounter].GetProperty("eventByte").GetByte();
                                bunchOfEventLogs[BinaryEventLogIndex_i].eventData = EventLogMemory[EventLogBufferCounter].GetProperty("eventData").GetInt32();
                                // Advances only after a whole record is copied, so the next
                                // request resumes at the following record.
                                EventLogBufferCounter++;
                            }
                            catch(Exception ex)
                            {
                                // Records counter, slot and data offset in the exception before
                                // logging and rethrowing.
                                if (!ex.Data.Contains("EventLogBufferCounter")) ex.Data.Add("EventLogBufferCounter", EventLogBufferCounter);
                                if (!ex.Data.Contains("bunchOfEventLogs")) ex.Data.Add("bunchOfEventLogs", bunchOfEventLogs);
                                if (!ex.Data.Contains("BinaryEventLogIndex_i")) ex.Data.Add("BinaryEventLogIndex_i", BinaryEventLogIndex_i);
                                if (!ex.Data.Contains("dataIndex")) ex.Data.Add("dataIndex", i);
                                applicationLogger.Error(ex, "Failed to read event log from virtual device {value1}", DeviceHandle);
                                throw;
                            }

                        }
                        if(tenByteRecords)
                        {
                            byte[] eventlogbytes = new byte[100];
                            for(int BinaryEventLogIndex_i = 0; BinaryEventLogIndex_i < 10; BinaryEventLogIndex_i++)
                            {
                                try
                                { 
                                    // Stops at the first empty slot; the remaining record bytes
                                    // stay zero.
                                    if (bunchOfEventLogs[BinaryEventLogIndex_i] == null) break;
                                    var timestampbytes = BitConverter.GetBytes(bunchOfEventLogs[BinaryEventLogIndex_i].timeStamp);
                                    // eventData is a long: the slot holds its low 4 bytes.
                                    var EventLogDatabytes = BitConverter.GetBytes((int)bunchOfEventLogs[BinaryEventLogIndex_i].eventData);
                                    // Both words are reversed from BitConverter's host order
                                    // without a check, giving big-endian bytes on a little-endian
                                    // host.
                                    timestampbytes = timestampbytes.Reverse().ToArray();
                                    EventLogDatabytes = EventLogDatabytes.Reverse().ToArray();
                                    // Record idx fills bytes idx*10+3 to idx*10+12: timestamp at
                                    // +3..+6, eventId at +7, eventByte at +8, data at +9..+12.
                                    // Record 2 therefore starts at byte 23.
                                    timestampbytes.CopyTo(readBytes, BinaryEventLogIndex_i * 10 + DATA_START_INDEX);
                                    readBytes[BinaryEventLogIndex_i * 10 + 7] = bunchOfEventLogs[BinaryEventLogIndex_i].eventId;
                                    readBytes[BinaryEventLogIndex_i * 10 + 8] = bunchOfEventLogs[BinaryEventLogIndex_i].eventByte;
                                    EventLogDatabytes.CopyTo(readBytes, BinaryEventLogIndex_i * 10 + 9);
                                }
                                catch(Exception ex)
                                {
                                    if (!ex.Data.Contains("EventLogBufferCounter")) ex.Data.Add("EventLogBufferCounter", EventLogBufferCounter);
                                    if (!ex.Data.Contains("bunchOfEventLogs")) ex.Data.Add("bunchOfEventLogs", bunchOfEventLogs);
                                    if (!ex.Data.Contains("BinaryEventLogIndex_i")) ex.Data.Add("BinaryEventLogIndex_i", BinaryEventLogIndex_i);
                                    if (!ex.Data.Contains("dataIndex")) ex.Data.Add("dataIndex", i);
                                    applicationLogger.Error(ex, "Failed to convert event log from virtual device {value1}", DeviceHandle);
                                    throw;
                                }
                            }

                            // Moves the offset past ten records' worth of data.
                            i = i + 100;
                        }
                        else
                        {
                            // Each 36-byte record starts with its id: 1 for an event (timestamp in
                            // bytes 2-5, id 6, byte 7, data 8-11, host order), 10 after the last
                            // event. The T4 reads its records two bytes into the data.
                            int firstRecordIndex = DeviceName.ToUpper() == PortableProductType.T4.ToString().ToUpper() ? DATA_START_INDEX + 2 : DATA_START_INDEX;
                            for (int k = 0; k < recordsPerRequest; k++)
                            {
                                // Example: on a T4 the second record (k=1) starts at byte 5+36=41;
                                // on other products it starts at 3+36=39.
                                int at = firstRecordIndex + k * 36;
                                if (bunchOfEventLogs[k] == null)
                                {
                                    // A null slot means the log ran out: only its id byte is
                                    // written and no further records follow.
                                    readBytes[at] = 10;
                                    break;
                                }
                                readBytes[at] = 1;
                                // Unlike the ten-byte layout, timestamp and data are copied in
                                // host order without reversal.
                                BitConverter.GetBytes(bunchOfEventLogs[k].timeStamp).CopyTo(readBytes, at + 2);
                                readBytes[at + 6] = bunchOfEventLogs[k].eventId;
                                readBytes[at + 7] = bunchOfEventLogs[k].eventByte;
                                BitConverter.GetBytes((int)bunchOfEventLogs[k].eventData).CopyTo(readBytes, at + 8);
                            }
                            // Sets the offset to the data length so the outer loop ends after one
                            // pass.
                            i = (uint)(read_response_length - 5);
                        }
                    }
                    else if (ModbusMap != null && ModbusMap.TryGetValue(ModbusRegisters.EventLogSize, out ushort eventLogSizeRegister) && register == eventLogSizeRegister)
                    {
                        //Special case where the value of EventLogSize is not available in json file                          
                        byte[] returnBytes = new byte[2];
                        // Answers with the number of EventLogMemory entries rather than a file
                        // value; the register number is not advanced here.
                        var value = EventLogMemory.GetArrayLength();
                        ushort EventLogrecords = (ushort)value;
                        returnBytes = BitConverter.GetBytes(EventLogrecords);
                        if (BitConverter.IsLittleEndian)
                        {
                            returnBytes = returnBytes.Reverse().ToArray();
                        }
                        // The count lands as a big-endian word at the current data offset: 7
                        // records give 00 07.
                        Array.Copy(returnBytes, 0, readBytes, (i + DATA_START_INDEX), returnBytes.Length);
                        i = i + 2;
                    }
                    else
                    {
                        //plain numbers
                        
                        JsonElement regMap = root.GetProperty("RegisterMap");
                        // Looks up entries by the register's decimal number: register 11 reads
                        // RegisterMap["11"] and the value root["11"].
                        JsonElement currentRegisterMap = regMap.GetProperty(register.ToString());
                        // RegSize counts bytes: it sizes the default reply and is the amount the
                        // offset advances by.
                        var numOfBytes = currentRegisterMap.GetProperty("RegSize").GetUInt32();
                        var regType = currentRegisterMap.GetProperty("RegType").ToString();
                        JsonElement regcontent = root.GetProperty(register.ToString());
                        byte[] returnBytes = new byte[numOfBytes];
                        try
                        {
                            // Types other than string, uint8, uint16 and uint32 leave returnBytes
                            // as RegSize zero bytes.
                            if (regType == "string")
                            {
                                // Strings become ASCII bytes of whatever length the text has,
                                // independent of RegSize.
                                returnBytes = Encoding.ASCII.GetBytes(regcontent.ToString());
                            }
                            else if (regType == "uint8")
                            {
                                // uint8 values are widened to a two-byte big-endian word, so 5
                                // becomes 00 05.
                                returnBytes = BitConverter.GetBytes((short)regcontent.GetByte());
                                if (BitConverter.IsLittleEndian)
                                {
                                    returnBytes = returnBytes.Reverse().ToArray();
                                }
                            }
                            else if (regType == "uint16")
                            {
                                returnBytes = BitConverter.GetBytes(regcontent.GetUInt16());
                                if (BitConverter.IsLittleEndian)
                                {
                                    returnBytes = returnBytes.Reverse().ToArray();
                                }
                            }
                            else if (regType == "uint32")
                            {
                                // uint32 is copied in host order, which ReadUInt32FromDevice reads
                                // back unchanged.
                                returnBytes = BitConverter.GetBytes(regcontent.GetUInt32());
                            }
                        }
                        catch(Exception ex)
                        {
                            // Records the register type in the exception before logging and
                            // rethrowing.
                            if (!ex.Data.Contains("regType")) ex.Data.Add("regType", regType);
                            applicationLogger.Error(ex, "Failed to get contents of register");
                            throw;
                        }
                        Array.Copy(returnBytes, 0, readBytes, (i + DATA_START_INDEX), returnBytes.Length);
                        // The offset moves by RegSize while the next lookup uses register+1. For
                        // example, a count of 2 at register 11 with both sizes 2 fills bytes 3-4
                        // from "11" and bytes 5-6 from "12".
                        i = i + numOfBytes;
                        register++;
                    }
                }
                return readBytes;
            }
            catch (Exception ex)
            {
                // Tags the exception with the request bytes in hex, once, before rethrowing.
                if (!ex.Data.Contains("CommandBytes"))
                {
                    ex.Data.Add("CommandBytes", BitConverter.ToString(command));
                }
                applicationLogger.Error(ex, "Failed to read from virtual device");
                throw;
            }
        }

        /// <summary>
        /// Reads the start address from command bytes 2-3, high byte first, and adds 1 so it
        /// matches ModbusMap and the file's register keys: bytes 00 0A give register 11. A command
        /// shorter than four bytes throws, which is logged and rethrown.
        /// </summary>
        private ushort GetRegisterFromCommand(byte[] command)
        {
            try
            {
                ushort register;
                byte[] bytes = new byte[2]
                {
                command[3],command[2]
                };
                register = BitConverter.ToUInt16(bytes);
                register += 1;
                return register;
            }
            catch(Exception ex)
            {
                applicationLogger.Error(ex, "Failed to get register from command {value1}", BitConverter.ToString(command));
                throw;
            }
        }
        /// <inheritdoc/>
        public uint ReadUInt32FromDevice(byte[] command)
        {  
            // Skips the address, function code and byte-count slot, then converts the next four
            // bytes in host order, matching how uint32 registers are written.
            var registerBytes = ReadFromDevice(command);
            registerBytes = registerBytes.Skip(3).Take(4).ToArray();
            //convert to uint32 from little endian if needed
            uint uint32RegisterValue = BitConverter.ToUInt32(registerBytes);
            return uint32RegisterValue;
        }
        /// <inheritdoc/>
        public ushort ReadUInt16FromDevice(byte[] command)
        {
            var registerBytes = ReadFromDevice(command);
            // Reverses the first two data bytes so a big-endian reply word converts correctly on a
            // little-endian host: 00 05 gives 5.
            registerBytes = registerBytes.Skip(3).Take(2).Reverse().ToArray();
            //convert to uint16 from little endian if needed
            ushort uint16RegisterValue = BitConverter.ToUInt16(registerBytes);
            return uint16RegisterValue;
        }
        /// <inheritdoc/>
        public bool WriteBytesToDevice(byte[] command)
        {
            try 
            {
                // Only a write to the EventLogReadFwdControl register has an effect; every other
                // write is accepted unchanged and returns true.
                int register = GetRegisterFromCommand(command);
                // Indexes ModbusMap directly, so a null map or a missing key throws, is logged as
                // a warning and rethrown.
                if (register == ModbusMap[ModbusRegisters.EventLogReadFwdControl])
                {
                    // Bytes 7-8 of the command hold the written value, high byte first.
                    var writeControlValueBytes = command.Skip(7).Take(2).ToArray();
                    if (BitConverter.IsLittleEndian)
                    {
                        writeControlValueBytes = writeControlValueBytes.Reverse().ToArray();
                    }
                    int WriteControlValue = BitConverter.ToUInt16(writeControlValueBytes);
                    if (WriteControlValue == 1)
                    {

                        // Writing 1 rewinds the event log to its first record; other values leave
                        // the counter as it is.
                        EventLogBufferCounter = 0;

                    }
                }
            }
            catch (Exception ex)
            {
                applicationLogger.Warn(ex, "Failed to write to virtual device {value1}", DeviceHandle);
                throw;
            }
            return true;
        }
        ///<inheritdoc/>
        public bool CommunicationFailureFromDeviceFlag { get; set; }
        ///<inheritdoc/>
        public bool CrcCheckFailureFlag { get; set; }
        ///<inheritdoc/>
        public bool ModbusExceptionFlag { get; set; }

        #endregion
        #region private_stuff
        /// <summary>
        /// File name pattern to search for Virtual Device json files
        /// </summary>
        const string VirtualDeviceFileNamePattern = "*.json";
        /// <summary>
        /// Settings captured by the constructor, which GetAvailableHandles passes on to
        /// GetAllHandles.
        /// </summary>
        EvneLia.Helpers.IAppSettings _appSettings;
        #endregion
    }
}
