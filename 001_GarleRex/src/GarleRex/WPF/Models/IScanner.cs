namespace GarleRex.WPF.Models
{
    /// <summary>
    /// The scanner that ConnectMainViewModel.scanner holds; nothing calls a member of it.
    /// </summary>
    public interface IScanner
    {
    }
}
