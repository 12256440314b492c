namespace MeldaRo.ReportEngine.Birt.Utility
{
    /// <summary>
    /// Marks the storage environment the engine runs in; it has no members.
    /// </summary>
    public interface IStorageEnvironmentType
    {
    }
}
