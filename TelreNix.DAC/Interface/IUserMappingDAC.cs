using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// Reads the user and group mappings that filter-by runs use.
    /// </summary>
    public interface IUserMappingDAC
    {
        public UserMapping getUserMapping(long id);
        public GroupMapping getGroupMapping(long id);
    }
}
