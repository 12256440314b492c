using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// Reads one Tableau server config by its id.
    /// </summary>
    public interface ITabConfigDAC
    {
        public tableau_config getTableauConfig(long id);
    }
}
