using ValnoVik.DAC.Context;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using System.Linq;

namespace TelreNix.DAC.Implement
{
    public class TabConfigDAC : ITabConfigDAC
    {
        private ReportDbContext _dbContext;

        public TabConfigDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public tableau_config getTableauConfig(long id)
        {
            return _dbContext.tableau_config.FirstOrDefault(x => x.id == id);
        }

        public tableau_config getActiveTableauConfig()
        {
            // First throws when no config has status true. With several active configs, no OrderBy
            // fixes which one comes back.
            return _dbContext.tableau_config.First(x => x.status);
        }
    }
}
