using MeldaRo.Entities.Tableau;

namespace MeldaRo.Entities.DbModels
{
    /// <summary>
    /// The tableau_config table row: the fields of TableauConfig.
    /// </summary>
    public class tableau_config : TableauConfig
    {
    }
}
