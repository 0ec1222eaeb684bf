/*
 * Holds the display settings for one result column: an alignment word plus nullable image,
 * decimal-count and separator values, serialized into the "var format" list.
 */
using System;

namespace PSQLEx
{
    class FormatLine
    {
        public String align { get; set; }
        public Boolean? image { get; set; }
        public Int32? decimals { get; set; }
        public Boolean? separator { get; set; }

        public FormatLine(String align, Boolean? image, Int32? decimals, Boolean? separator)
        {
            this.align = align;
            this.image = image;
            this.decimals = decimals;
            this.separator = separator;
        }
    }
}
