using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// Reads a Tableau server config by its id, or the active one (status true).
    /// </summary>
    public interface ITabConfigDAC
    {
        public tableau_config getTableauConfig(long id);
        public tableau_config getActiveTableauConfig();
    }
}
