/*
 * Builds a database record for a finished report job from a string dictionary of job settings and
 * saves it through the injected report service, returning the long that service gives back.
 * SaveGeneratedReportName maps the numeric export type to a file extension, switches to "zip" for
 * encrypted jobs or combined multi-export mail, then picks the stored file name and parses the
 * ids. OutputTypeExtensions supplies the extension strings used in that mapping.
 */
using TelreNix.DAC.Interface;
using MeldaRo.Entities;
using Newtonsoft.Json;
using MeldaRo.Entities.DbModels;

namespace MeldaRo.ReportEngine.Birt.Service;
public class RepositoryService : IRepositoryService
{
	TelreNix.DAC.Interface.IReportService _dbReportService;
    public RepositoryService(TelreNix.DAC.Interface.IReportService dbReportService) 
	{
        _dbReportService = dbReportService;
    }
	public long SaveGeneratedReportName(Dictionary<string, string> jobData)
    {
        Console.WriteLine("Inside SaveGeneratedReportName() : " + jobData[ReportConstants.EXPORTTYPE]);

        string selectedOutType;
       
        // Int32.Parse throws on a non-numeric value; codes 7 and 8 are matched by number, and any
        // unmatched code falls back to pdf.
        switch (Int32.Parse(jobData[ReportConstants.EXPORTTYPE]))
        {
            case (int)OutputType.PDF:
                selectedOutType = OutputType.PDF.GetExt();
                Console.WriteLine("PDF check selectedOutType : " + selectedOutType);
                break;
            case (int)OutputType.XLSX:
                selectedOutType = OutputType.XLSX.GetExt();
                Console.WriteLine("XLSX check selectedOutType : " + selectedOutType);
                break;
            case (int)OutputType.DOCX:
                selectedOutType = OutputType.DOCX.GetExt();
                break;
            case (int)OutputType.PPT:
                selectedOutType = OutputType.PPT.GetExt();
                break;
            case (int)OutputType.HTML:
                selectedOutType = OutputType.HTML.GetExt();
                break;
            case (int)OutputType.CSV:
                selectedOutType = OutputType.CSV.GetExt();
                break;
            case 7: // combined zip file  
                selectedOutType = "zip";
                break;
            case 8: // XLS
                selectedOutType = "xls";
                break;
            default:
                selectedOutType = OutputType.PDF.GetExt();
                break;
        }


        bool isEncryptionEnabled = false;
        try
        {
            // A missing key makes the indexer throw, which the catch rethrows as CustomExeption
            // with code 500, as it does for a value bool.Parse rejects, such as "yes".
            string? isEncryptionEnabledString = jobData["isEncryptionEnabled"];
            if (isEncryptionEnabledString != null)
            {
                isEncryptionEnabled = bool.Parse(isEncryptionEnabledString);
            }
        }
        catch (Exception ex)
        {
            throw new CustomExeption(500, "Error parsing encryption flag: " + ex.Message, ex.StackTrace, true);
        }
    
        Console.WriteLine("Inside SaveGeneratedReportName() : " + jobData[ReportConstants.EXPORTTYPE]);
        // && binds tighter than ||, so encryption alone forces zip; otherwise zip is chosen only
        // when separate mail is not "true" and there is more than one export, e.g. SEPARATEMAIL
        // "False" with EXPORTLENGTH 3 gives zip.
        if (isEncryptionEnabled || ! "true".Equals(jobData[ReportConstants.SEPARATEMAIL].ToLower()) && Int32.Parse(jobData[ReportConstants.EXPORTLENGTH]) > 1)

        {
            Console.WriteLine("Inside SaveGeneratedReportName(), combined mail zip format : " + jobData[ReportConstants.EXPORTTYPE]);
            selectedOutType = "zip";
        }

        Console.WriteLine("Selected OutType : " + selectedOutType);

        Console.WriteLine("Check Encryption : " + jobData["isEncryptionEnabled"]);
        string fileName;
        // Encrypted jobs keep the name of the file at filePath; other jobs use the saved report
        // name with each ';' escaped as %3B plus the extension, e.g. "Sales;Q1" with xlsx becomes
        // "Sales%3BQ1.xlsx".
        if (Boolean.Parse(jobData["isEncryptionEnabled"])){
            fileName = Path.GetFileName(jobData["filePath"]);
        } else
            fileName = jobData[ReportConstants.SAVEDREPORTNAME].Replace(";", "%3B") + "." + selectedOutType;

        Console.WriteLine("Check fileName : " + fileName);

        long reportConfigId = Int64.Parse(jobData[ReportConstants.CONFIGID]);
        long reportJobId = Int64.Parse(jobData[ReportConstants.JOBID]);
        // A folder id of zero or below is stored as null.
        long? folderId = Int64.Parse(jobData[ReportConstants.FOLDERID]) > 0 ? Int64.Parse(jobData[ReportConstants.FOLDERID]) : null;
        string folderPath = jobData[ReportConstants.FOLDERPATH];
        string reportGenerationDatetime = jobData[ReportConstants.REPORTGENERATEDATETIME];

        GeneratedReport generatedReport = new GeneratedReport(reportConfigId, reportJobId, fileName, folderId, folderPath, reportGenerationDatetime);
        return _dbReportService.saveGeneratedReportName(generatedReport);
    }
}
//utility for (OutputType) enum to string
public static class OutputTypeExtensions
{
    /// <summary>
    /// Returns the lowercase extension for each listed enum value; any other value gets "pdf".
    /// </summary>
    public static string GetExt(this OutputType outputType)
    {
        switch (outputType)
        {
            case OutputType.ZIP:
                return "zip";
            case OutputType.PDF:
                return "pdf";
            case OutputType.XLSX:
                return "xlsx";
            case OutputType.DOCX:
 
                return "docx";
            case OutputType.PPT:
                return "ppt";
            case OutputType.HTML:
                return "html";
            case OutputType.CSV:
                return "csv";
            default:
                return "pdf";
        }
    }
}
