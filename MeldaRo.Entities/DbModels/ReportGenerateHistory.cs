/*
 * Maps a row of ppserver report_gen_history. Each row records one report generation attempt for a
 * configuration and job: start and end times, any exception text, whether creation and delivery
 * succeeded, the data size and counts, export and trigger types, and the next scheduled run. The
 * parameterless constructor serves Entity Framework. The other constructor fills the core outcome
 * fields in one call and leaves the remaining fields at their defaults.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MeldaRo.Entities.DbModels
{
    [Table("report_gen_history", Schema = "ppserver")]
    public class ReportGenerateHistory
    {
        /// <summary>
        /// A long key left at 0 is generated on insert by Entity Framework convention. The
        /// constructor never sets it.
        /// </summary>
        [Key]
        [Column("report_gen_id")]
        public long Id { get; set; }

        [Column("config_id")]
        public long configId { get; set; }

        [Column("job_id")]
        public long jobId { get; set; }

        [Column("creation_start_time")]
        public DateTime creationStartTime { get; set; }

        [Column("creation_end_time")]
        public DateTime creationEndTime { get; set; }

        [Column("sent_to")]
        public string? sentTo { get; set; }

        [Column("exception")]
        public string? exception { get; set; }

        [Column("creation_status")]
        public bool creationStatus { get; set; }
        
        [Column("data_length")]
        public long dataLength { get; set; }

        [Column("next_schedule_run")]
        public DateTime? nextScheduleRun { get; set; }

        [Column("delivery_status")]
        public bool deliveryStatus { get; set; }

        [Column("report_size")]
        public string? reportSize { get; set; }

        [Column("ha_node")]
        public string? haNode { get; set; }

        [Column("page_count")]
        public int pageCount { get; set; }

        [Column("row_count")]
        public int rowCount { get; set; }

        [Column("selected_columns")]
        public string? selectedColumns { get; set; }

        [Column("export_type")]
        public string? exportType { get; set; }

        /// <summary>
        /// NotMapped takes precedence over the Column attribute, so distributionType is never
        /// written to or read from report_gen_history. A loaded row has it null even though the
        /// constructor accepts a value.
        /// </summary>
        [Column("distribution_type")]
        [NotMapped]
        public string? distributionType { get; set; }

        [Column("trigger_type")]
        public string? triggerType { get; set; }

        public ReportGenerateHistory() { }

        /// <summary>
        /// The constructor does not set sentTo, reportSize, haNode, pageCount, rowCount,
        /// selectedColumns or triggerType. These keep null or 0 unless they are assigned
        /// afterwards. nextScheduleRun may be null when no further run is given.
        /// </summary>
        public ReportGenerateHistory(long  aConfigId, long aJobId, DateTime aCreationStartTime, DateTime aCreationEndTime, string anException,
            bool aCreationStatus, long aDataLength, DateTime? aNextScheduleRun, bool aDeliveryStatus, string? anExportType, string aDistributionType) {

            configId = aConfigId;           
            jobId = aJobId;
            creationStartTime = aCreationStartTime;
            creationEndTime = aCreationEndTime;                     
            exception = anException;            
            creationStatus = aCreationStatus;
            dataLength = aDataLength;
            nextScheduleRun = aNextScheduleRun;
            deliveryStatus = aDeliveryStatus;
            exportType = anExportType;
            distributionType = aDistributionType;
        }
    }
}
