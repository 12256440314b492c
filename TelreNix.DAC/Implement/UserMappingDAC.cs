using ValnoVik.DAC.Context;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using System.Linq;

namespace TelreNix.DAC.Implement
{
    public class UserMappingDAC : IUserMappingDAC
    {
        private ReportDbContext _dbContext;

        public UserMappingDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        /// <summary>
        /// Both lookups return null when no row has the id.
        /// </summary>
        public UserMapping getUserMapping(long id)
        {
            return _dbContext.UserMapping.FirstOrDefault(x => x.id == id);
        }

        public GroupMapping getGroupMapping(long id)
        {
            // GroupMapping's key property is Id, unlike the lowercase id matched in
            // getUserMapping.
            return _dbContext.GroupMapping.FirstOrDefault(x => x.Id == id);
        }
    }
}
