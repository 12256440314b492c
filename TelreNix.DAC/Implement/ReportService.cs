/*
 * Reads and writes report data through one ReportDbContext: report layouts with their templates
 * and sites, generated report records, folders, scheduling configurations, jobs, burst settings,
 * storage, service URLs and mail entries. Most methods return entities straight from the context.
 * For jobs, GetJob, GetConfig and GetJobData chain together to build a flat string dictionary.
 * SaveReport is the one write that spans several tables: it finds or creates a site, then adds a
 * template, a report and a site-template mapping inside a single transaction. Reports are
 * soft-deleted, so every report query skips rows whose deleted flag is set.
 */
using System.Data.Common;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using MeldaRo.Entities;
using ValnoVik.DAC.Context;
using TelreNix.DAC.Interface;
using MeldaRo.Entities.DbModels;
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.ComponentModel.Design;

namespace TelreNix.DAC.Implement
{
    /// <summary>
    /// Thin data-access layer over ReportDbContext. Each public method runs its own query and,
    /// where it writes, its own SaveChanges, so calls share no state beyond the context's change
    /// tracker.
    /// </summary>
    public class ReportService : IReportService
    {

        /// <summary>
        /// Shared by every method. Entities loaded without AsNoTracking stay tracked here, which is
        /// how UpdateReport, DeleteReport and the config updates persist edits by just calling
        /// SaveChanges.
        /// </summary>
        private ReportDbContext _db;
        public IConfiguration Configuration { get; }
        public ReportService(ReportDbContext db)
        {
            _db = db; 
        }
        /// <summary>
        /// Returns null both when the id does not exist and when the matching report has been
        /// soft-deleted, so callers cannot tell the two cases apart.
        /// </summary>
        public DxReports GetReportItem(string reportId)
        {
            return _db.Reports.FirstOrDefault(x => x.id == reportId && x.deleted == false);
        }

        public async Task<DxReports> GetReportItemAsync(string reportId)
        {
            return await _db.Reports.FirstOrDefaultAsync(x => x.id == reportId && x.deleted == false);
        }

        /// <summary>
        /// Matching ignores case because both sides are lowered before comparing; for example,
        /// "Sales" finds a stored "SALES". reportName must not be null, because ToLower is called
        /// on it.
        /// </summary>
        public DxReports GetReportItemByName(string reportName)
        {
            return _db.Reports.FirstOrDefault(x => x.name.ToLower() == reportName.ToLower() && x.deleted == false);
        }

        public async Task<DxReports> GetReportItemByNameAsync(string reportName)
        {
            return await _db.Reports.FirstOrDefaultAsync(x => x.name.ToLower() == reportName.ToLower() && x.deleted == false);
        }

        /// <summary>
        /// Unlike the report lookups, this matches the name exactly and does not filter on
        /// deletion. AsNoTracking means later changes to the returned template are not saved by
        /// SaveChanges on this context.
        /// </summary>
        public Templates GetReportTemplateByName(string reportName)
        {
            return _db.Templates.AsNoTracking().FirstOrDefault(x => x.name == reportName);
        }

        public async Task<Templates> GetReportTemplateByNameAsync(string reportName)
        {
            return await _db.Templates.AsNoTracking().FirstOrDefaultAsync(x => x.name == reportName);
        }

