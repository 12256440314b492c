using System.Collections.Generic;
using MeldaRo.Entities;

namespace MeldaRo.ReportEngine.Birt.Engine
{
    /// <summary>
    /// Engine contract that renders a report, packs output into a zip and pushes files over SFTP.
    /// </summary>
    public interface IReportEngineCore
    {
        /// <summary>
        /// Overload taking one set of JSON and image inputs per page, numbered from 1; the pages
        /// are rendered into one report.
        /// </summary>
        void GenerateMainReport(string reportName, OutputType output, Dictionary<string, string> data, List<(int pageNumber, Dictionary<string, string> jsonData, Dictionary<string, string> imageData)> tuple, string commentsData);


        /// <summary>
        /// Overload taking JSON and image inputs as name-to-value maps.
        /// </summary>
        void GenerateMainReport(string reportName, OutputType output, Dictionary<string, string> data, Dictionary<string, string> jsonData, Dictionary<string, string> imageData, string commentsData);


        //Compress Method
        string CompressFile(List<string> filePaths, string zipFilePath, bool deleteInputFiles, bool encryptFile, string encryptionPassword = null);

        /// <summary>
        /// Upload target settings come from the job data map, not from separate parameters.
        /// </summary>
        void UploadFileToSftp(Dictionary<string, string> jobData, string filePath);
    }
}
