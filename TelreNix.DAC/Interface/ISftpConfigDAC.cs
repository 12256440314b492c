using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// Reads one SFTP setting by its id.
    /// </summary>
    public interface ISftpConfigDAC
    {
        public SftpConfig getSftpInfo(long id);
    }
}
