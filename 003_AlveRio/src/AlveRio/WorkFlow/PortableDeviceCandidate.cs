/*
 * Probes one communicator port for a supported device. ScanPortForDevice opens the handle, sends
 * Constants.scanCommand, reads the reply and parses it, and the finally block closes the handle
 * whether or not any step throws. When the reply is 69 bytes long and its name field appears in
 * Constants.ProductTypesList, the name, serial, handle and baud rate are stored in the properties
 * and true is returned. Otherwise those properties keep their earlier values and false is
 * returned. Each step adds the port name and baud rate to exception Data before rethrowing.
 */
using ConnectCore;
using ConnectCore.Interfaces;
using System;
using System.IO.Ports;
using System.Text;

namespace AlveRio.WorkFlow;

public class PortableDeviceCandidate
{
    private readonly NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();

    public string DeviceName { get; set; }
    public string SerialNumber { get; set; }  
    public string DeviceHandle { get; set; }
    public int BaudRate { get; set; }

    /// <summary>
    /// Holds the communicator passed in, not a copy, so later changes to that communicator's handle
    /// or baud show here.
    /// </summary>
    public IPortableCommunicator PortableCommunicator { get; set; }

    public bool ScanPortForDevice(IPortableCommunicator communicator)
    {
        applicationLogger.Trace("Scanning port using {@value1}", communicator);
        PortableCommunicator = communicator;

        bool validDevice = false;

        try
        {

            OpenDeviceComms();
            byte[] responseFromDevice = SendScanCommandAndReadResponseFromDevicePort();
            validDevice = InterpretScanResponse(responseFromDevice);

        }
        catch(Exception e)
        {
            applicationLogger.Error(e, "Failed to scan port for a device");
            throw;
        }
        finally
        {
            // Runs even after a failure; if closing throws, that exception replaces any exception
            // already in flight.
            CloseDeviceComms();
            
        }

        applicationLogger.Trace("Done Scanning port using {@value1}", communicator);

        return validDevice;
    }

    private void CloseDeviceComms()
    {
        applicationLogger.Debug("Closing COMMS for {@value1}", PortableCommunicator);

        try
        {
            PortableCommunicator.CloseDeviceHandle();

        }
        catch (Exception e)
        {
            if (!e.Data.Contains("COMPortName"))
                e.Data.Add("COMPortName", PortableCommunicator.DeviceHandle);

            if (!e.Data.Contains("BaudRate"))
                e.Data.Add("BaudRate", PortableCommunicator.BaudRate);

            applicationLogger.Error(e, "Failed to Close communicator port.");
            throw;
        }
    }

    private byte[] SendScanCommandAndReadResponseFromDevicePort()
    {
        applicationLogger.Trace("Sending Scan command and checking response.");
        byte[] responseFromDevice;
        try
        {

            applicationLogger.Debug($"Sending scan command to {PortableCommunicator.DeviceHandle}" +
                $"at {PortableCommunicator.BaudRate}. Command: {BitConverter.ToString(Constants.scanCommand)}");

            //if this returns empty bytes, then that means com port is present in list, but it doesn't hold a device
            responseFromDevice = PortableCommunicator.ReadFromDevice(Constants.scanCommand);

            applicationLogger.Debug($"Received response from {PortableCommunicator.DeviceHandle} " +
                $"at {PortableCommunicator.BaudRate}. Response: {BitConverter.ToString(responseFromDevice)}");

            applicationLogger.Debug($"Length of response bytes {responseFromDevice.Length} ");

        }
        catch (Exception e)
        {

            if (!e.Data.Contains("COMPortName"))
                e.Data.Add("COMPortName", PortableCommunicator.DeviceHandle);

            if (!e.Data.Contains("BaudRate"))
                e.Data.Add("BaudRate", PortableCommunicator.BaudRate);

            applicationLogger.Error(e, "Failed to send/read scan command/response.");
            throw;

        }
        applicationLogger.Trace("Done sending Scan command and checking response.");

        return responseFromDevice;
    }

