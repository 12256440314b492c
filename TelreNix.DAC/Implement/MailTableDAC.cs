/*
 * Fetches the single MailTable row with a given mail_id.
 */
using System;
using MeldaRo.Entities.DbModels;
using TelreNix.DAC.Interface;
using ValnoVik.DAC.Context;
using System.Linq;

namespace TelreNix.DAC.Implement
{
    public class MailTableDAC: IMailTableDAC
    {
        private ReportDbContext _dbContext;

        public MailTableDAC(ReportDbContext reportDbContext)
        {
            _dbContext = reportDbContext;
        }

        public MailTable getMailTableDetails(long mail_id)
        {
            // Single throws when no row or more than one row has this mail_id, so callers never
            // get null.
            return _dbContext.MailTable.Single(x => x.mail_id == mail_id);
        }
    }
}
