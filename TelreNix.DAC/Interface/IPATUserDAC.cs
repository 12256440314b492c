/*
 * Contract for finding PATUser rows by id or by server and lock state, and updating token or lock.
 */
using System.Collections.Generic;
using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    public interface IPATUserDAC
    {
        public PATUser getPATUserbyTokenId(long Id);

        public void setPATUserToken(PATUser user, string token);

        public void setPATUserLock(PATUser user, bool status);

        public List<PATUser> getPATUsersbyServer(string Server, bool Locked);
    }
}
