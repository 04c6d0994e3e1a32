/*
 * Builds Modbus RTU request frames that read holding registers from, or write multiple registers
 * to, device address 1, and checks the CRC of response frames. Both builders subtract one from the
 * register number, add the fields high byte first, and then add a CRC-16 from CalculateCRC low
 * byte first. CheckResponse recomputes the same CRC with GetCRC over all but the last two bytes of
 * a response and compares it with those two bytes.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace AlveRio.Devices
{
    public class ModbusProtocol
    {
        // Create a logger for use in this class
        private static readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every frame built here carries unit address 1 as its first byte.
        /// </summary>
        private static readonly byte SlaveAddress = 0x01;

        /// <summary>
        /// These are the Modbus function codes: 0x03 reads holding registers and 0x10 writes
        /// multiple registers.
        /// </summary>
        private static readonly byte ReadCommand = 0x03;
        private static readonly byte WriteCommand = 0x10;

        /// <summary>
        /// Creates Bytes to be sent to T4 by Modbus for Read Command.
        /// </summary>
        /// <param name="registerAddress"> Logical Address of Read or Write By T4.</param>
        /// <param name="numberOfRegistersToRead">Reads these number of bytes from Device.</param>
        /// <returns>Formatted Bytes for Read or Write</returns>
        public static byte[] ConstructReadPacket(ushort registerAddress, ushort numberOfRegistersToRead)
        {
            try
            {
                List<byte> message = new List<byte>();
                ushort crc = 0;

                // Register numbers are taken one-based and sent zero-based, so register 1 goes on
                // the wire as 0x0000. Passing 0 wraps to 0xFFFF under default unchecked
                // arithmetic.
                registerAddress--;

                message.Add(SlaveAddress);

                message.Add(ReadCommand);

                // The address and the count are written high byte first, as Modbus requires. Only
                // the CRC is appended low byte first.
                message.Add(((byte)(registerAddress >> 8)));
                message.Add((byte)registerAddress);

                message.Add((byte)(numberOfRegistersToRead >> 8));
                message.Add((byte)numberOfRegistersToRead);

                // The CRC covers every byte added so far. For example, reading one register at
                // register 1 gives 01 03 00 00 00 01, and its CRC 0x0A84 appends as 84 0A.
                crc = CalculateCRC(message);
                message.Add((byte)crc);
                message.Add((byte)(crc >> 8));

                return message.ToArray();
            }
            catch (Exception exception)
            {
                applicationLogger.Error(exception, "Failed to create Modbus read command - Register {value1}, Number of registers to read {value2}", registerAddress, numberOfRegistersToRead);
                throw;
            }
        }

        /// <summary>
        /// Creates Bytes to be sent to T4 by Modbus for Write Command.
        /// </summary>
        /// <param name="registerAddress">Logical Address of Read or Write By T4.</param>
        /// <param name="numberOfRegistersToWrite">Writes these number of bytes into Device.</param>
        /// <param name="dataBytesToWrite">Data to be written into Device.</param>
        /// <returns>Formatted Bytes for Read or Write</returns>
        public static byte[] ConstructWritePacket(ushort registerAddress, int numberOfRegistersToWrite, byte[] dataBytesToWrite)
        {
            try
            {
                List<byte> message = new List<byte>();
                ushort crc = 0;

                registerAddress--;

                message.Add(SlaveAddress);

                message.Add(WriteCommand);

                message.Add(((byte)(registerAddress >> 8)));
                message.Add((byte)registerAddress);

                // The count is an int, but only its low 16 bits go into the frame.
                message.Add((byte)(numberOfRegistersToWrite >> 8));
                message.Add((byte)numberOfRegistersToWrite);

                // The byte count field keeps only the low byte of the data length, so a 256-byte
                // payload is declared as 0.
                message.Add((byte)dataBytesToWrite.Length);

                foreach (byte data in dataBytesToWrite)
                {
                    message.Add(data);
                }

                crc = CalculateCRC(message);
                message.Add((byte)crc);
                message.Add((byte)(crc >> 8));

                return message.ToArray();
            }
            catch (Exception exception)
            {
                applicationLogger.Error(exception, "Failed to create Modbus Write command - Register {value1}, Number of registers to read {value2}, Data {value3}", registerAddress, numberOfRegistersToWrite, dataBytesToWrite);
                throw;
            }
        }

        /// <summary>
        /// This is the Modbus CRC-16. It starts at 0xFFFF, XORs each byte into the low bits, then
        /// shifts right eight times, XORing 0xA001 whenever the bit shifted out is 1. An empty list
        /// returns 0 rather than 0xFFFF.
        /// </summary>
        private static ushort CalculateCRC(List<byte> elementList)
        {
            try
            {
                ushort retVal = 0xFFFF;
                int elementCount = elementList.Count;

                if (elementCount > 0)
                {
                    for (int i = 0; i < elementCount; i++)
                    {
                        retVal ^= elementList[i];

                        for (int j = 0; j < 8; j++)
                        {
                            if ((retVal & 0x01) == 0x01)
                            {
                                retVal >>= 1;
                                retVal ^= 0xA001;
                            }
                            else
                            {
                                retVal >>= 1;
                            }
                        }
                    }
                    return retVal;
                }
                else
                    return 0;
            }
            catch (Exception exception)
            {
                applicationLogger.Error(exception, "Failed to create CRC for Modbus packet");
                throw;
            }
        }

        /// <summary>
        /// API to Check Response from T4 for Errors.
        /// </summary>
        /// <param name="response">Response from T4 post Read or Write.</param>
        /// <returns>Bool</returns>
        public static bool CheckResponse(byte[] response)
        {
            byte[] bytCRC = new byte[2];

            // GetCRC leaves out the last two bytes, where the received CRC sits. It writes the low
            // byte to bytCRC[0] and the high byte to bytCRC[1], the same order the builders
            // append.
            GetCRC(response, ref bytCRC);

            // Returns true only when both CRC bytes match. A response shorter than two bytes gives
            // a negative index here and throws.
            if ((bytCRC[0] == response[response.Length - 2]) && (bytCRC[1] == response[response.Length - 1]))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Uses the same algorithm as CalculateCRC, but works on an array and stops before the
        /// final two bytes. Masking with 0x7FFF after the shift only clears bit 15, which a right
        /// shift of a 16-bit value already leaves at zero.
        /// </summary>
        private static void GetCRC(byte[] message, ref byte[] CRC)
        {
            ushort CRCFull = 0xFFFF;
            char CRCLSB;
            int i = 0;
            for (; i < (message.Length - 2); i++)
            {
                CRCFull = (ushort)(CRCFull ^ message[i]);
                for (int j = 0; j < 8; j++)
                {
                    CRCLSB = (char)(CRCFull & 0x0001);
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);

                    if (CRCLSB == 1)
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                }
            }
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }
    }
}
