/*
 * Pairs two string-to-string maps, Fields and Images, and both are null until assigned.
 */
using System.Collections.Generic;

namespace MeldaRo.Entities
{
    public class LocalDataSource
    {
        public Dictionary<string, string> Fields { get; set; }
        public Dictionary<string, string> Images { get; set; }
    }
}
