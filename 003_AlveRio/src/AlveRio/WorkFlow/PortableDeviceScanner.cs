/*
 * Probes serial ports for supported devices on a timer. On each tick it stops the timer and gets
 * the port list from the shared communicator, minus ports listed as in process. For each port it
 * tries the configured baud rates with a fresh PortableDeviceCandidate, keeping the first
 * candidate that answers correctly. It publishes DevicesFoundEvent when any candidate was found,
 * reports progress as AppInfoEvent messages and restarts the timer at the end.
 */
using AlveRio.Interfaces;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvneLia.Helpers;
using ConnectCore;
using ConnectCore.Interfaces;

namespace AlveRio.WorkFlow;

public class PortableDeviceScanner
{
    private readonly NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();

    private readonly ITimer _scanTimer;
    /// <summary>
    /// A single communicator reused for every port and baud rate; each attempt changes its handle
    /// and baud before probing.
    /// </summary>
    private readonly IPortableCommunicator _scanCommunicator;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAppSettings _appSettings;

    public List<string> COMPortsToScan { get; private set; }
    public int Scanning { get; private set; }

    private ConcurrentBag<PortableDeviceCandidate> _deviceCandidates;
    /// <summary>
    /// Read by reference on each scan, so changes made by its owner affect the next scan.
    /// </summary>
    private readonly List<string> _comPortsInProcess;

    public ConcurrentBag<PortableDeviceCandidate> DeviceCandidates
    {
        get => _deviceCandidates;
        private set => _deviceCandidates = value;
    }



    public PortableDeviceScanner(IEventAggregator eventAggregator,
                                     IPortableCommunicator scanCommunicator,
                                     IAppSettings appSettings,
                                     ITimer scanTimer,
                                     List<string> comPortsInProcess)
    {
        _scanCommunicator = scanCommunicator;
        _eventAggregator = eventAggregator;
        _appSettings = appSettings;
        _scanTimer = scanTimer;
        _comPortsInProcess = comPortsInProcess;
        _deviceCandidates = new ConcurrentBag<PortableDeviceCandidate>();

        _scanTimer.RegisterHandler(SearchForDevices);
        Scanning = 0;

        applicationLogger.Trace("Created Portable Device Scanner object");

    }
  
    public void Start()
    {
        applicationLogger.Trace("Starting device scan timer");
        _scanTimer.Start();

        Scanning = 1;
    }


    public void Stop()
    {
        applicationLogger.Trace("Stopping device scan timer");
        _scanTimer.Stop();
        // 0 after construction, 1 after Start, 2 after Stop; it reads 2 for the whole scan.
        Scanning = 2;
    }

    /// <summary>
    /// Stops the timer so that scans do not overlap. When the port list cannot be read, the timer
    /// is started again, so the next scan tries again.
    /// </summary>
    private void SearchForDevices()
    {


        applicationLogger.Trace("Scanning COM Ports");
        PublishAppEvent("Scanning COM Ports");

        Stop();

        try
        {

            SetupListOfPortsToScan();

        }
        catch (Exception )
        {
            applicationLogger.Error("Failed to get list of COM Ports");
            PublishAppEvent("Failed to get COM Ports");
            // Restarting here means a failed port listing retries on the next tick, and the
            // earlier candidates are not cleared.
            Start();
            return;
        }
        

        applicationLogger.Debug($"Found {COMPortsToScan.Count} ports");

        PublishAppEvent($"Found {COMPortsToScan.Count} ports");

        // Cleared only once the port list is known, so subscribers see the previous results until
        // then.
        _deviceCandidates.Clear();

       

        foreach (var port in COMPortsToScan)
        {
            applicationLogger.Trace("Trying to scan " + port);

            // A valid device or a timeout ends the baud loop for this port, while other errors
            // move on to the next baud; with bauds 9600, 19200, a timeout at 9600 means 19200 is
            // never tried on that port.
            foreach (var baud in _appSettings.BaudRates)
            {

                applicationLogger.Debug($"Trying to scan {port} at {baud}.");
                PublishAppEvent($"Scanning {port} at {baud}.");

                try
                {

                    // Setting the handle or baud can throw; such a pair is skipped and the next
                    // baud is tried.
                    _scanCommunicator.DeviceHandle = port;
                    _scanCommunicator.BaudRate = baud;

                }
                catch (Exception c)
                {
                    if (!c.Data.Contains("COMPortName"))
                        c.Data.Add("COMPortName", port);

                    if (!c.Data.Contains("BaudRate"))
                        c.Data.Add("BaudRate", baud);

                    applicationLogger.Fatal(c, "Invalid configuration for COM port. Continuing execution");
                    PublishAppEvent($"Error configuring COM Port {port} at {baud}");
                    continue;

                }


                try
                {
                    // A new candidate per attempt, so a failed probe's object is simply dropped.
                    PortableDeviceCandidate portableDeviceCandidate = new();
                    bool validPortableDevice = portableDeviceCandidate.ScanPortForDevice(_scanCommunicator);
                    if (validPortableDevice)
                    {
                        applicationLogger.Debug($"Found a valid device on {port} at {baud}.");
                        _deviceCandidates.Add(portableDeviceCandidate);
                        break;
                    }
                }
                catch (TimeoutException te)
                {
                    if (!te.Data.Contains("COMPortName"))
                        te.Data.Add("COMPortName", port);

                    if (!te.Data.Contains("BaudRate"))
                        te.Data.Add("BaudRate", baud);

                    applicationLogger.Debug(te, "Serial port read/write timeout. Continuing execution");
                    PublishAppEvent($"Timed out reading data from COM Port {port} at {baud}");
                    break;
                }

                catch (Exception e)
                {

                    if (!e.Data.Contains("COMPortName"))
                        e.Data.Add("COMPortName", port);

                    if (!e.Data.Contains("BaudRate"))
                        e.Data.Add("BaudRate", baud);

                    applicationLogger.Error(e, "Failed to read from Serial port.");
                    PublishAppEvent($"Error reading data from COM Port {port} at {baud}");

                }

            }

        }

        applicationLogger.Debug($"Found {_deviceCandidates.Count} new devices");
        PublishAppEvent($"Found {_deviceCandidates.Count} new devices");

        if (_deviceCandidates.Any())
        {

            // The event carries no payload; subscribers read DeviceCandidates.
            _eventAggregator.GetEvent<DevicesFoundEvent>().Publish();
        }

        applicationLogger.Trace("Finished Scanning COM Ports");

        Start();

    }

    private void SetupListOfPortsToScan()
    {
        try
        {
            COMPortsToScan = _scanCommunicator.GetAllHandles(_appSettings);

            applicationLogger.Debug("COM Ports to scan {@value1}", COMPortsToScan);

            // Except compares exactly and removes duplicates, so "COM3" in process does not
            // exclude "com3".
            COMPortsToScan = COMPortsToScan.Except(_comPortsInProcess).ToList();

            applicationLogger.Debug("COM Ports in use: {@value1}", _comPortsInProcess);
            applicationLogger.Debug("COM Ports ready to scan {@value1}", COMPortsToScan);
        }
        catch (Exception e)
        {
            applicationLogger.Error(e, "Failed to list COM Ports for scanning");
            throw;
        }
        
    }

    private void PublishAppEvent(string message)
    {
        Task.Run(() =>
        {
            _eventAggregator.GetEvent<AppInfoEvent>().Publish(message);
        });
    }

}
