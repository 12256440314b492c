/*
 * Flattened folder description that carries the parent's id and name beside the folder's own id,
 * path and name, plus two timestamps.
 */
using System;

namespace MeldaRo.Entities.DbModels
{
    /// <summary>
    /// Not mapped to any table; ids are carried as strings.
    /// </summary>
    public class FolderItem
    {
        public string? FolderID { get; set; }

        public string? FolderPath { get; set; }

        public string FolderName { get; set; }

        public string?ParentID { get; set; }

        public string ParentFolderName { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime UpdatedTime { get; set; }

        public FolderItem() { }

        /// <summary>
        /// The constructor does not touch CreatedTime or UpdatedTime. They stay at
        /// DateTime.MinValue until they are assigned separately.
        /// </summary>
        public FolderItem(string folderID, string folderPath, string folderName, string parentID, string parentFolderName)
        {
            this.FolderID = folderID;
            this.FolderPath = folderPath;
            this.FolderName = folderName;
            this.ParentID = parentID;
            this.ParentFolderName = parentFolderName;

            
        }
    }
}
