/*
 * Maps a row of ppserver folder_table. Folders form a tree through ParentFolderId, and FolderPath
 * stores the path text beside the tree. The database assigns Id on insert. The parameterless
 * constructor serves Entity Framework. The three-argument constructor sets only the owner, name
 * and path. The six-argument constructor chains to it and then sets the status and both
 * timestamps.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MeldaRo.Entities.DbModels
{
    [Table("folder_table", Schema = "ppserver")]
    public class Folder
    {
        [Key]
        [Column("folder_id")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("create_user")]
        public string CreateUser { get; set; }

        [Column("folder_name")]
        public string FolderName { get; set; }

        [Column("parent_folder_id")]
        public long ParentFolderId { get; set; }

        [Column("status")]
        public int Status { get; set; }

        [Column("folder_path")]
        public string FolderPath { get; set; }

        /// <summary>
        /// The store type is fixed to a timestamp with time zone rather than left to the provider's
        /// default mapping.
        /// </summary>
        [Column("created_date", TypeName = "TIMESTAMP WITH TIME ZONE")]
        [Required]
        public DateTime CreatedDate { get; set; }

        [Column("updated_date", TypeName = "TIMESTAMP WITH TIME ZONE")]
        [Required]
        public DateTime UpdatedDate { get; set; }

        public Folder() { }

        /// <summary>
        /// This constructor leaves Status and ParentFolderId at 0 and both dates at
        /// DateTime.MinValue, so the caller must set them before saving if they matter.
        /// </summary>
        public Folder(string createUser, string folderName, string folderPath)
        {
            this.CreateUser = createUser;
            this.FolderName = folderName;
            this.FolderPath = folderPath;
        }

        public Folder(string createUser, string folderName, int status, string folderPath, DateTime createdDate, DateTime updatedDate)
            : this(createUser, folderName, folderPath)
        {
            this.Status = status;
            this.CreatedDate = createdDate;
            this.UpdatedDate = updatedDate;
        }
    }
}
