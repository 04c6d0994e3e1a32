namespace GarleRex.PoolFleetMode.Interfaces
{
    /// <summary>
    /// Rapid assignment in pool-fleet mode: an operator enters an id, the best free device is
    /// lit for that operator and assigned once the operator confirms. It works through the events
    /// it subscribes to, so callers only hold it.
    /// </summary>
    public interface IPoolFleetModeManager
    {
    }
}
