/*
 * Declares storage-side report steps: naming the report file from job data, mapping an export type
 * or extension to an OutputType, updating folders, looking up a parent path, making an SFTP
 * request and emailing by generated ID.
 */
using System.Collections.Generic;
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;

namespace MeldaRo.ReportEngine.Birt.Service
{
    public interface IStorageService
    {
        void setReportFileName(Dictionary<string, string> jobData, bool onDemandFlag);

        OutputType getFileOutputType(string exportType);

        OutputType getFileOutputTypeFromExtension(string exportTypeExtension);
        long updateFolder(long folderId);
        FolderItem getParentPath(string tabUserName, string parentID);
        void InvokeSftpRequest(string filePath, Dictionary<string, string> jobData);
        void SendEmailById(long generatedId, int mailId, Dictionary<string, string> jobData);
    }
}
