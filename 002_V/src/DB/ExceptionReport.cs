/*
 * Record of a connection exception whose text form joins its Info lines with " | ", or is empty
 * when Info is null.
 */
using System;

namespace V.DB
{
    public class ExceptionReport
    {
        public DateTime DateTime { get; set; }
        public bool Connected { get; set; }
        public int ConnectionId { get; set; }
        public string[] Info { get; set; }

        public override string ToString() => string.Join(" | ", Info ?? new string[0]);
    }
}
