using System;
using System.IO;
using NUnit.Framework;

/// <summary>
/// Points LocalApplicationData (XDG_DATA_HOME on Linux) at a temporary folder for the whole run,
/// so no test touches the real settings, logs or demo files.
/// </summary>
[SetUpFixture]
public class TestDataHome
{
    public static string Folder { get; private set; }

    [OneTimeSetUp]
    public void PointDataHomeAtTemporaryFolder()
    {
        Folder = Path.Combine(Path.GetTempPath(), "garlerex-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
    }

    [OneTimeTearDown]
    public void RemoveTemporaryFolder()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
