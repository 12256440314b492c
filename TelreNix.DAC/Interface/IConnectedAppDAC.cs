/*
 * Contract for finding a connected app by site name and tab configuration id.
 */
using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    public interface IConnectedAppDAC
    {
        public ConnectedApp getConnectedAppBySiteNameAndTabConfigId(string siteName, long tabConfigId);
    }
}
