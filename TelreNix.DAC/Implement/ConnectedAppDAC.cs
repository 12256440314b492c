/*
 * Looks up one ConnectedApp row by site name and tab configuration id through the injected
 * ReportDbContext.
 */
using ValnoVik.DAC.Context;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using System.Linq;

namespace TelreNix.DAC.Implement
{
    public class ConnectedAppDAC: IConnectedAppDAC
    {
        private ReportDbContext _dbContext;

        public ConnectedAppDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        public ConnectedApp getConnectedAppBySiteNameAndTabConfigId(string siteName, long tabConfigId)
        {
            // Returns null on no match; with no ordering, the database decides which of several
            // matches comes first.
            return _dbContext.ConnectedApp.FirstOrDefault(x => x.SiteName == siteName && x.TabConfigId == tabConfigId);
        }
    }
}
