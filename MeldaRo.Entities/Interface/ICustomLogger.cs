namespace MeldaRo.Entities.Interface
{
    /// <summary>
    /// Writes one line of the report engine's progress log.
    /// </summary>
    public interface ICustomLogger
    {
        public void Info(string message);
    }
}
