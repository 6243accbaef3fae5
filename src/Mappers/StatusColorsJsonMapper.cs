/*
 * Nested plain data classes describing a list of entries, each pairing an integer status ID with a
 * color held as a string.
 */
using System.Collections.Generic;

namespace DradaTra.Mappers
{
    public class StatusColorsJsonMapper
    {
        public class StatusColor
        {
            public int StatusID { get; set; }
            public string Color { get; set; }
        }

        public class StatusColorsList
        {
            public List<StatusColor> StatusColors { get; set; }
        }
    }
}
