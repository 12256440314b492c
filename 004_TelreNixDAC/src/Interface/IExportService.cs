using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// Single-row lookups of a config and its SFTP, SMTP, mail and Tableau settings.
    /// </summary>
    public interface IExportService
    {
        public Configure getConfigInformation(long config_id);
        public SftpConfig getSftpConfigInformation(int sftp_id);
        public SmtpConfig getSmtpConfigInformation();
        public MailTable getMailinformation(int mail_id);
        public tableau_config getTableauConfiguration(long config_id);
        public tableau_config getTableauConfigByServer(string server, bool status);
    }
}
