using System.Collections.Generic;
using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// Reads the storage settings that say where reports are written.
    /// </summary>
    public interface IStorageConfigDAC
    {
        public string getReportOutputPath();
        public List<StorageConfig> getStorageConfigsByStatus(bool status);
    }
}
