/*
 * Adds no members, so it has the same shape as DataConnection under another name.
 */
namespace MeldaRo.Entities
{
    public class SqlDataConnectionDescription : DataConnection
    {
    }
}