        /// <summary>
        /// Inserts a site if needed, then a template, a report and a site-template mapping, each
        /// with its own SaveChanges so the database-generated ids can be read back. Because all of
        /// this runs inside one transaction, nothing is committed unless the mapping gets an id. As
        /// a side effect, the new template id is written into report.template_id, so the caller's
        /// model carries it afterwards.
        /// </summary>
        public void SaveReport(ReportModel report)
        {
            // Every SaveChanges below joins this transaction. When the using block ends without
            // Commit, disposing the transaction discards the earlier inserts.
            using (var transaction = _db.Database.BeginTransaction())
            {
                try
                {
                    // The null check sits inside the try, so the CustomExeption it throws reaches
                    // the general catch below, which rolls back the still-empty transaction and
                    // rethrows.
                    if (report == null)
                    {
                         throw new CustomExeption(400, "Report Object not found");
                    }
                    /** Already created duplicates are handled here by checking the existing sites Data 
                     **/

                    Sites existingSite = null;
                    // Stays 0 until a site is found or saved; the check further down relies on 0
                    // meaning no usable site.
                    long existingSiteId = 0;

                    // Search for existing site by content_url and tab_config_id
                    existingSite = _db.Sites.FirstOrDefault(x =>
                    x.content_url == (report.content_url.ToUpper().Equals("DEFAULT") ? "" : report.content_url) &&
                    x.tab_config_id == report.tab_config_id);

                    // The site is matched on both content_url and tab_config_id. Any casing of
                    // "DEFAULT" is stored and searched as an empty content_url, while the site
                    // name keeps the text as given. For example, content_url "Default" creates a
                    // site named "Default" with content_url "". report.content_url must not be
                    // null, because ToUpper is called on it.
                    if (existingSite == null)
                    {
                        // Create new site if not found
                        existingSite = new Sites
                        {
                            name = report.content_url,
                            content_url = report.content_url.ToUpper().Equals("DEFAULT") ? "" : report.content_url,
                            tableau_id = report.site_id,
                            created_by = report.created_by,
                            created_date = report.created_at,
                            tab_config_id = report.tab_config_id,
                            updated_by = report.created_by,
                            updated_date = report.created_at
                        };
                        _db.Sites.Add(existingSite);
                        // Saved right away so the generated id can be read on the next line and
                        // used for the mapping.
                        _db.SaveChanges();
                        existingSiteId = existingSite.id;
                    }
                    else
                    {
                        // Site exists, get its ID for further processing
                        existingSiteId = existingSite.id;
                    }

                    // Guards against a site whose id came back as 0. A positive id lets the
                    // template insert go ahead.
                    if (existingSiteId > 0)
                    {
                        // A new template row is created on every call, even when a template with
                        // the same name already exists.
                        Templates template = new Templates
                        {

                            name = report.name,
                            created_at = report.created_at,
                            tab_config_id = report.tab_config_id,
                            created_by = report.created_by,
                            modified_by = report.modified_by,
                            modified_at = report.modified_at
                        };
                        _db.Templates.Add(template);
                        _db.SaveChanges();
                        // Reading template.id only works after SaveChanges, because that is when
                        // the database-generated key is filled in.
                        report.template_id = template.id;

                        if (report.template_id > 0)
                        {
                            // modified_at and modified_by are set from the creation values, so a
                            // new report starts out with equal created and modified fields.
                            // site_id here is the incoming report.site_id, not the local site
                            // row's id.
                            var reportData = new DxReports
                            {
                                name = report.name,
                                template_id = report.template_id,
                                layout = report.layout,
                                display_name = report.display_name,
                                workbook_id = report.workbook_id,
                                site_id = report.site_id,
                                created_at = report.created_at,
                                modified_at = report.created_at,
                                deleted = false,
                                created_by = report.created_by,
                                modified_by = report.created_by,
                                cultures = report.cultures
                            };
                            // The report is saved before the mapping. A failure here raises
                            // DbUpdateException and skips the mapping and the commit.
                            _db.Reports.Add(reportData);
                            _db.SaveChanges();

                            // Links the resolved local site id to the new template. This is the
                            // last insert, and its id decides whether anything is committed.
                            var siteTemplateMapping = new SiteTemplateMapping
                            {
                                site_id = existingSiteId,
                                template_id = report.template_id
                            };
                            _db.SiteTemplateMapping.Add(siteTemplateMapping);
                            _db.SaveChanges();


                            if (siteTemplateMapping.id > 0)
                            {
                                // The only path that keeps the inserted rows. Every other branch
                                // either rolls back or leaves the transaction to be discarded on
                                // dispose.
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                                throw new CustomExeption(500, "SiteMapping not saved");
                            }
                        }
                        else
                        {
                            transaction.Rollback();
                            throw new CustomExeption(500, "Template not saved");
                        }
                    }
                    else
                    {
                        transaction.Rollback();
                        throw new CustomExeption(500, "Sites not saved");
                    }
                }
                catch (DbUpdateException dbEx)
                {
                    // Log details about each failed entity
                    foreach (var entry in dbEx.Entries)
                    {
                        Console.WriteLine($"Entity of type {entry.Entity.GetType().Name} in state {entry.State} could not be updated");
                    }

                    // Optionally log the inner exception for more SQL-specific details
                    if (dbEx.InnerException != null)
                    {
                        Console.WriteLine("Inner Exception: " + dbEx.InnerException.Message);
                    }

                    // Re-throw the exception after logging
                    throw;
                }
                catch (Exception e)
                {
                    // Handles every other failure, including the CustomExeption thrown above. It
                    // calls Rollback and rethrows the original exception unchanged.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Only layout, modified_at, modified_by and cultures are copied from the incoming object;
        /// every other field of the stored report stays as it was. The related template's
        /// modified_at is bumped in the same SaveChanges, so both rows change together. An incoming
        /// report whose stored row is soft-deleted is rejected with 400 "Report not found".
        /// </summary>
        public void UpdateReport(DxReports report)
        {

            if (report == null)
            {
                throw new CustomExeption(400, "Report Object not found");
            }

            if (String.IsNullOrEmpty(report.id))
            {
                throw new CustomExeption(400, "ReportId is missing");
            }

            var reportData = _db.Reports.FirstOrDefault(x => x.id == report.id && x.deleted == false);
            if (reportData == null)
            {
                throw new CustomExeption(400, "Report not found");
            }
            // A missing template is not an error. The report is still updated, but no template
            // timestamp changes.
            var template = _db.Templates.FirstOrDefault(x => x.id == reportData.template_id);
            if (template != null)
            {
                template.modified_at = report.modified_at;
            }
            reportData.layout = report.layout;
            reportData.modified_at = report.modified_at;
            reportData.modified_by = report.modified_by;
            reportData.cultures = report.cultures;
            _db.SaveChanges();
        }

        /// <summary>
        /// Soft delete: the row stays in the table with deleted set to true, so every report query
        /// in this class hides it. Deleting an already-deleted report fails with 400, because the
        /// lookup filters it out.
        /// </summary>
        public void DeleteReport(string reportId)
        {

            if (String.IsNullOrEmpty(reportId))
            {
                throw new CustomExeption(400, "ReportId is missing");
            }
            var reportData = _db.Reports.FirstOrDefault(x => x.id == reportId && x.deleted == false);
            if (reportData == null)
            {
                throw new CustomExeption(400, "Report not found");
            }
            // Uses DateTime.Now, the server's local time, whereas other timestamps in this class
            // come from the caller.
            reportData.modified_at = DateTime.Now;
            reportData.deleted = true;
            _db.SaveChanges();
        }

        /// <summary>
        /// Fills each property that is null on updateObj with the value of the same-named property
        /// on originalObj, then returns updateObj, which it changes in place. For example, if
        /// originalObj has Name "A" and Code "X" and updateObj has Name null and Code "Y", the
        /// result has Name "A" and Code "Y". originalObj must have a readable property for every
        /// such name, and every null property on updateObj must be writable.
        /// </summary>
        public static object CheckUpdateObject(object originalObj, object updateObj)
        {
            var type = updateObj.GetType();
            var props = type.GetProperties();
            foreach (var prop in props)
            {
                // Value-type properties are never null here, so only reference and nullable
                // properties are ever copied across.
                if (prop.GetValue(updateObj, null) == null)
                {
                    prop.SetValue(updateObj, originalObj.GetType().GetProperty(prop.Name).GetValue(originalObj, null));
                }
            }

            return updateObj;
        }
        /// <summary>
        /// Inserts the generated report record and returns its key, which is only filled in after
        /// SaveChanges. The catch rethrows without changing the exception.
        /// </summary>
        public long saveGeneratedReportName(GeneratedReport report)
        {
            try
            {
                if (report == null)
                    throw new CustomExeption(400, "Report Object not found");
                _db.GeneratedReport.Add(report);
                _db.SaveChanges();
                return report.gen_report_id;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the folder's id on success. It returns -1 both when no folder has that id and
        /// when any exception occurs, and in the exception case it only writes the message to the
        /// console. SingleOrDefault also throws, and so yields -1, when more than one folder shares
        /// the id.
        /// </summary>
        public long updateFolder(long folderId, DateTime updatedDate)
        {
            try
            {
                var folder = _db.Folder.SingleOrDefault(x => x.Id == folderId);
                if (folder != null)
                {
                    folder.UpdatedDate = updatedDate;
                    _db.SaveChanges();
                    return folder.Id;
                }
                else
                    return -1;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error updating folder: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Adds one to the configuration's runs counter and returns 1, or returns -1 when no
        /// configuration has that id. Because the value is read and then written back, two
        /// concurrent calls can both see the same starting count.
        /// </summary>
        public int UpdateJobRuns(long configId)
        {
            try
            {
                var config = _db.Configure.SingleOrDefault(x => x.config_id == configId);
                if (config != null)
                {
                    config.runs = config.runs + 1;
                    _db.SaveChanges();
                    return 1;
                }
                else
                    return -1;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Stores the new status and returns 1, or returns -1 when the configuration is missing.
        /// Status 4 also clears next_time in the same save.
        /// </summary>
        public int UpdateConfigStatus(long config_id, int status)
        {
            var config = _db.Configure.SingleOrDefault(x => x.config_id == config_id);
            if (config != null)
            {
                config.status = status;
                if (config.status == 4)
                    config.next_time = null;
                _db.SaveChanges();
                return 1;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// First throws when there is no match. The catch turns that, and any other error, into a
        /// null return.
        /// </summary>
        public Configure GetConfigInfo(long config_id)
        {
            try
            {
                return _db.Configure.First(x => x.config_id == config_id);
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Only jobs with status 1 are returned; any other status gives null. A jobId that is not a
        /// valid long makes long.Parse throw, and that error is rethrown as a CustomExeption with
        /// code 500 carrying the parse message.
        /// </summary>
        public Job GetJob(string jobId)
        {
            try
            {
                long parsedJobId = long.Parse(jobId);
                var job = _db.Jobs.Where(x => x.job_id == parsedJobId && x.status == 1).ToList();

                if (job.Any())
                {
                    return job.First();
                }
                return null;
            }
            catch (Exception e)
            {
                throw new CustomExeption(500, e.Message);
            }
        }
        /// <summary>
        /// Builds a new, detached Configure by merging the scheduling row with its tableau_config
        /// row. username, server and api_version come from tableau_config; the rest are copied from
        /// the scheduling row. Returns null when no configuration has the id. Any error, including
        /// a missing or duplicated tableau_config row under Single, is rethrown as a 500
        /// CustomExeption.
        /// </summary>
        private Configure GetConfig(int configID)
        {
            try
            {
                Configure configuration = null;

                var configs = _db.Configure.Where(x => x.config_id == (configID)).ToList();
                if (configs != null && configs.Any())
                {
                    var firstConfigure = configs.First();
                    // mail_id and folder_id are turned into text and parsed back, so an empty text
                    // becomes 0. Any other text must parse as a number, or the whole call fails
                    // with 500.
                    var mailId = firstConfigure.mail_id.ToString();
                    var folderId = firstConfigure.folder_id.ToString();

                    var tableauData = _db.tableau_config.Single(x => x.id == (firstConfigure.tab_config_id));

                    configuration = new Configure
                    {
                        config_id = firstConfigure.config_id,
                        username = tableauData.username,
                        as_user = firstConfigure.as_user,
                        server = tableauData.server,
                        api_version = tableauData.api_version,
                        filter_data = firstConfigure.filter_data,
                        parameter_data = firstConfigure.parameter_data,
                        image_data = firstConfigure.image_data,
                        view_content_url = firstConfigure.view_content_url,
                        report_name = firstConfigure.report_name,
                        created_date = firstConfigure.created_date,
                        updated_date = firstConfigure.updated_date,
                        export_type = firstConfigure.export_type.ToString(),
                        permission = firstConfigure.permission,
                        folder_id = string.IsNullOrEmpty(folderId) ? 0 : long.Parse(folderId),
                        is_export = firstConfigure.is_export,
                        mail_id = string.IsNullOrEmpty(mailId) ? 0 : int.Parse(mailId),
                        selected_columns = firstConfigure.selected_columns,
                        site_name = firstConfigure.site_name,
                        client_offset = firstConfigure.client_offset,
                        available_parameter_data = firstConfigure.available_parameter_data,
                        status = firstConfigure.status,
                        transpose_data = firstConfigure.transpose_data,
                        sftp_ids = firstConfigure.sftp_ids ,
                        is_separate_mail = firstConfigure.is_separate_mail
                    };

                    configuration.dynamic_csv_delimiter = firstConfigure.dynamic_csv_delimiter;
                    // Nullable flags are normalised so that a missing value becomes false.
                    // is_customreport_timestamp_enabled and filter_by_enabled are copied as they
                    // are, so they can still be null.
                    configuration.encryption_enabled = firstConfigure.encryption_enabled.HasValue ? firstConfigure.encryption_enabled : false;
                    configuration.encryption_password = firstConfigure.encryption_password;
                    configuration.custom_report_name = firstConfigure.custom_report_name;
                    configuration.is_customreport_timestamp_enabled = firstConfigure.is_customreport_timestamp_enabled;
                    configuration.date_format = firstConfigure.date_format;
                    configuration.is_generate_txt_enabled = firstConfigure.is_generate_txt_enabled.HasValue ? firstConfigure.is_generate_txt_enabled : false;
                    configuration.is_encapsulate_data_enabled = firstConfigure.is_encapsulate_data_enabled ?? false;
                    configuration.sftp_enabled = firstConfigure.sftp_enabled.HasValue ? firstConfigure.sftp_enabled : false;
                    configuration.is_report_burst = firstConfigure.is_report_burst.HasValue ? firstConfigure.is_report_burst : false;
                    configuration.is_google_drive = firstConfigure.is_google_drive.HasValue ? firstConfigure.is_google_drive : false;
                    configuration.sftp_ids = firstConfigure.sftp_ids;
                    configuration.is_embeded = firstConfigure.is_embeded.HasValue ? firstConfigure.is_embeded : false;
                    configuration.filter_by_enabled = firstConfigure.filter_by_enabled;
                    configuration.filter_by = firstConfigure.filter_by;
                    configuration.mapping_id = firstConfigure.mapping_id;
                    configuration.is_separate_mail = !firstConfigure.is_separate_mail.HasValue ? false : firstConfigure.is_separate_mail;
                    configuration.cultures = firstConfigure.cultures;
                }
                return configuration;
            }
            catch (Exception e)
            {
                throw new CustomExeption(500, e.Message);
            }
        }

        /// <summary>
        /// Flattens a job and its merged configuration into string key and value pairs. Returns
        /// null when the job is not active or its configuration is missing. Defaults: folder and
        /// mail ids fall back to "0", the CSV delimiter to ",", the custom report name to "", and
        /// PAGECOUNT and ROWCOUNT always start at "0". Any failure, including one already wrapped
        /// by GetJob or GetConfig, is wrapped again as a 500 CustomExeption.
        /// </summary>
        public Dictionary<string, string> GetJobData(string jobID)
        {
            try
            {
                var job = GetJob(jobID);

                if (job != null)
                {
                    var config = GetConfig(job.config_id);

                    if (config != null)
                    {

                        var Data = new Dictionary<string, string>();
                        Data[ReportConstants.CULTURE] = config.FirstCulture;
                        Data[ReportConstants.JOBID] = job.job_id.ToString();
                        Data[ReportConstants.CONFIGID] = job.config_id.ToString();
                        Data[ReportConstants.SERVER] = config.server;
                        Data[ReportConstants.USERNAME] = config.username;
                        Data[ReportConstants.ASUSER] = config.as_user;
                        Data[ReportConstants.APIVERSION] = config.api_version;
                        // Both image keys are written, with the same value, only when image_data
                        // is present. Otherwise neither key exists, so readers must check for the
                        // key before using it.
                        if (!string.IsNullOrEmpty(config.image_data))
                        {
                            Data[ReportConstants.IMAGEURL] = config.image_data;
                            Data[ReportConstants.IMAGES] = config.image_data;
                        }
                        Data[ReportConstants.VIEWURL] = config.view_content_url;
                        Data[ReportConstants.FILTERDATA] = config.filter_data;
                        Data[ReportConstants.PARAMETERDATA] = config.parameter_data;
                        Data[ReportConstants.REPORTNAME] = config.report_name;
                        Data[ReportConstants.EXPORTTYPE] = config.export_type;
                        Data[ReportConstants.PERMISSION] = config.permission.ToString();
                        if (config.folder_id != null)
                        {
                            Data[ReportConstants.FOLDERID] = config.folder_id.ToString();
                        }
                        else
                        {
                            Data[ReportConstants.FOLDERID] = "0";
                        }

                        Data[ReportConstants.MAIL_EXPORT] = config.is_export.ToString();
                        // A mail_id of 0 or below is stored as "0", so readers see one consistent
                        // value meaning no mail.
                        if (config.mail_id > 0)
                        {
                            Data[ReportConstants.MAIL_ID] = config.mail_id.ToString();
                        }
                        else
                        {
                            Data[ReportConstants.MAIL_ID] = "0";
                        }
                        Data[ReportConstants.SELECTED_COLUMNS] = config.selected_columns;
                        Data[ReportConstants.SITE_NAME] = config.site_name;
                        Data[ReportConstants.CLIENT_OFFSET] = config.client_offset;
                        Data[ReportConstants.FILTER_MAP] = config.available_parameter_data;
                        Data["status"] = config.status.ToString();
                        Data["transposeData"] = config.transpose_data.ToString();
                        Data["sftpEnabled"] = config.sftp_enabled.ToString();
                        Data["customTimestampEnabled"] = (config.is_customreport_timestamp_enabled ?? false).ToString();
                        // When dynamic_csv_delimiter is null, the dictionary gets "," under
                        // dynamicCsvOutputDelimiter.
                        string dynamic_csv_delimiter = config.dynamic_csv_delimiter != null? config.dynamic_csv_delimiter : ",";
                        Data["customReportName"] = config.custom_report_name != null? config.custom_report_name : "" ;
                        Data["dateFormat"] = config.date_format;
                        Data["generateTxtEnabled"] = (config.is_generate_txt_enabled ?? false).ToString();
                        Data["encapsulateDataEnabled"] = (config.is_encapsulate_data_enabled ?? false).ToString();
                        Data["dynamicCsvOutputDelimiter"] = dynamic_csv_delimiter;
                        Data["isReportBurst"] = config.is_report_burst.ToString();
                        Data[ReportConstants.GOOGLEDRIVEEXPORT] = config.is_google_drive.ToString();
                        Data["isEncryptionEnabled"] = config.encryption_enabled.ToString();
                        Data["encryptionPassword"] = config.encryption_password;
                        Data["SftpIds"] = config.sftp_ids;
                        Data["isEmbeded"] = config.is_embeded.ToString();
                        Data[ReportConstants.SEPARATEMAIL] = config.is_separate_mail.ToString();
                        Data[ReportConstants.ZIPFILEPATH] = config.zip_file_path;
                        Data[ReportConstants.FILTERBYSTATUS] = config.filter_by_enabled.ToString();
                        Data[ReportConstants.FILTERBY] = config.filter_by;
                        Data[ReportConstants.MAPPINGID] = config.mapping_id.ToString();
                        Data[ReportConstants.PAGECOUNT] = "0";
                        Data[ReportConstants.ROWCOUNT] = "0";
                        // Starts as the same value as EXPORTTYPE and is kept under its own key.
                        Data[ReportConstants.ALLEXPORTTYPE] = config.export_type;

                        return Data;
                    }
                    return null;
                }
                return null;
            }
            catch (Exception e)
            {
                throw new CustomExeption(500, e.Message);
            }
        }
        /**
        * This method returns the jobs corresponding to given jobId if it's an active report burst job, else an empty list
        */
        public List<Job> GetActiveReportBurstById(long jobId)
        {
            try
            {
                // The inner join means only jobs whose configuration has at least one burst row
                // match, and only with status 1. The dates come back formatted as text with a time
                // zone. A job with several burst rows appears once per row.
                string sql = "SELECT jt.job_id, jt.config_id, jt.status, jt.report_engine_name, TO_CHAR(jt.created_date, 'YYYY-MM-DD HH24:MI:SS TZ') as created_date, TO_CHAR(jt.updated_date, 'YYYY-MM-DD HH24:MI:SS TZ') as updated_date FROM ppserver.job_table jt INNER JOIN ppserver.report_burst_configure_table rbct ON jt.config_id=rbct.config_id WHERE jt.job_id={0} AND status=1";

                // FromSqlRaw turns the {0} placeholder into a database parameter holding jobId,
                // instead of pasting the number into the SQL text.
                var jobs = _db.Jobs.FromSqlRaw(sql,jobId);
                return jobs.ToList();
            }
            catch
            {
                throw;
            }
        }
        /**
        * This is a helper method to get active job from db
        */
        private Job GetReportBurstJob(string jobID)
        {
            // jobID must be numeric; otherwise long.Parse throws and the exception reaches the
            // caller unwrapped. If the query returns duplicate rows from the join, only the first
            // is used.
            var jobs = GetActiveReportBurstById(long.Parse(jobID));
            if (jobs != null && jobs.Count > 0)
            {
                return jobs[0];
            }
            return null;
        }
        /**
        * This method checks if given jobId is a report burst job
        */
        public bool IsReportBurstJob(string jobID)
        {
            var job = GetReportBurstJob(jobID);
            if (job == null)
            {
                return false;
            }

            // Checks again for burst rows of the job's configuration. Any job returned by the join
            // query above already has at least one, so this check passes for every non-null job.
            var list = _db.report_burst_configure_table.Where(x => x.config_id == job.config_id).ToList();
            if (list != null && list.Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns new objects that are not tracked by the context. They carry only filter_data,
        /// parameter_data, users and user_type, so every other field, including config_id, keeps
        /// its default. An unknown configID gives an empty list, not null.
        /// </summary>
        public List<report_burst_configure_table> GetReportBurstConfig(int configID)
        {
            var list = _db.report_burst_configure_table.Where(x => x.config_id == configID).ToList();
            var newList = new List<report_burst_configure_table>();

            foreach (var item in list) {
                newList.Add(new report_burst_configure_table
                {
                    filter_data = item.filter_data,
                    parameter_data = item.parameter_data,
                    users = item.users,
                    user_type = item.user_type
                    });
            }

            return newList;           
        }
        //This is a wrapper method which gives all the data neccessary for processing a burst job
        public ReportBurstConfigureWrapper GetReportBurstJobData(string jobID)
        {
            // jobID must belong to an active burst job. If it does not, job is null and reading
            // job.config_id below throws. GetJobData can also return null, which is then stored as
            // JobData.
            var job = GetReportBurstJob(jobID);

            var jobData = GetJobData(jobID);

            var result = new ReportBurstConfigureWrapper
            {
                JobData = jobData
            };

            var burstConfigData = GetReportBurstConfig(job.config_id);
            // ReportBurstConfigure is assigned only when at least one burst row exists; otherwise
            // it keeps whatever default the wrapper gives it.
            if (burstConfigData != null && burstConfigData.Any())
            {
                result.ReportBurstConfigure = burstConfigData;
            }
            return result;
        }
        
        

        public StorageConfig GetStorageConfig()
        {
            // Single requires exactly one StorageConfig row and throws on zero or more than one.
            return _db.StorageConfig.Single();
        }
        /// <summary>
        /// Loops over every active entry and keeps the last URL in enumeration order, returning ""
        /// when there is none. For example, active rows with URLs "a" then "b" give "b". The query
        /// has no ordering, so which row counts as last depends on what the database returns.
        /// </summary>
        public string GetServiceUrl()
        {
            var serviceurl = _db.ServiceUrlConfig.Where(config => config.Status == true);
            string url = "";
            foreach (var urlObj in serviceurl)
            {
                url = urlObj.Url;
            }
            return url;
        }
        /// <summary>
        /// A mailId of 0 or below skips the query and returns null. For a positive id, Single
        /// requires exactly one matching mail row and throws otherwise.
        /// </summary>
        public MailBody GetMailByID(long mailId)
        {
            MailBody mailInfo = null;
            if (mailId > 0)
            {
                var mail = _db.MailTable.Single(x => x.mail_id == mailId);
                if (mail != null)
                {
                    mailInfo = new MailBody(mail.create_user, mail.to_address, mail.subject, mail.body);
                }
            }
            return mailInfo;
        }
        /// <summary>
        /// Returns the whole template row, not just its tab_config_id. Single throws when no
        /// template, or more than one, has the id, and the catch rethrows the error unchanged.
        /// </summary>
        public Templates GetTabConfigIdByTemplateId(long template_id)
        {
            try
            {
                return _db.Templates.Single(x => x.id == template_id);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Loads every report that is not soft-deleted into memory. Any error is rethrown as a 500
        /// CustomExeption whose message starts with "Error fetching all reports: ".
        /// </summary>
        public List<DxReports> GetAllReports()
        {
            try
            {
                return _db.Reports.Where(report => !report.deleted).ToList();
            }
            catch (Exception ex)
            {
                throw new CustomExeption(500, "Error fetching all reports: " + ex.Message);
            }
        }
        /// <summary>
        /// Same filter and error wrapping as GetAllReports, but the rows are loaded asynchronously.
        /// </summary>
        public async Task<List<DxReports>> GetAllReportsAsync()
        {
            try
            {
                return await _db.Reports.Where(report => !report.deleted).ToListAsync();
            }
            catch (Exception ex)
            {
                throw new CustomExeption(500, "Error fetching all reports: " + ex.Message);
            }
        }
    }
}
