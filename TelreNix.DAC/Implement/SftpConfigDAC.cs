using ValnoVik.DAC.Context;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using System.Linq;

namespace TelreNix.DAC.Implement
{
    /// <summary>
    /// Reads only; nothing here calls SaveChanges on the context passed in.
    /// </summary>
    public class SftpConfigDAC : ISftpConfigDAC
    {
        private ReportDbContext _dbContext;

        public SftpConfigDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public SftpConfig getSftpInfo(long id)
        {
            return _dbContext.SftpConfig.FirstOrDefault(x => x.id == id);
        }
    }
}