    private void OpenDeviceComms()
    {
        applicationLogger.Debug("Opening Comms Port {@value1}", PortableCommunicator);

        try
        {


            PortableCommunicator.OpenDeviceHandle();

        }

        catch (Exception e)
        {

            if (!e.Data.Contains("COMPortName"))
                e.Data.Add("COMPortName", PortableCommunicator.DeviceHandle);

            if (!e.Data.Contains("BaudRate"))
                e.Data.Add("BaudRate", PortableCommunicator.BaudRate);

            applicationLogger.Error("Failed to open Comms for {@value1}", PortableCommunicator);
            throw;

        }

        applicationLogger.Trace("Done Opening Device Port {@value1}", PortableCommunicator);
    }



    /// <summary>
    /// Reads only a reply of exactly 69 bytes: the name comes from bytes 3 to 18 and the serial
    /// from bytes 51 to 66, e.g. serial loop index 48 reads byte 51 into slot 0; other bytes are
    /// ignored.
    /// </summary>
    private bool InterpretScanResponse(byte[] responseFromDevice)
    {
        applicationLogger.Trace("Interpreting scan response, {@value1}", PortableCommunicator);

        try
        {
            var validDeviceCandidate = false;

            //this works for all HAR/Micropac models since all have same scan response.
            if (responseFromDevice != null && responseFromDevice.Length == 69)
            {

                byte[] deviceName = new byte[16];
                byte[] deviceSerialNumber = new byte[16];

                var index = 0;


                for (index = 0; index < 16; index++)
                {
                    deviceName[index] = responseFromDevice[index + 3];
                }

                for (index = 48; index < 64; index++)
                {
                    deviceSerialNumber[index - 48] = responseFromDevice[index + 3];
                }

                // NUL padding becomes spaces and is then trimmed, e.g. "ABC" followed by 13 NULs
                // gives "ABC".
                string tempDeviceName = System.Text.Encoding.ASCII.GetString(deviceName).Replace('\0', ' ').Trim();

                applicationLogger.Info("Device name from parsed reponse from {@value1} is {value2}", PortableCommunicator, tempDeviceName);

                // Must match a list entry exactly after trimming; a name not in the list leaves
                // every property unchanged.
                if (Constants.ProductTypesList.Contains(tempDeviceName))
                {
                    applicationLogger.Info("Found a valid device " + tempDeviceName +" on " + PortableCommunicator.DeviceHandle);
                   

                    SerialNumber = Encoding.ASCII.GetString(deviceSerialNumber).Replace('\0', ' ').Trim();

                    //changing \ to - so that hash file name can be created successfully.
                    SerialNumber = SerialNumber.Replace('\\', '-');
                    //changing / to - so that hash file name can be created successfully.
                    SerialNumber = SerialNumber.Replace('/', '-');

                    applicationLogger.Info("Serial Number from parsed reponse from {@value1} is {value2}", PortableCommunicator, SerialNumber);

                    // These are set only on a match, after SerialNumber, so a false result leaves
                    // them as they were before the call.
                    DeviceName = tempDeviceName;
                    DeviceHandle = PortableCommunicator.DeviceHandle;
                    BaudRate = PortableCommunicator.BaudRate;

                    validDeviceCandidate = true;

                }

            }
            applicationLogger.Trace("Done Interpreting scan response, {@value1}. Valid device found: {value2}", PortableCommunicator, validDeviceCandidate);

            return validDeviceCandidate;

        }
        catch (Exception e)
        {
            if (!e.Data.Contains("ScanCommandResponseByteArray"))
                e.Data.Add("ScanCommandResponseByteArray", BitConverter.ToString(responseFromDevice));

            applicationLogger.Error(e, "Failed to parse device response.");
            throw;
        }
    }

}
