using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// The Tableau settings stored for a server.
    /// </summary>
    public interface IExportService
    {
        public tableau_config getTableauConfigByServer(string server, bool status);
    }
}
