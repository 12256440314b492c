/*
 * Request shapes for exporting a report, with optional SFTP and SMTP delivery sections, marked for
 * DataContractSerializer. Only members that carry DataMember are serialized, and they keep their
 * property names exactly as written.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MeldaRo.Entities.DbModels;

namespace MeldaRo.Entities
{
    [DataContract]
    public class ExportRequestBody
    {
        [DataMember]
        public string gen_id { get; set; }
        [DataMember]
        public string report_id { get; set; }
        [DataMember]
        public string access { get; set; }
        [DataMember]
        public string export_format { get; set; }
        [DataMember]
        public string culture { get; set; }
        [DataMember]
        public string filters { get; set; }
        /// <summary>
        /// A nullable flag keeps an absent value, which is null, apart from an explicit false.
        /// </summary>
        [DataMember]
        public bool? encryption_enabled { get; set; }
        [DataMember]
        public string encryption_password { get; set; }
        [DataMember]
        public string report_name { get; set; }
        [DataMember]
        public byte[] file { get; set; }
        [DataMember]
        public SFTPBody sftp { get; set; }
        [DataMember]
        public SMTPBody smtp { get; set; }
        [DataMember]
        public bool? filter_enabled { get; set; }
        /// <summary>
        /// FilterData has no DataContract attribute, so the serializer takes all of its public
        /// read/write properties.
        /// </summary>
        [DataMember]
        public List<FilterData> filter_data { get; set; }
        [DataMember]
        public bool? sftp_enabled { get; set; }
        [DataMember]
        public bool? smtp_enabled { get; set; }

    }

    [DataContract]
    public class SFTPBody
    {
        [DataMember]
        public String sftp_ids { get; set; }
        [DataMember]
        public String file_path { get; set; }
        [DataMember]
        public String site_name { get; set; }
    }


    /// <summary>
    /// Carries only an id and has none of the other members of ExportRequestBody.
    /// </summary>
    [DataContract]
    public class SMTPBody
    {
        [DataMember]
        public string gen_id { get; set; }
    }
}
