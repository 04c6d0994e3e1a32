/*
 * Finds pending upload files on a timer and announces the ones not yet being processed. On each
 * tick it stops the timer and clears the candidate bag. It then lists pending files through
 * LogFileHandler, drops those in the in-process bag, refills the candidates and publishes
 * PendingLogsFoundEvent when any remain. Finally it picks a random next interval and restarts the
 * timer. The constructor calls MoveAllInProgressFilesToPending once, before any scan can run.
 */
using ConnectCore;
using EvneLia.Helpers;
using AlveRio.Interfaces;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlveRio.WorkFlow;

public class PendingUploadFileScanner
{

    private readonly NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();

    private readonly ITimer _scanTimer;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAppSettings _appSettings;
    private List<string> _pendingLogFilesToScan;

    /// <summary>
    /// Cleared at the start of every scan, so a reader during a scan may see it empty or partly
    /// filled.
    /// </summary>
    private ConcurrentBag<string> _pendingLogFileCandidates;
    /// <summary>
    /// Stored by reference, so additions made by its owner are seen by the next scan.
    /// </summary>
    private readonly ConcurrentBag<string> _pendingFilesInProcess;

    /// <summary>
    /// 0 after construction, 1 after Start, 2 after Stop; it reads 2 while a scan is running
    /// because the scan stops the timer first.
    /// </summary>
    public int Scanning { get; private set; }

    public ConcurrentBag<string> PendingLogFileCandidates
    {
        get => _pendingLogFileCandidates;
        private set => _pendingLogFileCandidates = value;
    }

    /// <summary>
    /// Random.Next excludes its upper bound, so with the defaults the next interval falls between
    /// 33000 and 65999 ms.
    /// </summary>
    public int ScanIntervalMinMS { get; set; }
    public int ScanIntervalMaxMS { get; set; }

    private Random _scanRandom;

    public PendingUploadFileScanner(IEventAggregator eventAggregator, ITimer scanTimer, ConcurrentBag<string> pendingFilesInProcess)
    {
        _eventAggregator = eventAggregator;
        _scanTimer = scanTimer;
        _pendingFilesInProcess = pendingFilesInProcess;

        _pendingLogFileCandidates = new ConcurrentBag<string>();
        _scanTimer.RegisterHandler(SearchForPendingFiles);

        Scanning = 0;
        _scanRandom = new Random();

        ScanIntervalMinMS = 33000;
        ScanIntervalMaxMS = 66000;

        LogFileHandler fileHandler = new LogFileHandler();
        fileHandler.MoveAllInProgressFilesToPending();

        applicationLogger.Debug("Created Pending Files Scanner object");

    }

    public void Start()
    {
        applicationLogger.Debug("Starting pending file scan timer");
        _scanTimer.Start();
        Scanning = 1;
    }

    public void Stop()
    {
        applicationLogger.Debug("Stopping pending file scan timer");
        _scanTimer.Stop();
        Scanning = 2;
    }

    private void SearchForPendingFiles()
    {

        applicationLogger.Info("Scanning pending upload files");
        PublishAppEvent("Scanning devices pending upload to portal");

        // Stopping first keeps the timer from firing a second scan while this one runs.
        Stop();

        try
        {
            _pendingLogFileCandidates.Clear();

            LogFileHandler fileHandler = new LogFileHandler();

            _pendingLogFilesToScan = fileHandler.GetPendingUploadFiles();

            applicationLogger.Debug("Pending file candidates to scan: {@value1}", _pendingLogFilesToScan);

            // Except compares strings exactly and also drops duplicates, so "a.log" in process
            // does not exclude "A.log".
            _pendingLogFilesToScan = _pendingLogFilesToScan.Except(_pendingFilesInProcess).ToList();

            applicationLogger.Debug("Excluded pending files in process: {@value1}", _pendingFilesInProcess);
            applicationLogger.Debug("Pending files ready to scan: {@value1}", _pendingLogFilesToScan);

            foreach (var file in _pendingLogFilesToScan)
            {
                _pendingLogFileCandidates.Add(file);
            }

            applicationLogger.Info($"Found {_pendingLogFileCandidates.Count} new pending files");
            PublishAppEvent($"Found {_pendingLogFileCandidates.Count} devices pending upload to portal");

            if (_pendingLogFileCandidates.Any())
            {
                // The event carries no payload; subscribers read PendingLogFileCandidates.
                _eventAggregator.GetEvent<PendingLogsFoundEvent>().Publish();
            }


        }
        catch (Exception exception)
        {

            if (!exception.Data.Contains("PendingLogFiles"))
                exception.Data.Add("PendingLogFiles", _pendingLogFilesToScan?.Count);

            if (!exception.Data.Contains("PendingFilesInProcess"))
                exception.Data.Add("PendingFilesInProcess", _pendingFilesInProcess?.Count);

            applicationLogger.Error(exception, "Failed to scan pending upload files");
            // The rethrow skips the code below, so after a failed scan the timer stays stopped and
            // Scanning stays 2.
            throw;
        }


        _scanTimer.SetInterval(_scanRandom.Next(ScanIntervalMinMS, ScanIntervalMaxMS));

        applicationLogger.Debug("Finished Scanning pending upload files");
        Start();
    }

    private void PublishAppEvent(string message)
    {
        // Published on a thread-pool task, so the order in which messages arrive is not
        // guaranteed.
        Task.Run(() =>
        {
            _eventAggregator.GetEvent<AppInfoEvent>().Publish(message);
        });
    }

}
