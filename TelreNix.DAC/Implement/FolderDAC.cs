/*
 * Returns Folder rows whose CreateUser equals a given user name, optionally narrowed to one parent
 * folder id.
 */
using System.Collections.Generic;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using ValnoVik.DAC.Context;
using System.Linq;

namespace TelreNix.DAC.Implement
{
    public class FolderDAC:IFolderDAC
    {
        private ReportDbContext _dbContext;

        public FolderDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        public List<Folder> getFoldersbyTabUserName(string tabUserName)
        {
            return _dbContext.Folder.Where(x => x.CreateUser == tabUserName).ToList();
        }
        public List<Folder> getFoldersbyTabUserAndParentId(string tabUserName, long? parId)
        {
            // A null parId selects rows whose ParentFolderId is null, not all of the user's
            // folders.
            return _dbContext.Folder.Where(x => x.CreateUser == tabUserName && x.ParentFolderId == parId)
                .ToList();
        }
    }
}
