/*
 * Contract for listing a user's folders, all of them or those under one parent id.
 */
using System.Collections.Generic;
using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    public interface IFolderDAC
    {
        public List<Folder> getFoldersbyTabUserName(string tabUserName);
        public List<Folder> getFoldersbyTabUserAndParentId(string tabUserName, long? parId);
    }
}
