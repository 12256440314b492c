/*
 * An empty class with no members, fields or behaviour of its own.
 */
namespace MeldaRo.Entities
{
    public class DataConnection
    {
    }
}
