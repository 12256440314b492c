/*
 * Runs report jobs started by a schedule, by a burst of users or on demand, from loading the job
 * through rendering, delivery and history. generateReport loads the job data and checks and moves
 * the config status. It then either runs the report once per burst user or passes the job to
 * GetReportGenerationAsync, which generateOnDemandReport also enters directly.
 * GetReportGenerationAsync locks a PAT user when needed and splits the job by user mapping, filter
 * value, page or export type, calling RunReportInBackground for each part. RunReportInBackground
 * fetches and types the data, renders it, and for scheduled runs saves, mails, zips, uploads and
 * writes history through LogReportGenerateHistory and GetLogContents. One jobData dictionary is
 * changed in place along this path and carries state from step to step, while
 * CheckAndUpdateConfigStatus computes the next run and writes the config status.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using MeldaRo.Entities.Interface;
using MeldaRo.ReportEngine.Birt.Engine;
using MeldaRo.ReportEngine.Birt.Utility;
using MeldaRo.TableauEngine.Interface;
using DbReportService = TelreNix.DAC.Interface.IReportService;

namespace MeldaRo.ReportEngine.Birt.Service
{
    /// <summary>
    /// Instance fields such as rootData, _triggerType, rptName and rptPath are written during each
    /// run, so calls on the same instance see each other's values.
    /// </summary>
    public class ReportService : IReportService
    {
        private ICustomLogger _logger;
        private IStorageService _storageService;
        private TelreNix.DAC.Interface.IExportService _exportService;
        private ITableauFactoryService _tableauService;
        private IRepositoryService _repositoryService;
        private DbReportService _dbReportService;
        private IReportEngineCore _reportEngineCore;
        private TelreNix.DAC.Interface.IMailTableDAC _mailTableDAC;
        /// <summary>
        /// Pages gathered for a paginated report: each entry holds a page number starting at 1, the
        /// data sets fetched for one filter value and that page's images. It lives on the instance,
        /// so each paginated run clears it first and renders it once at the end.
        /// </summary>
        private List<(int, Dictionary<string, string>, Dictionary<string, string>)> rootData;
        private TelreNix.DAC.Interface.IPATUserDAC _patUserDAC;
        private TelreNix.DAC.Interface.ISftpConfigDAC _sftpDAC;
        private TelreNix.DAC.Interface.IStorageConfigDAC _storageConfigDAC;
        private TelreNix.DAC.Interface.IUserMappingDAC _userMappingDAC;
        private TelreNix.DAC.Interface.IReportGenerateHistoryDAC _reportGenerationHistoryDAC;

        private readonly String DATE_FORMAT_1 = "MM-dd-yyyy_HH_mm_ss";
        public String rptPath = "";
        public String rptName = "";
        public String templatesPath = "";

        /// <summary>
        /// Set by generateReport and read later by GetLogContents when history rows are built; only
        /// the value "Run-Now" is recorded as itself.
        /// </summary>
        private string _triggerType;
        private int concurrentJobs;
        /// <summary>
        /// currentJobIds and concurrentJobs are changed together, under a lock on currentJobIds, in
        /// addJob and removeJob.
        /// </summary>
        private HashSet<string> currentJobIds = new HashSet<string>();
        /// <summary>
        /// Static, so one lock is shared by every instance of this class in the process, not only
        /// this one.
        /// </summary>
        private static readonly object PatUserLock = new object();
        private bool annotateEnabled;
        private string annotateEndpoint;

        public ReportService(
            TelreNix.DAC.Interface.IReportGenerateHistoryDAC reportGenerateHistoryDAC,
            TelreNix.DAC.Interface.IUserMappingDAC userMappingDAC,
            TelreNix.DAC.Interface.IStorageConfigDAC storageConfigDAC,
            TelreNix.DAC.Interface.ISftpConfigDAC sftpConfigDAC,
            TelreNix.DAC.Interface.IMailTableDAC mailTableDAC,
            IStorageService storageService,
            TelreNix.DAC.Interface.IExportService exportService,
            ITableauFactoryService tableauService,
            IRepositoryService repositoryService,
            DbReportService dbReportService,
            IReportEngineCore reportEngineCore,
            ICustomLogger logger,
            TelreNix.DAC.Interface.IPATUserDAC patUserDAC)
        {
            _logger = logger;
            _storageService = storageService;
            _exportService = exportService;
            _tableauService = tableauService;
            _repositoryService = repositoryService;
            _dbReportService = dbReportService;
            _reportEngineCore = reportEngineCore;
            rootData = new List<(int, Dictionary<string, string>, Dictionary<string, string>)>();
            _patUserDAC = patUserDAC;
            _mailTableDAC = mailTableDAC;
            _sftpDAC = sftpConfigDAC;
            _storageConfigDAC = storageConfigDAC;
            _userMappingDAC = userMappingDAC;
            _reportGenerationHistoryDAC = reportGenerateHistoryDAC;
        }

        public void generateOnDemandReport(Dictionary<string, string> jobData)
        {
            String jobId = String.Empty;
            try
            {
                // The id joins ASUSER, a random number from 10000 to 10000000 and the client stamp
                // with underscores. If a key is missing, the indexer throws before jobId is set,
                // so the finally block removes nothing.
                jobId = $"{jobData[ReportConstants.ASUSER]}_{getRandomIntegerBetweenRange()}_{getClientDTStampForreptdesign(jobData[ReportConstants.CLIENT_OFFSET])}";
                // Marking the job on demand keeps USERTOKEN in the data and skips the export-type
                // loop in GetReportGenerationAsync. RunReportInBackground then takes the output
                // type from a file extension and skips the save, mail and SFTP steps.
                jobData["isOnDemand"] = "true";
                addJob(jobId);

                // GetReportGenerationAsync contains no await, so it runs to completion on this
                // thread, and GetResult rethrows its exception directly rather than wrapped in an
                // AggregateException.
                GetReportGenerationAsync(jobData).GetAwaiter().GetResult();
            }
            catch (CustomExeption e)
            {
                _logger.Info(e.ToString());
                // Both handlers log and rethrow as CustomExeption, keeping the status code of a
                // CustomExeption and using 500 for anything else.
                throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
            }
            catch (Exception e)
            {
                _logger.Info(e.ToString());
                throw new CustomExeption(500, e.Message, e.StackTrace, true);
            }
            finally
            {
                if (!String.IsNullOrEmpty(jobId))
                {
                    removeJob(jobId);
                }
            }
        }

        public void generateReport(String jobID, String triggerType)
        {
            long configId = 0;
            int configStatus = 0;
            bool statusUpdated = false;
            Dictionary<string, string> jobData = null;

            try
            {
                _logger.Info("New report generation request");
                // A null result means no job is stored under jobID and leads to the 400 error at
                // the end of this method.
                jobData = _dbReportService.GetJobData(jobID);
                if (jobData != null)
                {
                    // The report record is only checked for existence; none of its fields are used
                    // below.
                    DxReports report = _dbReportService.GetReportItemByName(jobData[ReportConstants.REPORTNAME]);

                    if (report == null)
                    {
                        throw new CustomExeption(400, "Report Information not found");
                    }

                    // The status flags start as "false" so that history written on failure always
                    // finds them. ALLEXPORTTYPE starts empty and is filled once the export types
                    // are split.
                    jobData[ReportConstants.DELIVERYSTATUS] = ReportConstants.FALSE;
                    jobData[ReportConstants.MAILDELIVERYSTATUS] = ReportConstants.FALSE;
                    jobData[ReportConstants.SFTPDELIVERYSTATUS] = ReportConstants.FALSE;
                    jobData[ReportConstants.CREATIONSTATUS] = ReportConstants.FALSE;
                    jobData[ReportConstants.ALLEXPORTTYPE] = "";


                    _triggerType = triggerType;
                    DateTime iDate = DateTime.UtcNow;
                    jobData[ReportConstants.REPORTGENSTART] = iDate.ToString("yyyy-MM-dd HH:mm:ss");
                    // The "status" key must be present and an integer; only 0 lets the job run.
                    configStatus = int.Parse(jobData["status"]);
                    if (jobData != null) { configId = long.Parse(jobData[ReportConstants.CONFIGID]); }
                    _logger.Info($"Config Status for Config ID {configId}: {configStatus}");
                    // With afterFlag 0, the check only computes NEXTSCHEDULERUN into jobData and
                    // returns configStatus, so a positive configId returns 0 and the run goes
                    // ahead. A configId of 0 or less returns -1, and the job is skipped with a log
                    // line.
                    if (configStatus == 0 && CheckAndUpdateConfigStatus(configId, 0, configStatus, jobData) == 0)
                    {
                        try
                        {
                            addJob(configId.ToString());

                            _logger.Info($"Updating config status for config ID: {configId} to 3");
                            // Status 3 is written before any work starts. It stays until
                            // CheckAndUpdateConfigStatus with afterFlag 1 replaces it, either on
                            // success or in the catch blocks below.
                            _dbReportService.UpdateConfigStatus(configId, 3);

                            _logger.Info($"Current Thread name : " + Thread.CurrentThread.Name);
                            if (_dbReportService.IsReportBurstJob(jobID))
                            {
                                ReportBurstConfigureWrapper burstJobData = _dbReportService.GetReportBurstJobData(jobID);
                                // The burst wrapper brings its own job data, which replaces what
                                // GetJobData returned, so the start time is written again and the
                                // burst flag and authentication are added to it.
                                jobData = burstJobData.JobData;

                                jobData[ReportConstants.REPORTGENSTART] = iDate.ToString("yyyy-MM-dd HH:mm:ss");
                                jobData[ReportConstants.IS_REPORT_BURST_JOB] = "true";
                                jobData = _tableauService.SetTableauAuth(jobData);
                                // Each burst entry runs to completion before the next one starts;
                                // the config status is updated and the job removed once, after all
                                // entries.
                                foreach (report_burst_configure_table reportBurstConfigure in burstJobData.ReportBurstConfigure)
                                {
                                    ReportBurstUserType userType = (ReportBurstUserType)reportBurstConfigure.user_type;

                                    if (userType == ReportBurstUserType.TABLEAUUSERS)
                                    {
                                        // The users column holds a JSON array of strings; each
                                        // name becomes one run.
                                        List<string> users = new List<string>(JsonConvert.DeserializeObject<string[]>(reportBurstConfigure.users));
                                        RunReportBurstInBackground(jobData, reportBurstConfigure, users)
                                            .GetAwaiter().GetResult();
                                    }
                                    else if (userType == ReportBurstUserType.TABLEAUUSERGROUPS)
                                    {
                                        // For TABLEAUUSERGROUPS the users column holds group
                                        // names. Each group is expanded through the dashboard
                                        // service, and the same user can appear in more than one
                                        // group.
                                        List<string> groups = new List<string>(JsonConvert.DeserializeObject<string[]>(reportBurstConfigure.users));
                                        List<string> users = new List<string>();
                                        foreach (string group in groups)
                                        {
                                            users.AddRange(_tableauService.GetUsersInGroup(jobData, group));
                                        }
                                        RunReportBurstInBackground(jobData, reportBurstConfigure, users)
                                            .GetAwaiter().GetResult();
                                    }
                                }
                                // The status is finalised once, after every burst entry. A failure
                                // in any entry jumps to the catch and skips the entries after it.
                                CheckAndUpdateConfigStatus(configId, 1, configStatus, jobData); 
                                removeJob(configId.ToString());
                            }
                            else
                            {
                                // The overload with the extra flag only logs the export type
                                // before running the same generation.
                                GetReportGenerationAsync(jobData, true).GetAwaiter().GetResult();
                                CheckAndUpdateConfigStatus(configId, 1, configStatus, jobData);
                                removeJob(configId.ToString());
                            }
                        }
                        catch (CustomExeption e)
                        {
                            CheckAndUpdateConfigStatus(configId, 1, configStatus, jobData);
                            // statusUpdated stops the outer handlers from computing and writing
                            // the status a second time.
                            statusUpdated = true;
                            jobData[ReportConstants.EXCEPTION] = e.ToString();
                            jobData[ReportConstants.CREATIONSTATUS] = "false";
                            // The failure is saved to history with the exception text before
                            // rethrowing. In combined mode an ALLEXPORTTYPE that is still empty
                            // here yields one row with an empty export type.
                            LogReportGenerateHistory(jobData);
                            removeJob(configId.ToString());

                            _logger.Info("Error while generation: " + e.Message);
                            throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
                        }
                        catch (Exception e)
                        {
                            CheckAndUpdateConfigStatus(configId, 1, configStatus, jobData);
                            statusUpdated = true;
                            jobData[ReportConstants.EXCEPTION] = e.ToString();
                            jobData[ReportConstants.CREATIONSTATUS] = "false";
                            LogReportGenerateHistory(jobData);
                            removeJob(configId.ToString());

                            _logger.Info("Error while generation: " + e.Message);
                            throw new CustomExeption(500, e.Message, e.StackTrace, true);
                        }

                    }
                    else
                    {
                        // A status other than 0, or a pre-check that does not return 0, only logs;
                        // nothing is written to the store.
                        _logger.Info($"Skipping report generation for Config ID {configId} with status - {configStatus}");
                    }
                }
                else
                {
                    _logger.Info("Job Data not found");
                    _logger.Info("Job Data not found " + jobID);
                    throw new CustomExeption(400, "Job Data not found", "", true);
                }
            }
            catch (CustomExeption e)

            {
                // The outer handlers update the status unless the inner handler already did so.
                // With configId 0, for example when job data is missing, the update returns -1
                // and does nothing.
                if (!statusUpdated) { CheckAndUpdateConfigStatus(configId, 1, configStatus, jobData); }
                throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
            }
            catch (Exception e)
            {
                if (!statusUpdated) { CheckAndUpdateConfigStatus(configId, 1, configStatus, jobData); }
                throw new CustomExeption(500, e.Message, e.StackTrace, true);
            }
        }

        public async Task<bool> GetReportGenerationAsync(Dictionary<string, string> jobData,bool executor)
        {
            // The flag does not change the outcome; this overload logs and delegates.
            _logger.Info("Export_type-getReportGenerationFuture : " + jobData[ReportConstants.EXPORTTYPE]);
            return await GetReportGenerationAsync(jobData);
        }
        /// <summary>
        /// Splits one job into report runs and hands each one to RunReportInBackground on the same
        /// jobData, changing keys such as EXPORTTYPE and FILTERDATA between calls. With no await in
        /// the body, the whole run, including any wait for a PAT user, finishes before the task is
        /// returned. Every branch returns false, and failures surface as CustomExeption.
        /// </summary>
        public async Task<bool> GetReportGenerationAsync(Dictionary<string, string> jobData)
        {
            // A missing CONFIGID throws here, outside the try, so the error is not wrapped in
            // CustomExeption and the PAT cleanup in finally does not run.
            String configId = jobData[ReportConstants.CONFIGID];

            try
            {
                bool isOnDemand = false;
                // A missing isOnDemand key counts as false; a value that is present but not a
                // boolean fails the job with 500.
                if (jobData.TryGetValue("isOnDemand", out string isOnDemandStr) &&
                     !Boolean.TryParse(isOnDemandStr, out isOnDemand))
                {

                    _logger.Info("isOnDemand parse exception");
                    throw new CustomExeption(500, "Error while parsing isOnDemand");
                }

                if (!isOnDemand)
                {
                    // Scheduled runs drop any stored USERTOKEN; only on-demand runs keep the
                    // caller's token.
                    jobData.Remove(ReportConstants.USERTOKEN);
                }
                if (jobData.ContainsKey(ReportConstants.AUTH_TYPE) && jobData[ReportConstants.AUTH_TYPE] != null)
                {
                    if (AuthenticationType.PAT.ToString() == jobData[ReportConstants.AUTH_TYPE])
                    {
                        if (jobData.ContainsKey("DB_TOKEN_ID") && jobData["DB_TOKEN_ID"] != null)
                        {
                            // A token id left in jobData by an earlier run is unlocked before a
                            // new PAT user is taken, so the old one is not left locked.
                            _logger.Info("Cleaning at this point");
                            long token_id;
                            if (long.TryParse(jobData["DB_TOKEN_ID"], out token_id))
                            {
                                PATUser PATUser_to_clean = _patUserDAC.getPATUserbyTokenId(token_id);
                                if (PATUser_to_clean != null)
                                {
                                    _patUserDAC.setPATUserLock(PATUser_to_clean, false);
                                }
                            }
                        }
                        try
                        {
                            // Polls with no upper limit. When the lookup returns no user, the
                            // thread sleeps one second outside the lock, so other workers can
                            // enter it, and then tries again.
                            while (true)
                            {
                                // The first free PAT user is taken and locked. Reading the list
                                // and setting the lock happen under one lock of this process, so
                                // two of its workers cannot pick the same user.
                                lock (PatUserLock)
                                {
                                    List<PATUser> freePatUsers = _patUserDAC.getPATUsersbyServer(jobData[ReportConstants.SERVER], false);
                                    if (freePatUsers != null && freePatUsers.Count > 0)
                                    {
                                        PATUser freePatUser = freePatUsers[0];
                                        freePatUser.Locked = true;
                                        jobData["DB_TOKEN_ID"] = $"{freePatUser.Id}";
                                        _patUserDAC.setPATUserLock(freePatUser, true);
                                        break;
                                    }
                                }
                                Thread.Sleep(1000);

                            }
                        }
                        catch (Exception e)
                        {
                            // A failure while reading or locking ends the wait with a 500 error;
                            // the finally block then unlocks whatever DB_TOKEN_ID names.
                            throw new CustomExeption(500, "Error while Locking PAT User, " + e.Message, e.StackTrace);
                        }
                    }
                }

                if (jobData.ContainsKey(ReportConstants.FILTERBYSTATUS) &&
                         jobData[ReportConstants.FILTERBYSTATUS].ToLower() == "true")
                {
                    // ALLEXPORTTYPE keeps the full comma list because EXPORTTYPE is overwritten
                    // with a single type for each run below.
                    jobData[ReportConstants.ALLEXPORTTYPE] = jobData[ReportConstants.EXPORTTYPE];
                    // EXPORTLENGTH is the character count of the export-type text, not the number
                    // of types: "1,2" gives 3 and a single digit gives 1. RunReportInBackground
                    // compares it with "1" and with 1 to choose separate delivery and zipping.
                    int exportLength = jobData[ReportConstants.EXPORTTYPE].Length;
                    if (jobData[ReportConstants.FILTERBY] == "USER")
                    {

                        // A MAPPINGID that is not a number, or a mapping that is not found, runs
                        // nothing, and the method still returns false.
                        if (long.TryParse(jobData[ReportConstants.MAPPINGID], out long mappingId))
                        {

                            UserMapping userMapping = _userMappingDAC.getUserMapping(mappingId);
                            if (userMapping != null)
                            {
                                // Filters is read for its List property and written back as JSON.
                                // MailList must be an object with a "list" array, whose entries
                                // are joined with ";" into ASUSEREMAIL, so ["one","two"] gives
                                // "one;two".
                                String filterData = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<FiltersDto>(userMapping.Filters).List);
                                JArray mailList = JArray.Parse(JsonConvert.DeserializeObject<JObject>(userMapping.MailList)["list"].ToString());
                                string joinedMailList = string.Join(";", mailList);
                                _logger.Info("Filters selected :: " + filterData);
                                _logger.Info("Email list :: " + joinedMailList);

                                string[] exportTypeArray = jobData[ReportConstants.EXPORTTYPE].Split(',');
                                for (int j = 0; j < exportTypeArray.Length; j++)
                                {
                                    // Entries that are not integers are skipped; ISLASTEXPORTTYPE
                                    // is still judged by position in the split list.
                                    if (int.TryParse(exportTypeArray[j].Trim(), out int exportTypeValue))
                                    {
                                        jobData[ReportConstants.EXPORTTYPE] = exportTypeValue.ToString();
                                        jobData[ReportConstants.EXPORTLENGTH] = exportLength.ToString();
                                        bool isLastExportType = j == exportTypeArray.Length - 1;
                                        jobData[ReportConstants.ISLASTEXPORTTYPE] = isLastExportType.ToString();
                                        jobData[ReportConstants.FILTERDATA] = filterData;
                                        jobData[ReportConstants.ASUSEREMAIL] = joinedMailList;
                                        RunReportInBackground(jobData);
                                    }
                                }
                            }
                        }

                    }
                    else
                    {

                        if (long.TryParse(jobData[ReportConstants.MAPPINGID], out long mappingId))
                        {

                            GroupMapping groupMapping = _userMappingDAC.getGroupMapping(mappingId);
                            if (groupMapping != null)
                            {
                                _logger.Info("user map ids :: " + groupMapping.UserMappingList);
                                // UserMappingList is a comma list of user mapping ids. Each id
                                // that parses and is found runs every export type with that
                                // mapping's filters and recipients; the others are skipped.
                                foreach (String mapId in groupMapping.UserMappingList.Split(','))
                                {
                                    if (long.TryParse(mapId.Trim(), out long userMappingId))
                                    {
                                        UserMapping userMapping = _userMappingDAC.getUserMapping(userMappingId);
                                        if (userMapping != null)
                                        {
                                            String filterData = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<FiltersDto>(userMapping.Filters).List);
                                            JArray mailList = JArray.Parse(JsonConvert.DeserializeObject<JObject>(userMapping.MailList)["list"].ToString());
                                            string joinedMailList = string.Join(";", mailList);
                                            _logger.Info("Email list :: " + joinedMailList);
                                            _logger.Info("Filters selected :: " + filterData);
                                            // FILE_LIST starts empty for each user mapping, before
                                            // that mapping's export types run.
                                            jobData[ReportConstants.FILE_LIST] = "";

                                            // This branch splits ALLEXPORTTYPE rather than
                                            // EXPORTTYPE, because after the first mapping
                                            // EXPORTTYPE holds only the last single type.
                                            string[] exportTypeArray = jobData[ReportConstants.ALLEXPORTTYPE].Split(',');
                                            for (int j = 0; j < exportTypeArray.Length; j++)
                                            {
                                                if (int.TryParse(exportTypeArray[j].Trim(), out int exportTypeValue))
                                                {
                                                    jobData[ReportConstants.EXPORTTYPE] = exportTypeValue.ToString();
                                                    jobData[ReportConstants.EXPORTLENGTH] = exportLength.ToString();
                                                    bool isLastExportType = j == exportTypeArray.Length - 1;
                                                    jobData[ReportConstants.ISLASTEXPORTTYPE] = isLastExportType.ToString();
                                                    jobData[ReportConstants.FILTERDATA] = filterData;
                                                    jobData[ReportConstants.ASUSEREMAIL] = joinedMailList;
                                                    RunReportInBackground(jobData);
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }


                    }

                    return false;
                }
                else if (jobData.ContainsKey(ReportConstants.IS_MULTI_REPORT) &&
                         jobData[ReportConstants.IS_MULTI_REPORT].ToLower() == "true")
                {
                    // MULTI_REPORT_DATA is a JSON list of filters. Each entry yields one run, or
                    // one run per value when its Value holds commas.
                    List<FilterList> multiReport = JsonConvert.DeserializeObject<List<FilterList>>(jobData[ReportConstants.MULTI_REPORT_DATA]);
                    JArray filterData = JArray.Parse(jobData[ReportConstants.FILTERDATA]);

                    foreach (var report in multiReport)
                    {
                        var value = report.Value;
                        bool contains = report.Value.Contains(",");

                        foreach (JObject filter in filterData)
                        {
                            if (filter.TryGetValue("name", out var nameToken) && JToken.DeepEquals(nameToken, JToken.FromObject(report.Name)))
                            {
                                break;
                            }
                        }
                        if (contains)
                        {
                            string[] filterValues = report.Value.Split(',');
                            foreach (var item in filterValues)
                            {
                                report.Value = item;
                                // EncodedValue trims the value and escapes only spaces and "#", so
                                // " North East" becomes "North%20East".
                                report.EncodedValue = item.Trim().Replace(" ", "%20").Replace("#", "%23");
                                var outerReportValue = report.ToString();
                                // FILTERDATA becomes a one-element JSON array holding only this
                                // filter, replacing the caller's filter list for this run, while
                                // FILTERVALUE carries the raw value.
                                jobData[ReportConstants.FILTERDATA] = "[" + outerReportValue + "]";
                                jobData[ReportConstants.FILTERVALUE] = item;
                                _logger.Info("Filter Value :" + report.EncodedValue);
                                _logger.Info("File Name :" + jobData[ReportConstants.SAVEDREPORTNAME]);
                                RunReportInBackground(jobData);
                            }
                        }
                        else
                        {
                            _logger.Info("Filter :" + value);
                            var outerReportValue = report.ToString();
                            jobData[ReportConstants.FILTERDATA] = "[" + outerReportValue + "]";
                            jobData[ReportConstants.FILTERVALUE] = value;
                            _logger.Info("File Name :" + jobData[ReportConstants.SAVEDREPORTNAME]);
                            RunReportInBackground(jobData);
                        }
                    }

                    return false;
                }
                else if (jobData.ContainsKey(ReportConstants.IS_PAGINATED_REPORT) && jobData[ReportConstants.IS_PAGINATED_REPORT].ToLower() == "true")
                {

                    // Paginated reports fetch one data set per filter value. RunReportInBackground
                    // appends each set to rootData instead of rendering it, and the main report is
                    // then rendered once from all collected pages. Sets of an earlier run are
                    // cleared first.
                    rootData.Clear();
                    List<FilterList> multiReport = JsonConvert.DeserializeObject<List<FilterList>>(jobData[ReportConstants.PAGINATED_REPORT_DATA]);
                    foreach (var report in multiReport)
                    {
                        var value = report.Value;
                        bool contains = report.Value.Contains(",");
                        if (contains)
                        {
                            string[] filterValues = report.Value.Split(',');
                            foreach (var item in filterValues)
                            {
                                report.Value = item;
                                report.EncodedValue = item.Trim().Replace(" ", "%20").Replace("#", "%23");
                                var outerReportValue = report.ToString();
                                jobData[ReportConstants.FILTERDATA] = "[" + outerReportValue + "]";
                                jobData[ReportConstants.FILTERVALUE] = item;
                                _logger.Info("Filter Value :" + report.EncodedValue);
                                _logger.Info("File Name :" + jobData[ReportConstants.SAVEDREPORTNAME]);
                                RunReportInBackground(jobData);
                            }
                        }
                        else
                        {
                            _logger.Info("Filter :" + value);
                            var outerReportValue = report.ToString();
                            jobData[ReportConstants.FILTERDATA] = "[" + outerReportValue + "]";
                            jobData[ReportConstants.FILTERVALUE] = value;
                            _logger.Info("File Name :" + jobData[ReportConstants.SAVEDREPORTNAME]);
                            RunReportInBackground(jobData);
                        }
                    }

                    // The single paginated render takes the numeric export code and passes
                    // rootData with null for images.
                    OutputType outputType = _storageService.getFileOutputType(jobData[ReportConstants.EXPORTTYPE]);
                    _reportEngineCore.GenerateMainReport(jobData[ReportConstants.REPORTNAME], outputType, jobData, rootData, null);

                    return false;
                }

                else if (jobData.ContainsKey(ReportConstants.EXPORTTYPE) && !isOnDemand)
                {
                    jobData[ReportConstants.ALLEXPORTTYPE] = jobData[ReportConstants.EXPORTTYPE];
                    _logger.Info("AllExportType :" + jobData[ReportConstants.ALLEXPORTTYPE]);
                    int exportLength = jobData[ReportConstants.EXPORTTYPE].Length;
                    string[] exportTypeArray = jobData[ReportConstants.EXPORTTYPE].Split(',');
                    _logger.Info($"exportTypesArray length : {exportTypeArray.Length}");
                    foreach (string item in exportTypeArray)
                    {
                        // Unlike the mapping branches, an entry that is not an integer throws here
                        // and fails the job.
                        int exportTypeValue = int.Parse(item.Trim());
                        _logger.Info($"Iterating the exportType : {exportTypeValue}");
                        jobData[ReportConstants.EXPORTTYPE] = exportTypeValue.ToString();
                        // The last run is found by comparing the entry's text with the final
                        // entry, so for "1,2" the run for "2" sets ISLASTEXPORTTYPE. bool.ToString
                        // gives "True" or "False", which RunReportInBackground lowercases before
                        // comparing.
                        bool isLastExportType = item == exportTypeArray[exportTypeArray.Length - 1];
                        jobData[ReportConstants.ISLASTEXPORTTYPE] = isLastExportType.ToString();
                        _logger.Info("check isLastExportType in getReportGenerationFuture : " + jobData[ReportConstants.ISLASTEXPORTTYPE]);
                        jobData[ReportConstants.EXPORTLENGTH] = exportLength.ToString();
                        _logger.Info("check exportLength in getReportGenerationFuture : " + jobData[ReportConstants.EXPORTLENGTH]);
                        RunReportInBackground(jobData);
                    }

                    return false;
                }
                _logger.Info("Executing plain runReportInBackground :");
                RunReportInBackground(jobData);

                return false;
            }
            catch (CustomExeption e)
            {
                throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
            }
            catch (Exception e)
            {
                _logger.Info(e.ToString());
                throw new CustomExeption(500, e.Message, e.StackTrace, true);
            }
            finally
            {
                // Runs on success and on failure alike and unlocks the PAT user named by
                // DB_TOKEN_ID. A missing or non-numeric id, or a user that is not found, is passed
                // over.
                long token_id;
                if (jobData.ContainsKey("DB_TOKEN_ID") && jobData["DB_TOKEN_ID"] != null)
                {
                    if (long.TryParse(jobData["DB_TOKEN_ID"], out token_id))
                    {
                        PATUser PATUser_to_clean = _patUserDAC.getPATUserbyTokenId(token_id);
                        if (PATUser_to_clean != null)
                        {
                            _patUserDAC.setPATUserLock(PATUser_to_clean, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces one rendered output for the current jobData. It fetches the data sets, turns
        /// numeric and boolean text into typed JSON values, records row and column metadata,
        /// fetches images and renders. For scheduled runs it then reads CREATIONSTATUS to decide
        /// whether to save, mail, zip, upload and log history at the delivery point.
        /// </summary>
        public void RunReportInBackground(Dictionary<string, string> jobData)
        {
            try
            {
                // rptName and rptPath are instance fields, overwritten on every run.
                rptName = jobData[ReportConstants.REPORTNAME];
                rptPath = templatesPath;

                string configId = jobData[ReportConstants.CONFIGID];
                List<string> columnList = new List<string>();
                List<string> appendedColumnsList = new List<string>();
                Dictionary<string, string> jsonData = new Dictionary<string, string>();
                Dictionary<string, string> imageData = new Dictionary<string, string>();

                // A value of two characters or fewer, such as "" or "[]", becomes "[]", and a
                // missing key is added as "[]"; PARAMETERDATA gets the same treatment.
                jobData[ReportConstants.FILTERDATA] = jobData.ContainsKey(ReportConstants.FILTERDATA) && jobData[ReportConstants.FILTERDATA].Length > 2
                                                                ? jobData[ReportConstants.FILTERDATA]
                                                                : "[]";

                jobData[ReportConstants.PARAMETERDATA] = jobData.ContainsKey(ReportConstants.PARAMETERDATA) && jobData[ReportConstants.PARAMETERDATA].Length > 2
                                                                ? jobData[ReportConstants.PARAMETERDATA]
                                                                : "[]";

                bool isOnDemand = false;
                // Here a bad isOnDemand value only logs and leaves isOnDemand false; runs that
                // come through GetReportGenerationAsync have such values rejected there first.
                if (jobData.TryGetValue("isOnDemand", out string isOnDemandStr) &&
                     !Boolean.TryParse(isOnDemandStr, out isOnDemand))
                {
                    _logger.Info("isOnDemand parse exception");
                }

                OutputType outputType;
                // Scheduled runs hold a numeric export code in EXPORTTYPE and on-demand runs a
                // file extension, so each uses its own lookup to reach the output type.
                if (!isOnDemand)
                {
                    outputType = _storageService.getFileOutputType(jobData[ReportConstants.EXPORTTYPE]);
                }
                else
                {
                    outputType = _storageService.getFileOutputTypeFromExtension(jobData[ReportConstants.EXPORTTYPE]);
                }

                if (!isOnDemand)
                {
                    _logger.Info("!onDemand in runReportInBackground() ::");
                    // isOnDemand is written back as "false" so that the key is present from here
                    // on.
                    jobData["isOnDemand"] = "false";
                    _storageService.setReportFileName(jobData, false);
                }
                else
                {
                    _storageService.setReportFileName(jobData, true);
                }
                int dataLength;
                try
                {
                    // Each returned value must be a JSON array of row objects; every row is read
                    // as a list of properties below.
                    jsonData = _tableauService.FetchDataFrameInParallelWithIds(jobData, false);

                    foreach (var key in jsonData)
                    {
                        JArray jarray = JArray.Parse(jsonData[key.Key]);
                        JArray cleanData = new JArray();

                        int length = jarray.Count;
                        for (int i = 0; i < length; i++)
                        {
                            foreach (var row in jarray[i])
                            {
                                JProperty prop = (JProperty)row;
                                // Parsing the value
                                if (double.TryParse(prop.Value.ToString().Replace(",", string.Empty), out double numericVal))
                                {
                                    jarray[i][prop.Name] = numericVal; // Assigning double 
                                }
                                else if (Int32.TryParse(prop.Value.ToString().Replace(",", string.Empty), out Int32 IntVal))
                                {
                                    jarray[i][prop.Name] = IntVal; // Assigning Int
                                }
                                else if (bool.TryParse(prop.Value.ToString().Replace(",", string.Empty), out bool boolVal))
                                {
                                    jarray[i][prop.Name] = boolVal; // Assigning booloean Value
                                }
                                else
                                {
                                    jarray[i][prop.Name] = prop.Value; //Assigning string
                                }
                            }

                            cleanData.Add(jarray[i]);
                        }

                        jsonData[key.Key] = JsonConvert.SerializeObject(cleanData);
                    }

                    dataLength = 0;
                    _logger.Info("After executing the fetchDataFrameInParallel() :");

                    if (jsonData != null && jsonData.Keys.Count > 0)
                    {
                        // Only the first data set, in the dictionary's order, feeds the metadata.
                        // An empty first set records DATALENGTH 0 and no columns, and ROWCOUNT
                        // keeps whatever value it had.
                        if (jsonData[jsonData.ElementAt(0).Key] != "[]")
                        {
                            _logger.Info("Json data not null in runReportInBackground() :");
                            HashSet<string> columnSet = new HashSet<string>();

                            // DATALENGTH is the character length of the first set's JSON text,
                            // while ROWCOUNT holds its rows. Columns come from the first row's
                            // property names in quotes, so Region and Sales give ["Region",
                            // "Sales"].
                            dataLength = jsonData[jsonData.ElementAt(0).Key].Length;
                            JArray jsonArray = JArray.Parse(jsonData[jsonData.ElementAt(0).Key]);
                            foreach (JProperty prop in ((JObject)jsonArray[0]).Properties())
                            {
                                columnSet.Add("\"" + prop.Name + "\"");

                            }

                            _logger.Info($"Row Data length ::  {jsonArray.Count}");
                            jobData[ReportConstants.ROWCOUNT] = jsonArray.Count.ToString();
                            jobData[ReportConstants.DATALENGTH] = dataLength.ToString();
                            jobData[ReportConstants.COLUMNSEXPORTED] = "[" + string.Join(", ", columnSet) + "]";
                        }
                        else
                        {
                            _logger.Info("jsonData is null in runReportInBackground()");
                            jobData[ReportConstants.DATALENGTH] = "0";
                            jobData[ReportConstants.COLUMNSEXPORTED] = "[]";
                        }
                    }
                    else
                    {
                        _logger.Info("jsonData is null in runReportInBackground()");
                        jobData[ReportConstants.DATALENGTH] = "0";
                        jobData[ReportConstants.COLUMNSEXPORTED] = "[]";
                    }
                }
                catch (CustomExeption e)
                {
                    throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
                }
                catch (Exception e)
                {
                    throw new CustomExeption(500, e.Message, e.StackTrace, true);
                }


                // The IMAGES key only has to exist. The URLs are read from IMAGEURL, which must
                // then be present, and IMAGESIZE records how many comma-separated URLs it holds,
                // so "a,b" gives 2.
                if (jobData.ContainsKey(ReportConstants.IMAGES))
                {
                    try
                    {
                        _logger.Info("Image available - Report Images URL : " + jobData[ReportConstants.IMAGEURL]);

                        string[] imageDataArray = jobData[ReportConstants.IMAGEURL].Split(",");
                        jobData[ReportConstants.IMAGESIZE] = imageDataArray.Length.ToString();

                        // Null values in jobData are replaced in place by empty strings before the
                        // request copy is made, so neither the copy nor later steps carry nulls.
                        foreach (string key in jobData.Keys.ToList())
                        {
                            if (jobData[key] == null)
                            {
                                jobData[key] = "";
                            }
                        }

                        // The request works on a copy, so pointing VIEWURL at the image URLs
                        // leaves VIEWURL in jobData unchanged.
                        Dictionary<string, string> imageRequestKeys = new Dictionary<string, string>(jobData);
                        imageRequestKeys[ReportConstants.VIEWURL] = jobData[ReportConstants.IMAGEURL];
                        imageRequestKeys[ReportConstants.APIVERSION] = jobData[ReportConstants.APIVERSION];
                        imageRequestKeys[ReportConstants.SERVER] = jobData[ReportConstants.SERVER];
                        imageRequestKeys[ReportConstants.SITEID] = jobData[ReportConstants.SITEID];
                        imageRequestKeys[ReportConstants.USERTOKEN] = jobData[ReportConstants.USERTOKEN];
                        _logger.Info("Generating the report for user name: " + jobData[ReportConstants.ASUSER]);

                        imageData = _tableauService.GetImagesWithIds(imageRequestKeys);

                        _logger.Info("After executing the GetImages() :");
                    }
                    catch (Exception e)
                    {
                        throw new CustomExeption(500, e.Message, e.StackTrace, true);
                    }
                }
                else
                {
                    _logger.Info("No image data is found");
                    jobData[ReportConstants.IMAGESIZE] = "0";
                }
                // The stamp is local midnight plus the client offset, formatted for the report
                // design by getCalDate and getClientDTStampForreptdesign.
                jobData["clientDTStamp"] = getClientDTStampForreptdesign(jobData[ReportConstants.CLIENT_OFFSET]);
                string commentsJSON = null;
                // annotateEnabled is never set, so this block does not run.
                if (annotateEnabled)
                {
                    var viewURI = jobData[ReportConstants.VIEWURL];
                    if (viewURI != null)
                    {
                        var viewURLS = viewURI.Split(',');
                        if (viewURLS.Length > 0)
                        {
                            var workbookurl = viewURLS[0].Split('/');
                            var authToken = GetAnnotationAuthToken(workbookurl[0], jobData[ReportConstants.SITE_NAME], jobData["ASUSER"], jobData["SERVER"]);
                            commentsJSON = GetCommentsData(workbookurl[0], jobData[ReportConstants.SITE_NAME], authToken);
                        }
                    }
                }
                try
                {
                    if (jobData.ContainsKey(ReportConstants.IS_PAGINATED_REPORT) && jobData[ReportConstants.IS_PAGINATED_REPORT].ToLower() == "true")
                    {
                        // A paginated run appends this page instead of rendering it; the page
                        // number is one more than the number of pages already held.
                        rootData.Add((rootData.Count + 1, jsonData, imageData));
                    }
                    else
                    {
                        _reportEngineCore.GenerateMainReport(jobData[ReportConstants.REPORTNAME], outputType, jobData, jsonData, imageData, commentsJSON);
                    }

                }
                catch (CustomExeption e)
                {
                    throw new CustomExeption(e.StatusCode, e.Message);
                }
                catch (Exception e)
                {
                    throw new CustomExeption(500, e.Message, e.StackTrace, true);
                }
                System.GC.Collect();
                // CREATIONSTATUS must be present and parse as a boolean even for on-demand runs,
                // which then skip everything below; otherwise the run fails with 500. Only "true"
                // leads to delivery.
                if (jobData.ContainsKey(ReportConstants.CREATIONSTATUS) &&
                    Boolean.TryParse(jobData[ReportConstants.CREATIONSTATUS], out bool creationStatus))
                {
                    if (!isOnDemand)
                    {
                        _logger.Info($"Report generation status : {creationStatus}");
                        if (creationStatus == true)
                        {
                            _logger.Info("Report creation status, if blk :");
                            _logger.Info("check separateMail : " + jobData[ReportConstants.SEPARATEMAIL]);
                            _logger.Info("check isLastExportType : " + jobData[ReportConstants.ISLASTEXPORTTYPE]);
                            // Separate delivery happens on every export type when SEPARATEMAIL is
                            // "true", or on the last run of a job whose EXPORTLENGTH is "1". For
                            // EXPORTTYPE "1,2" without separate mail, the run for "1" does nothing
                            // here and the run for "2" takes the combined branch, because
                            // EXPORTLENGTH is 3.
                            if (jobData[ReportConstants.SEPARATEMAIL].ToLower().Equals("true") || (jobData[ReportConstants.ISLASTEXPORTTYPE].ToLower().Equals("true") && jobData[ReportConstants.EXPORTLENGTH].ToLower().Equals("1")))
                            {
                                _logger.Info("Inside separate mail at the last iteration : ");
                                _logger.Info("Requested for SEPARATE Email: " + jobData[ReportConstants.SEPARATEMAIL]);
                                // The saved record's id is what SendEmailById receives, and an
                                // empty FOLDERID is passed to updateFolder as -1.
                                long genReport = _repositoryService.SaveGeneratedReportName(jobData);
                                _logger.Info($"genReport: {genReport}");
                                string folderIdString = jobData[ReportConstants.FOLDERID];
                                long folderId = -1;
                                if (!String.IsNullOrEmpty(folderIdString)) { folderId = Int64.Parse(folderIdString); }
                                _storageService.updateFolder(folderId);
                                // Mail goes out only when MAIL_EXPORT is above 0 and
                                // fileSizeExceeded is absent or not "true". Both MAIL_EXPORT and
                                // MAIL_ID must be integers; the combined branch below applies the
                                // same rule.
                                if (int.Parse(jobData[ReportConstants.MAIL_EXPORT]) > 0)
                                {
                                    if (!jobData.ContainsKey("fileSizeExceeded") || !"true".Equals(jobData["fileSizeExceeded"].ToLower()))
                                    {
                                        _storageService.SendEmailById(genReport, int.Parse(jobData[ReportConstants.MAIL_ID]), jobData);
                                    }
                                }
                                LogReportGenerateHistory(jobData);
                            }
                            else if (!jobData[ReportConstants.SEPARATEMAIL].ToLower().Equals("true") && "true".Equals(jobData[ReportConstants.ISLASTEXPORTTYPE].ToLower()))
                            {
                                _logger.Info("Inside combined mail at the last iteration : ");
                                _logger.Info("Requested for combined Email: " + jobData[ReportConstants.SEPARATEMAIL]);
                                // The output folder is the configured root plus FOLDERPATH, and
                                // the zip is named after SAVEDREPORTNAME inside it.
                                string filepath = _storageConfigDAC.getReportOutputPath() + jobData[ReportConstants.FOLDERPATH];
                                // FILE_LIST must contain a comma: everything from the last comma
                                // on is dropped, so "a.pdf,b.csv," yields a.pdf and b.csv. Without
                                // a comma, Substring throws and the run fails.
                                string joinedFileList = jobData[ReportConstants.FILE_LIST].Substring(0, jobData[ReportConstants.FILE_LIST].LastIndexOf(","));
                                _logger.Info("fileList: " + joinedFileList);
                                var fileList = joinedFileList.Split(",").ToList();
                                string zippedFile = filepath + jobData[ReportConstants.SAVEDREPORTNAME] + ".zip";
                                bool encrypted = false;
                                string compressedFilePath = null;

                                try
                                {
                                    // A missing isEncryptionEnabled key makes the indexer throw
                                    // and lands in the catch, as a non-boolean value does, so both
                                    // mean no encryption.
                                    string? encryptionStr = jobData["isEncryptionEnabled"];
                                    if (encryptionStr != null)
                                    {
                                        encrypted = Boolean.Parse(encryptionStr);
                                    }
                                }
                                catch (Exception)
                                {
                                    _logger.Info("Error parsing encryption flag");
                                    encrypted = false;
                                }


                                // The output is zipped when encryption is on, or when several
                                // export types are combined into one mail. Otherwise
                                // compressedFilePath stays null for the SFTP upload.
                                if (encrypted)
                                {
                                    // With encryption on, jobData must also hold
                                    // encryptionPassword.
                                    compressedFilePath = _reportEngineCore.CompressFile(fileList, zippedFile, encrypted, encrypted, jobData["encryptionPassword"]);
                                }
                                else if (!encrypted && (!"true".Equals(jobData[ReportConstants.SEPARATEMAIL].ToLower()) && int.Parse(jobData[ReportConstants.EXPORTLENGTH]) > 1))
                                {
                                    compressedFilePath = _reportEngineCore.CompressFile(fileList, zippedFile, false, false);
                                }
                                _reportEngineCore.UploadFileToSftp(jobData, compressedFilePath);
                                if (!jobData.ContainsKey(zippedFile) || jobData[zippedFile] == null)
                                {
                                    jobData[ReportConstants.ZIPFILEPATH] = zippedFile;
                                }
                                _logger.Info($"Call to save genReport: {zippedFile}");
                                long genReport = _repositoryService.SaveGeneratedReportName(jobData);
                                _logger.Info($"genReport: {genReport}");
                                string folderIdString = jobData[ReportConstants.FOLDERID];
                                long folderId = -1;
                                if (!String.IsNullOrEmpty(folderIdString)) { folderId = Int64.Parse(folderIdString); }
                                _storageService.updateFolder(folderId);
                                _logger.Info("Call to Send Mail: ");
                                if (int.Parse(jobData[ReportConstants.MAIL_EXPORT]) > 0)
                                {
                                    if (!jobData.ContainsKey("fileSizeExceeded") || !"true".Equals(jobData["fileSizeExceeded"].ToLower()))
                                    {
                                        _storageService.SendEmailById(genReport, int.Parse(jobData[ReportConstants.MAIL_ID]), jobData);
                                    }
                                }
                                LogReportGenerateHistory(jobData);
                            }
                        }
                        else
                        {
                            _logger.Info($"Else blk of creationStatus : {creationStatus}");
                        }
                    }
                }
                else
                {
                    throw new CustomExeption(500, "Failed while parsing creation Status", "", true);
                }
            }
            catch (CustomExeption e)
            {
                throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
            }
            catch (Exception e)
            {
                throw new CustomExeption(500, e.Message, e.StackTrace, true);
            }
        }

        /// <summary>
        /// Renames columns whose names clash case-insensitively across the data sets by appending a
        /// numeric suffix. Only columns from the first row of each set are considered. This method
        /// is not called.
        /// </summary>
        private Dictionary<string, string> HandleDuplicateColumns(Dictionary<string, string> jsonDataList)
        {
            // Column names are gathered into one JObject, so a name repeated with the same case in
            // several sets collapses to one entry, and only names that differ in case stay
            // separate for the duplicate check. The "_" column is ignored, and a set that fails to
            // parse is only printed.
            List<string> columnsList = new List<string>();
            JObject result = new JObject();

            foreach (KeyValuePair<string, string> item in jsonDataList)
            {
                try
                {
                    JArray jsonArray = JArray.Parse(item.Value);

                    if (jsonArray != null && jsonArray.Count > 0)
                    {
                        foreach (JProperty prop in ((JObject)jsonArray[0]).Properties())
                        {
                            if (prop.Name != "_")
                            {
                                result[prop.Name] = prop.Value.ToString();
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.StackTrace);
                }
            }
            foreach (JProperty prop in result.Properties())
            {
                columnsList.Add(prop.Name);
            }
            // For columns Sales and SALES both come back as duplicates; after sorting, the first
            // of each lowercase group keeps its name and the rest get _1, _2 and so on.
            var duplicateColumns = FindDuplicateColumns(columnsList);
            duplicateColumns.Sort();
            var colsToEdit = AppendNumberToColumn(duplicateColumns);
            var newDataLists = FindAndReplace(jsonDataList, colsToEdit);
            Console.WriteLine("ORIGINAL JSON DATA LIST");
            Console.WriteLine(String.Join(", ", jsonDataList));
            return newDataLists;
        }
        /// <summary>
        /// For each target such as "SALES_2", the numeric suffix is stripped to find the exact,
        /// case-sensitive source column "SALES", whose value is moved as text under the new name. A
        /// set that fails to parse is printed and left out of the result.
        /// </summary>
        private Dictionary<string, string> FindAndReplace(Dictionary<string, string> jsonDataList, List<string> colsToEdit)
        {
            Dictionary<string, string> newJsonDataList = new Dictionary<string, string>();
            List<JObject> mainList = new List<JObject>();
            foreach (KeyValuePair<string, string> item in jsonDataList)
            {
                try
                {
                    JArray jsonArray = JArray.Parse(item.Value);
                    if (jsonArray != null && jsonArray.Count > 0)
                    {
                        foreach (JObject obj in jsonArray.Children<JObject>())
                        {
                            foreach (string col in colsToEdit)
                            {
                                string onlyCol = Regex.Replace(col, "_[0-9]+$", "");
                                if (obj.ContainsKey(onlyCol))
                                {
                                    string value = obj[onlyCol].ToString();
                                    obj.Remove(onlyCol);
                                    obj[col] = value;
                                }
                            }
                            mainList.Add(obj);
                        }
                    }

                    newJsonDataList.Add(item.Key, JArray.FromObject(mainList).ToString());
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.StackTrace);
                }
            }
            return newJsonDataList;
        }



        /// <summary>
        /// Returns every name that clashes when case is ignored: later spellings in the order met,
        /// then the first-seen spelling of each group. For Sales, sales, SALES the result is sales,
        /// SALES, Sales, and a name without a clash is not returned.
        /// </summary>
        private List<string> FindDuplicateColumns(List<string> columnsList)
        {

            Dictionary<string, string> seenLowercase = new Dictionary<string, string>();
            HashSet<string> duplicatesOriginal = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            List<string> duplicateColumn = new List<string>();

            foreach (var str in columnsList)
            {
                string lower = str.ToLower();
                if (seenLowercase.ContainsKey(lower))
                {
                    duplicateColumn.Add(str);
                    duplicatesOriginal.Add(seenLowercase[lower]);
                }
                else
                {
                    seenLowercase[lower] = str;
                }
            }

            foreach (string col in duplicatesOriginal)
            {
                duplicateColumn.Add(col);
            }
            return duplicateColumn;
        }

        /// <summary>
        /// Skips the first name of each case-insensitive group and numbers the rest in list order
        /// from 1. For Sales, sales, SALES it returns sales_1 and SALES_2, and Sales keeps its
        /// name.
        /// </summary>
        private List<string> AppendNumberToColumn(List<string> duplicateColumns)
        {
            List<string> colsToEdit = new List<string>();
            Dictionary<string, string> seenColumns = new Dictionary<string, string>();
            Dictionary<string, int> columnOccurrences = new Dictionary<string, int>();

            foreach (string item in duplicateColumns)
            {
                string itemLower = item.ToLower();

                if (seenColumns.ContainsKey(itemLower))
                {
                    int occurrenceCount = columnOccurrences[itemLower];
                    columnOccurrences[itemLower] = occurrenceCount + 1;
                    colsToEdit.Add($"{item}_{occurrenceCount}");
                }
                else
                {
                    seenColumns[itemLower] = item;
                    columnOccurrences[itemLower] = 1;
                }
              
            }
            return colsToEdit;
        }

        /// <summary>
        /// Runs the report once per distinct user, each on its own copy of jobData, so per-user
        /// keys stay with their run. With no await in GetReportGenerationAsync, each call finishes
        /// before the next starts. A failure is stored in its task and the loop carries on; WaitAll
        /// then throws an AggregateException, which is rethrown as a 500 CustomExeption.
        /// </summary>
        private async Task<List<bool>> RunReportBurstInBackground(Dictionary<string, string> jobData, report_burst_configure_table reportBurstConfigure, List<string> users)
        {
            _logger.Info("jobData: " + String.Join(", ", jobData.Keys));
            // Users start with empty values and are filled in by the e-mail lookup with
            // "id|email". Distinct prevents duplicate dictionary keys, and the loop below runs
            // each user once, even one listed by two groups.
            Dictionary<string, string> mappedUserWithEmail = users.Distinct().ToDictionary(user => user, _ => "" );
            try
            {
                // The lookup must return an entry for every user; a user missing from it makes the
                // indexer below throw.
                mappedUserWithEmail = _tableauService.GetUserEmailAddress(jobData, mappedUserWithEmail);
                _logger.Info($"Total number of users for emails: {mappedUserWithEmail.Count}");

                List<Task<bool>> tasks = new List<Task<bool>>();
                foreach (string user in users.Distinct())
                {
                    // ASUSER, ASUSERID and the email are written to the caller's jobData before
                    // the copy is made. After the loop they hold the last user's values, and the
                    // caller's next burst entry starts from them.
                    jobData[ReportConstants.ASUSER] = user;
                    string[] userEmailInfo = mappedUserWithEmail[user].Split('|');
                    jobData[ReportConstants.ASUSERID] = userEmailInfo[0];
                    // A value without "|", or with nothing after it, skips the user: "42|" and ""
                    // are both passed over, while "42|x" runs as user id 42.
                    if (userEmailInfo.Length < 2 || (userEmailInfo.Length > 1 && (userEmailInfo[1] == null || userEmailInfo[1] == String.Empty)))
                    {
                        _logger.Info("Ignoring this mapuser: " + userEmailInfo[0]);
                        continue;
                    }
                    jobData[ReportConstants.ASUSEREMAIL] = userEmailInfo[1];

                    // Burst-level filter and parameter data replace the job's own only when they
                    // are non-empty.
                    if (!String.IsNullOrEmpty(reportBurstConfigure.filter_data))
                    {
                        jobData[ReportConstants.FILTERDATA] = reportBurstConfigure.filter_data;                        
                    }
                    if (!String.IsNullOrEmpty(reportBurstConfigure.parameter_data))
                    {
                        jobData[ReportConstants.PARAMETERDATA] = reportBurstConfigure.parameter_data;
                    }
                    var task = GetReportGenerationAsync(new Dictionary<string, string>(jobData));
                    tasks.Add(task);
                }
                Task[] taskArray = tasks.ToArray();
                Task.WaitAll(taskArray);
                // Every result is false, since GetReportGenerationAsync returns nothing else.
                return tasks.Select(task => task.Result).ToList();
            }
            catch (CustomExeption e)
            {
                throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
            }
            catch (Exception e)
            {
                throw new CustomExeption(500, e.Message, e.StackTrace, true);
            }
        }

        /// <summary>
        /// Returns an integer from 10000 to 10000000 inclusive: NextDouble stays below 1, so the
        /// sum stays below 10000001 and its floor tops out at 10000000. A new Random is made on
        /// each call.
        /// </summary>
        private int getRandomIntegerBetweenRange()
        {
            double x = 10000;
            double y = 10000000;
            double randomNumber = new Random().NextDouble() * (y - x + 1d) + x;

            return (int)Math.Floor(randomNumber);
        }

        /// <summary>
        /// Subtracting the minutes already gone today gives local midnight, and then clientOffset
        /// minutes are added, so the current time of day plays no part. An offset of 330 gives
        /// 05:30 today and -60 gives 23:00 the day before; clientOffset must be an integer string.
        /// </summary>
        private static DateTime getCalDate(String clientOffset)
        {
            int clientOffsetInt = int.Parse(clientOffset);
            DateTime serverDate = DateTime.Now;

            return serverDate.AddMinutes(-serverDate.TimeOfDay.TotalMinutes + clientOffsetInt);
        }

        /// <summary>
        /// The stamp uses a three-letter month name and a 12-hour clock with an AM/PM marker, in
        /// the current culture.
        /// </summary>
        private String getClientDTStampForreptdesign(String clientOffset)
        {
            return getCalDate(clientOffset).ToString("MMM dd, yyyy hh:mm tt");
        }

        private void addJob(string configId)
        {
            // The id is added and the counter increased under the same lock; the count logged
            // afterwards is read outside it.
            lock (currentJobIds)
            {
                currentJobIds.Add(configId);
                Interlocked.Increment(ref concurrentJobs);
            }
            _logger.Info("Adding config " + configId);
            _logger.Info("Active configs " + currentJobIds.Count);
        }
        private void removeJob(string configId)
        {
            lock (currentJobIds)
            {
                currentJobIds.Remove(configId);
                Interlocked.Decrement(ref concurrentJobs);
            }
            _logger.Info("Removing config " + configId);
            _logger.Info("Active configs " + currentJobIds.Count);
        }

        /// <summary>
        /// Posts server, site, user and workbook name as JSON to the user-info endpoint and returns
        /// the reply's token field. An empty site name is sent as "Default". Any failure, including
        /// an error status, which makes GetResponse throw, is only logged and yields an empty
        /// string.
        /// </summary>
        private String GetAnnotationAuthToken(String workbookURL, String siteName, String username, String tabServer)
        {
            string? annotateToken = "";
            string? responseString = "";

            if (String.IsNullOrEmpty(siteName)) { siteName = "Default"; }

            _logger.Info("Authenticating Annotate Call");
            var requestJson = "{\"server\":\"" + tabServer + "\"," +
                              "\"siteName\":\"" + siteName + "\"," +
                              "\"username\":\"" + username + "\"," +

                              "\"viewURL\":\"" + workbookURL + "\"}";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(annotateEndpoint + "/annotate/comments/user-info"));
                request.Method = "POST";
                request.ContentType = "application/json";
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(requestJson);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
                using var httpResponse = (HttpWebResponse)request.GetResponse();

                _logger.Info($"Annotation authentication Response Code: {(int)httpResponse.StatusCode}");
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        responseString = streamReader.ReadToEnd();
                    }
                    annotateToken = JObject.Parse(responseString).Value<string>("token");
                    _logger.Info("Annotation user authenticated successfully");
                    return annotateToken;
                }
                else
                {
                    // Reached only for a success status other than 200.
                    _logger.Info("Annotation user post Error");
                    return "";
                }

            }
            catch (Exception)
            {
                _logger.Info("Exception in annotation post Error");
            }
            return annotateToken;
        }
        /// <summary>
        /// Fetches the first page of up to 1000 comments for the workbook and site, with the token
        /// sent as a bearer header. A 200 reply is reduced by GenerateCommentsJSON and another
        /// success status returns an empty string. Any exception, including an error status,
        /// becomes a 500 CustomExeption.
        /// </summary>
        private string GetCommentsData(String dashboardName, String siteName, String authToken)
        {
            string comments;
            try
            {
                if (String.IsNullOrEmpty(siteName)) { siteName = "Default"; }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create($"{annotateEndpoint}/annotate/comments/getComments?siteName={siteName}&workbookName={dashboardName}&pageNumber=1&pageSize=1000");
                request.Method = "GET";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", "Bearer " + authToken);
                request.AllowAutoRedirect = true;

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var streamResponse = response.GetResponseStream())
                using (var streamReader = new StreamReader(streamResponse))
                {
                    var responseBody = streamReader.ReadToEnd();
                    int status_code = (int)response.StatusCode;
                    if (status_code == 200)
                    {
                        comments = GenerateCommentsJSON(responseBody);
                        _logger.Info("Fetching Comments Response : " + responseBody);
                    }
                    else
                    {
                        _logger.Info("Getting comments got failed " + status_code);
                        return "";
                    }
                }
                return comments;
            }
            catch (Exception err)
            {
                throw new CustomExeption(500, err.Message, err.StackTrace);
            }
        }

        /// <summary>
        /// Keeps only the "comments" text of each entry in annotateComments:
        /// [{"id":1,"comments":"hi"}] becomes [{"comments":"hi"}], and an entry without that
        /// property adds nothing. A new object is created after each add so that the entries do not
        /// share one instance.
        /// </summary>
        private String GenerateCommentsJSON(String JSONComments)
        {
            JArray AnnotateComments = (JArray)JObject.Parse(JSONComments)["annotateComments"];
            JObject finalComments = new();
            JArray finalCommentsArr = new JArray();
            foreach (JObject row in AnnotateComments)
            {
                foreach (string key in row.Properties().Select(p => p.Name).ToArray())
                {
                    if (key.Equals("comments"))
                    {
                        var value = (string)row[key];
                        value = Html2Text(value);
                        finalComments["comments"] = value;
                        finalCommentsArr.Add(finalComments);
                        finalComments = new();
                    }
                }
            }
            return finalCommentsArr.ToString();
        }

        private String Html2Text(String html)
        {
            return html;
        }
        /// <summary>
        /// Computes the next run time from the config's frequency and schedule and stores it in
        /// jobData as NEXTSCHEDULERUN. With afterFlag 1 it also records the run and writes the
        /// status: 4 when the next run falls after end_time, otherwise configStatus. With afterFlag
        /// 0 nothing is written to the store and configStatus is returned; a configId of 0 or less
        /// returns -1 without touching jobData.
        /// </summary>
        private int CheckAndUpdateConfigStatus(long configId, int afterFlag, int configStatus, Dictionary<string, string> jobData)
        {
            try
            {
                if (configId > 0)
                {
                    var config = _dbReportService.GetConfigInfo(configId);
                    var runDate = DateTime.Now;
                    var basicRunDate = runDate;
                    var startTime = config.start_time;
                    var endTime = config.end_time;
                    // Days run from 1 for Sunday to 7 for Saturday, as the checks below expect.
                    var currentDay = (int)runDate.DayOfWeek + 1;

                    dynamic scheduleData;
                    try
                    {
                        // schedule_data must be valid JSON. It is read dynamically, so a missing
                        // field fails only when it is converted below.
                        scheduleData = JsonConvert.DeserializeObject(config.schedule_data);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    switch (config.frequency.ToUpper())
                    {
                        case "DAILY":
                            int interval;
                            bool weekDays = false;
                            try
                            {
                                weekDays = scheduleData.weekDays;
                                interval = scheduleData.interval;
                            }
                            catch (Exception)
                            {

                                throw;
                            }
                            var hour = startTime.Hour;
                            var minute = startTime.Minute;
                            var second = startTime.Second;
                            // runDate becomes today at start_time, and isGreater tells whether
                            // that moment has already passed.
                            runDate = new DateTime(runDate.Year, runDate.Month, runDate.Day, hour, minute, second);
                            var isGreater = runDate < DateTime.Now ? true : false;

                            if (weekDays)
                            {
                                // On Friday the run moves 3 days ahead once the time has passed.
                                // Before the start time it stays on today's date.
                                if (currentDay == 6)
                                {
                                    if (isGreater)
                                    {
                                        runDate = runDate.AddDays(3);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else if (currentDay == 7)
                                {
                                    // Saturday always moves two days to Monday. Below, Sunday
                                    // always moves one day to Monday, while Monday to Thursday
                                    // move one day only once the time has passed.
                                    runDate = runDate.AddDays(2);
                                }
                                else if (isGreater || currentDay == 1)
                                {
                                    runDate = runDate.AddDays(1);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // Without the weekday option, a passed time moves on by interval
                                // days: start 09:00, interval 2 and now 10:00 give 09:00 two days
                                // later, while before 09:00 the run stays today.
                                if (isGreater)
                                {
                                    runDate = runDate.AddDays(interval);
                                }
                                break;
                            }
                            break;
                        case "MONTHLY":

                            try
                            {
                                scheduleData = JObject.Parse(config.schedule_data);
                            }
                            catch (JsonReaderException)
                            {
                                throw;
                            }
                            // Monthly dates are advanced only after a run; the pre-check leaves
                            // runDate at the current time.
                            if (afterFlag == 1)
                            {
                                var schedule = new ScheduledJobConfig()
                                {
                                    StartTime = config.start_time,
                                    EndTime = config.end_time,
                                    ScheduleData = Newtonsoft.Json.JsonConvert.SerializeObject(scheduleData)
                                };
                                runDate = MonthlyNextRunDate.SetRunDate(schedule, runDate, basicRunDate);
                            }
                            break;

                        case "WEEKLY":
                            // The parsed schedule must be a JSON object for this cast.
                            runDate = SetWeeklyRunDate(runDate, startTime, (JObject)scheduleData);
                            break;

                        case "YEARLY":
                            // afterFlag serves as the number of years, so the pre-check keeps the
                            // current date and a finished run adds one year to now.
                            runDate = runDate.AddYears(afterFlag);
                            break;

                        case "HOURLY":
                            int hourInterval = 1;
                            try
                            {
                                hourInterval = scheduleData.interval;
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            // Steps from start_time in fixed hours until the result is past now.
                            // For example, start 08:00, interval 3 and now 13:30 give 14:00. An
                            // interval of 0 or less takes one step only.
                            runDate = startTime;
                            do
                            {
                                runDate = runDate.AddHours(hourInterval);
                            } while (runDate < DateTime.Now && hourInterval > 0);
                            break;
                        case "CUSTOM":
                            // Unlike HOURLY, this loop also steps past a time equal to now, so
                            // start 10:00, sch_interval 15 and now exactly 10:30 give 10:45.
                            runDate = startTime;
                            do
                            {
                                if (config.sch_interval != null && config.sch_interval > 0)
                                {
                                    // Same stepping in minutes. If sch_interval is null or 0,
                                    // runDate stays at start_time.
                                    runDate = runDate.AddMinutes(Convert.ToDouble(config.sch_interval));
                                }
                                else
                                {
                                    runDate = runDate.AddMinutes(0);
                                }
                            } while (runDate <= DateTime.Now && config.sch_interval > 0);
                            break;
                        case "ONCE":
                            // ONCE and unknown frequencies add afterFlag minutes, so after a run
                            // the next time is now plus one minute, which is then compared with
                            // end_time.
                            runDate = runDate.AddMinutes(afterFlag);
                            break;
                        default:
                            runDate = runDate.AddMinutes(afterFlag);
                            break;
                    }

                    basicRunDate = runDate;
                    string scheduleRunDate = basicRunDate.ToString("yyyy-MM-dd HH:mm:ss");
                    jobData[ReportConstants.NEXTSCHEDULERUN] = scheduleRunDate;
                    _logger.Info("Next computed date: " + scheduleRunDate);
                    if (afterFlag == 1)
                    {
                        _dbReportService.UpdateJobRuns(configId);
                        // Status 4 is written once the next run would fall after end_time.
                        // Otherwise the earlier status is restored, replacing the 3 written before
                        // generation.
                        if (basicRunDate > endTime)
                        {
                            _logger.Info($"Updating config status for config ID: {configId} to 4");
                            _dbReportService.UpdateConfigStatus(configId, 4);
                            return 4;
                        }
                        else
                        {
                            _logger.Info($"Updating config status for config ID: {configId} to {configStatus} as more reports are scheduled");
                            _dbReportService.UpdateConfigStatus(configId, configStatus);
                            return configStatus;
                        }
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch (CustomExeption e)
            {
                throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
            }
            catch (Exception e)
            {
                // Other failures restore configStatus before rethrowing, while a CustomExeption
                // leaves the status as it was.
                _logger.Info($"Updating config status for config ID: {configId} to {configStatus}");
                _dbReportService.UpdateConfigStatus(configId, configStatus);
                throw new CustomExeption(500, e.Message, e.StackTrace, true);
            }
            // Reached when configId is positive and afterFlag is not 1.
            return configStatus;
        }

        private DateTime SetWeeklyRunDate(DateTime runDate, DateTime startTime, JObject scheduleData)
        {
            // The weekDay entries are shifted by 2 with 8 wrapped to 1, so 0 becomes 2 (Monday)
            // and 6 becomes 1 (Sunday); the list is then sorted.
            var weekDays = scheduleData.Value<string>("weekDay").Split(',')
                                .Select(day => int.Parse(day) + 2)
                                .Select(day => day == 8 ? 1 : day)
                                .OrderBy(day => day)
                                .ToList<int>();
            // Sunday=1 to Saturday=7, like the shifted list values.
            var weekDay = (int)runDate.DayOfWeek + 1;
            var weekInterval = scheduleData.Value<int>("interval");

            var k = 0;
            var min = 6;
            var max = 7;
            var maxWeek = 1;
            // The loop finds maxWeek, the latest listed day, max, the earliest listed day, and
            // min, the fewest days ahead to a listed day, with today counting as 0.
            foreach (var index in weekDays)
            {
                if (index > maxWeek) { maxWeek = index; }
                if (index < max) { max = index; }
                k = index >= weekDay ? index - weekDay : index + 7 - weekDay;
                if (k < min) { min = k; }
            }

            var now = DateTime.Now;
            var nowHour = now.Hour;
            var nowMinute = now.Minute;
            var startHour = startTime.Hour;
            var startMinute = startTime.Minute;
            // Now is earlier than the start time of day. For example, 09:45 is earlier than
            // both 10:30 and 10:15.
            if (nowHour < startHour || (nowHour == startHour && nowMinute < startMinute))
            {
                runDate = runDate.AddDays(min);
            }
            else if (weekDay == maxWeek)
            {
                // Today is the last listed day and its time has passed, so the run jumps to the
                // earliest listed day, interval weeks on. For Monday, Wednesday and Friday (2, 4,
                // 6), on a Friday with interval 1: 0 + 0 + 7 - 6 + 2 = 3, which is Monday;
                // interval 2 adds 7 more days.
                runDate = runDate.AddDays(7 * (weekInterval - 1) + min + 7 - maxWeek + max);
            }
            else if (weekDays.Contains(weekDay))
            {
                // Today is listed but is not the last listed day, so the run moves to the next
                // listed day: from Monday (2) to Wednesday (4) is 2 days.
                var limit = (weekDays[weekDays.IndexOf(weekDay) + 1]) - weekDay;
                runDate = runDate.AddDays(limit);
            }
            else
            {
                // Today is not listed, so the run moves to the nearest listed day. From Tuesday
                // (3) with 2, 4 and 6 the gaps are 6, 1 and 3, which gives Wednesday.
                runDate = runDate.AddDays(min);
            }

            // The time of day comes from start_time, with seconds set to 0.
            runDate = new DateTime(runDate.Year, runDate.Month, runDate.Day,
                        startHour, startMinute, second: 0);

            return runDate;
        }
        /// <summary>
        /// Writes history rows for the current jobData after stamping REPORTGENEND with the UTC
        /// time. In combined mode it saves one row per entry of ALLEXPORTTYPE, each with its own
        /// export type; otherwise it saves one row for the current EXPORTTYPE. Returns true only
        /// when the last row built has an Id above 0 after saving.
        /// </summary>
        public bool LogReportGenerateHistory(Dictionary<string, string> jobData)
        {
            ReportGenerateHistory? genHistory = null;
            try
            {
                _logger.Info("Inside LogReportGenerateHistory() : ");
                var iDate = DateTime.UtcNow;
                jobData[ReportConstants.REPORTGENEND] = iDate.ToString("yyyy-MM-dd HH:mm:ss");
                string[] exportType = jobData[ReportConstants.ALLEXPORTTYPE].Split(',');
                // Only a SEPARATEMAIL of "false", in any case, selects combined mode; any other
                // value takes the separate path.
                if ("false".Equals(jobData[ReportConstants.SEPARATEMAIL].ToLower()))
                {
                    _logger.Info("LogReportGenerateHistory(), Iterating over combined mail: ");
                    foreach (string item in exportType)
                    {

                        _logger.Info("LogReportGenerateHistory(), Iterating over exportType: " + item);
                        genHistory = new ReportGenerateHistory();
                        ReportGenerateHistory genhis = GetLogContents(jobData);



                        genHistory.configId = genhis.configId;
                        genHistory.jobId = genhis.jobId;
                        genHistory.creationStartTime = DateTime.Parse(jobData[ReportConstants.REPORTGENSTART]);
                        genHistory.creationEndTime = DateTime.Parse(jobData[ReportConstants.REPORTGENEND]);
                        genHistory.exception = genhis.exception;
                        genHistory.dataLength = genhis.dataLength;
                        genHistory.nextScheduleRun = genhis.nextScheduleRun;
                        genHistory.sentTo = genhis.sentTo;
                        // A row whose delivery failed records the size "0kb", and rows for export
                        // type "4" record creation and delivery as false.
                        genHistory.reportSize = genhis.deliveryStatus == false ? "0kb" : genhis.reportSize;
                        genHistory.haNode = genhis.haNode;
                        genHistory.rowCount = genhis.rowCount;
                        genHistory.pageCount = genhis.pageCount;
                        genHistory.selectedColumns = genhis.selectedColumns;
                        genHistory.exportType = item;
                        genHistory.distributionType = genhis.distributionType;
                        genHistory.triggerType = genhis.triggerType;
                        _logger.Info("TriggerType-Comb : " + genhis.triggerType);
                        genHistory.creationStatus = item == "4" ? false : genhis.creationStatus;
                        genHistory.deliveryStatus = item == "4" ? false : genhis.deliveryStatus;
                        _reportGenerationHistoryDAC.saveReportGenerationHistory(genHistory);
                    }
                }
                else
                {
                    _logger.Info("LogReportGenerateHistory(), separate mail: ");

                    genHistory = new ReportGenerateHistory();
                    ReportGenerateHistory? genhis = GetLogContents(jobData);
                    if (genhis != null)
                    {

                        genHistory.configId = genhis.configId;
                        genHistory.jobId = genhis.jobId;
                        // Here the start and end times come from GetLogContents, which parses the
                        // same two keys.
                        genHistory.creationStartTime = genhis.creationStartTime;
                        genHistory.creationEndTime = genhis.creationEndTime;
                        genHistory.exception = genhis.exception;
                        genHistory.dataLength = genhis.dataLength;
                        genHistory.nextScheduleRun = genhis.nextScheduleRun;
                        genHistory.sentTo = genhis.sentTo;
                        genHistory.reportSize = genhis.deliveryStatus == false ? "0kb" : genhis.reportSize;
                        genHistory.haNode = genhis.haNode;
                        genHistory.rowCount = genhis.rowCount;
                        genHistory.pageCount = genhis.pageCount;
                        genHistory.selectedColumns = genhis.selectedColumns;
                        genHistory.exportType = genhis.exportType;
                        genHistory.distributionType = genhis.distributionType;
                        genHistory.triggerType = genhis.triggerType;
                        genHistory.creationStatus = genhis.exportType == "4" ? false : genhis.creationStatus;
                        genHistory.deliveryStatus = genhis.exportType == "4" ? false : genhis.deliveryStatus;
                        _reportGenerationHistoryDAC.saveReportGenerationHistory(genHistory);
                    }
                    else
                    {
                        _logger.Info("report generation is null");
                    }
                }
            }
            catch (CustomExeption e)
            {
                throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
            }
            catch (Exception err)
            {
                _logger.Info("Error while setting reportGenHistory values : " + err.Message);
                throw new CustomExeption(500, err.Message, err.StackTrace, true);
            }
            if (genHistory != null && genHistory.Id > 0)
            {

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one history record from jobData: ids, times and statuses are parsed from their
        /// keys. sentTo is a JSON object with Emails, SFTP, Google-Drive and On-Demand entries,
        /// each an empty string unless that target applies. CONFIGID, JOBID, REPORTGENSTART,
        /// REPORTGENEND, EXPORTTYPE, ROWCOUNT and PAGECOUNT must be present and parse, and a
        /// failure becomes a 500 CustomExeption.
        /// </summary>
        public ReportGenerateHistory GetLogContents(Dictionary<string, string> jobData)
        {
            try
            {
                _logger.Info("FROMgetLogContentsofExportType: " + jobData[ReportConstants.EXPORTTYPE]);
                ReportGenerateHistory? reportGenerateHistory = null;
                JArray jsonSentInfo = new JArray();
                JArray jsonToSentInfo = new JArray();
                JArray jsonDriveSentInfo = new JArray();
                DateTime? scheduledRunDate = jobData.ContainsKey(ReportConstants.NEXTSCHEDULERUN) &&
                    jobData[ReportConstants.NEXTSCHEDULERUN] != null ? DateTime.Parse(jobData[ReportConstants.NEXTSCHEDULERUN]) : null;
                string? distributionType = jobData.ContainsKey(ReportConstants.DISTRIBUTION_TYPE) &&
                    jobData[ReportConstants.DISTRIBUTION_TYPE] != null ? jobData[ReportConstants.DISTRIBUTION_TYPE] : null;
                // Optional keys fall back to null, false or 0, and EXCEPTION is stored as text.
                reportGenerateHistory = new ReportGenerateHistory(
                                        Int64.Parse(jobData[ReportConstants.CONFIGID]),
                                        Int64.Parse(jobData[ReportConstants.JOBID]),
                                        DateTime.Parse(jobData[ReportConstants.REPORTGENSTART]),
                                        DateTime.Parse(jobData[ReportConstants.REPORTGENEND]),
                                        jobData.ContainsKey(ReportConstants.EXCEPTION) ? jobData[ReportConstants.EXCEPTION] : null,
                                        jobData.ContainsKey(ReportConstants.CREATIONSTATUS) ? Boolean.Parse(jobData[ReportConstants.CREATIONSTATUS]) : false,
                                        jobData.ContainsKey(ReportConstants.DATALENGTH) ? Int64.Parse(jobData[ReportConstants.DATALENGTH]) : 0,
                                        scheduledRunDate,
                                        jobData.ContainsKey(ReportConstants.DELIVERYSTATUS) ? Boolean.Parse(jobData[ReportConstants.DELIVERYSTATUS]) : false,
                                        jobData[ReportConstants.EXPORTTYPE],
                                        distributionType
                                        );
                int mailId = jobData.ContainsKey(ReportConstants.MAIL_ID) && jobData[ReportConstants.MAIL_ID] != null ? int.Parse(jobData[ReportConstants.MAIL_ID]) : 0;
                bool sftpEnabled = jobData.ContainsKey("sftpEnabled") && Boolean.Parse(jobData["sftpEnabled"]);
                bool gdriveEnabled = jobData.ContainsKey(ReportConstants.GOOGLEDRIVEEXPORT) && Boolean.Parse(jobData[ReportConstants.GOOGLEDRIVEEXPORT]);
                JObject sentObject = new JObject();
                sentObject["Emails"] = "";
                sentObject["SFTP"] = "";
                sentObject["Google-Drive"] = "";
                sentObject["On-Demand"] = "";
                // The email entry is one object with the mail table's to_address and
                // MAILDELIVERYSTATUS. It is added only when MAIL_ID is non-zero and the mail table
                // is found.
                if (mailId != 0)
                {
                    MailTable mailTable = _mailTableDAC.getMailTableDetails(long.Parse(jobData[ReportConstants.MAIL_ID]));

                    if (mailTable != null)
                    {
                        JObject jsonObject = new JObject();
                        jsonObject["To"] = mailTable.to_address;
                        jsonObject["Status"] = jobData.ContainsKey(ReportConstants.MAILDELIVERYSTATUS) ? Boolean.Parse(jobData[ReportConstants.MAILDELIVERYSTATUS]) : false;
                        jsonToSentInfo.Add(jsonObject);
                        sentObject["Emails"] = jsonToSentInfo;

                    }
                }

                if (sftpEnabled)
                {
                    var site_name = jobData.ContainsKey(ReportConstants.SITE_NAME) ? jobData[ReportConstants.SITE_NAME] : "";
                    // SftpIds must be present when sftpEnabled is true; "3,7" produces two entries
                    // in list order.
                    var sftpList = jobData["SftpIds"].Split(',').ToList<string>();
                    JArray? sftpDetails = null;
                    try
                    {
                        if (jobData.ContainsKey(ReportConstants.SFTPDELIVERYINFO))
                            sftpDetails = JArray.Parse(jobData[ReportConstants.SFTPDELIVERYINFO]);
                    }
                    catch (Exception e)
                    {
                        throw new CustomExeption(500, "Error Parsing Sftp Delivery Info", e.StackTrace, true);
                    }

                    for (int i = 0; i < sftpList.Count; i++)
                    {
                        var configDeleted = false;
                        // Every listed SFTP id must parse. A deleted configuration is recorded as
                        // "Deleted SFTP Configuration!"; any other failure aborts the whole
                        // history entry.
                        long configId = long.Parse(sftpList[i]);
                        SftpConfig sftpInfo = _sftpDAC.getSftpInfo(configId);
                        string toSftpPath = "";

                        if (sftpInfo != null)
                        {
                            toSftpPath = sftpInfo.folder;
                        }
                        else
                        {
                            configDeleted = true;
                        }

                        JObject curObj = new JObject();
                        try
                        {
                            if (configDeleted)
                            {
                                throw new CustomExeption(500, "Config Deleted", "", true);
                            }
                            curObj["To"] = toSftpPath;
                            // The status comes from the SFTPDELIVERYINFO entry whose id matches,
                            // such as {"id":3,"success":true}; with no delivery info the shared
                            // SFTPDELIVERYSTATUS applies. When info exists but no entry matches,
                            // the object has no Status.
                            if (sftpDetails != null && sftpDetails.Count > 0)
                            {
                                foreach (JObject details in sftpDetails)
                                {
                                    try
                                    {
                                        if (configId == long.Parse(details["id"].ToString()))
                                        {
                                            curObj["Status"] = bool.Parse(details["success"].ToString());
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        curObj["Status"] = false;
                                        _logger.Info($"Error setting status for SFTP for id {configId}");
                                        throw new CustomExeption(500, $"Error setting status for SFTP for id {configId}", e.StackTrace, true);
                                    }
                                }
                            }
                            else
                            {
                                curObj["Status"] = bool.Parse(jobData[ReportConstants.SFTPDELIVERYSTATUS]);
                            }

                            jsonSentInfo.Add(curObj);
                        }
                        catch (Exception e)
                        {
                            _logger.Info($"SFTP Config with id: {configId} NOT FOUND");
                            if (configDeleted)
                            {
                                curObj["To"] = "Deleted SFTP Configuration!";
                                curObj["Status"] = false;
                                jsonSentInfo.Add(curObj);
                            }
                            else
                            {
                                throw new CustomExeption(500, e.Message, e.StackTrace, true);
                            }
                        }
                    }
                    sentObject["SFTP"] = jsonSentInfo;
                }
                if (gdriveEnabled)
                {
                    // Only the first storage config returned for true is recorded, with its
                    // GsReportPath and GDRIVEDELIVERYSTATUS, which must then parse as a boolean.
                    List<StorageConfig> gdriveConfigs = _storageConfigDAC.getStorageConfigsByStatus(true);

                    if (gdriveConfigs.Count > 0)
                    {
                        StorageConfig config = gdriveConfigs[0];
                        JObject specificSentInfo = new JObject();
                        specificSentInfo["To"] = config.GsReportPath;
                        specificSentInfo["Status"] = bool.Parse(jobData[ReportConstants.GDRIVEDELIVERYSTATUS]);
                        jsonDriveSentInfo.Add(specificSentInfo);
                        sentObject["Google-Drive"] = jsonDriveSentInfo;
                    }
                }
                reportGenerateHistory.sentTo = sentObject.ToString();
                reportGenerateHistory.reportSize = jobData.ContainsKey("reportSize") ? jobData["reportSize"] : "";

                reportGenerateHistory.haNode = GetEngineHostName();
                reportGenerateHistory.rowCount = int.Parse(jobData[ReportConstants.ROWCOUNT]);
                reportGenerateHistory.pageCount = int.Parse(jobData[ReportConstants.PAGECOUNT]);
                reportGenerateHistory.selectedColumns = jobData.ContainsKey(ReportConstants.COLUMNSEXPORTED) ?
                                jobData[ReportConstants.COLUMNSEXPORTED] : "";
                // Any trigger other than "Run-Now" is recorded as "Burst". On-demand runs never
                // set _triggerType, so they get "Burst" or the value left over from the last
                // scheduled run.
                if (_triggerType != null && _triggerType.Equals("Run-Now"))

                {
                    reportGenerateHistory.triggerType = _triggerType;

                }
                else
                {
                    reportGenerateHistory.triggerType = "Burst";
                }
                return reportGenerateHistory;
            }
            catch (CustomExeption e)
            {
                throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
            }
            catch (Exception e)
            {
                throw new CustomExeption(500, e.Message, e.StackTrace, true);
            }
        }

        /// <summary>
        /// Resolves the local machine name through DNS and returns the host name of that entry. A
        /// failed lookup is logged and becomes a 500 CustomExeption, which aborts the history
        /// record.
        /// </summary>
        private String GetEngineHostName()
        {
            try
            {
                return System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName;
            }
            catch (Exception e)
            {
                _logger.Info("Error getting host name: " + e.Message);
                throw new CustomExeption(500, e.Message, e.StackTrace, true);
            }
        }
    }
}
