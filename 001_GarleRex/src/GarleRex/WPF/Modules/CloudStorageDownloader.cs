namespace GarleRex.WPF.Modules
{
    /// <summary>
    /// The portal storage account that ShellViewModel holds a field of; nothing calls a member of it.
    /// </summary>
    public class cloudStorageDownloader
    {
    }
}
