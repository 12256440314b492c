/*
 * Loads single configuration rows (report, SFTP, SMTP, mail and Tableau settings) from the report
 * database context and returns them, throwing a plain Exception when no row matches. Every lookup
 * uses SingleOrDefault, so a second matching row also makes the call throw rather than picking
 * one. One context, passed to the constructor, serves every call.
 */
using TelreNix.DAC.Interface;
using ValnoVik.DAC.Context;
using MeldaRo.Entities.DbModels;


namespace ValnoVik.DAC.Implement
{
    public class ExportService : IExportService
    {
        /// <summary>
        /// Declared nullable but set in the constructor, so the methods dereference it with the
        /// null-forgiving operator.
        /// </summary>
        ReportDbContext? context;


        public ExportService(ReportDbContext db)
        {
            context = db;

        }

        public Configure getConfigInformation(long config_id)
        {
            Configure? Config = context!.Configure.SingleOrDefault(x => x.config_id == config_id);
            if (Config == null)
            {
                throw new Exception("Configuration not found");
            }
            return Config;
        }


        public SftpConfig getSftpConfigInformation(int sftp_id)
        {
            SftpConfig? Config = context!.SftpConfig.SingleOrDefault(x => x.id == sftp_id);
            if (Config == null)
            {
                throw new Exception("Sftp Configuration not found");
            }
            return Config;
        }


        public SmtpConfig getSmtpConfigInformation()
        {
            // There must be exactly one primary SMTP row: none gives the "not found" Exception,
            // while two or more make SingleOrDefault throw.
            SmtpConfig? Config = context!.SmtpConfig.SingleOrDefault(x => x.is_primary == true);
            if (Config == null)
            {
                throw new Exception("Smtp Configuration not found");
            }
            return Config;
        }


        public MailTable getMailinformation(int mail_id)
        {
            MailTable? Config = context!.MailTable.SingleOrDefault(x => x.mail_id == mail_id);
            if (Config == null)
            {
                throw new Exception("Mail information Configuration not found");
            }
            return Config;
        }




        public tableau_config getTableauConfiguration(long config_id)
        {
            tableau_config? Config = context!.tableau_config.SingleOrDefault(x => x.id == config_id);
            if (Config == null)
            {
                throw new Exception("Tableeau Configuration not found");
            }
            return Config;
        }


        public tableau_config getTableauConfigByServer(string server, bool status)
        {
            // Both server and status must match, so one server can have an enabled and a disabled
            // row side by side, but two rows sharing the same pair make this throw.
            tableau_config? Config = context!.tableau_config.SingleOrDefault(x => x.server == server && x.status == status);
            if (Config == null)
            {
                throw new Exception("Tableeau Configuration not found");
            }
            return Config;
        }












    }
}
