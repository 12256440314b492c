/*
 * Pairs a culture value with a name, both as plain strings.
 */
namespace MeldaRo.Entities
{
    public class ReportCultures
    {
        public string culture { get; set; }
        public string name { get; set; }

    }
}
