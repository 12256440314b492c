/*
 * Reads PATUser rows by id or by server and lock state, and sets the lock flag or token with an
 * immediate save.
 */
using System.Collections.Generic;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using ValnoVik.DAC.Context;
using System.Linq;

namespace TelreNix.DAC.Implement
{
    public class PATUserDAC : IPATUserDAC
    {
        private ReportDbContext _dbContext;

        public PATUserDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        public PATUser getPATUserbyTokenId(long Id)
        {
            return _dbContext.PATUser.SingleOrDefault(x => x.Id == Id);
        }

        public void setPATUserLock(PATUser user, bool status)
        {
            // This persists only if user is tracked by this context, as one from
            // getPATUserbyTokenId is; SaveChanges also writes any other pending changes.
            user.Locked = status;
            _dbContext.SaveChanges();
        }

        public void setPATUserToken(PATUser user, string token)
        {
            user.TableauToken = token;
            _dbContext.SaveChanges();
        }

        public List<PATUser> getPATUsersbyServer(string Server, bool Locked)
        {
            return _dbContext.PATUser.Where(x => x.Locked == Locked && x.Server == Server).ToList();
        }
    }
}
