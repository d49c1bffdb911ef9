/*
 * Exception that records the index in the parsed input where parsing failed; ToString appends it
 * as "(at index N)".
 */
using System;
using System.Security.Permissions;

namespace DRABETRO.BL.Core
{
    public sealed class ParseException : Exception
    {
        int position;

        public ParseException(string message, int position)
            : base(message)
        {
            this.position = position;
        }

        public int Position
        {
            get { return position; }
        }

        public override string ToString()
        {
            return string.Format("{0} (at index {1})", Message, position);
        }
    }
}
