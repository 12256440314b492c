/*
 * Contract for loading one mail record by its mail_id.
 */
using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    public interface IMailTableDAC
    {
        public MailTable getMailTableDetails(long mail_id);
    }
}
