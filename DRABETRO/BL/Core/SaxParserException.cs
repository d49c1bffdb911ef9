/*
 * Parser exceptions, where the action-not-found case derives from SaxParserException, so one catch
 * handles both.
 */
using System;

namespace DRABETRO.BL.Core
{
    public class SaxParserException : Exception
    {
        public SaxParserException() : base() { }
        public SaxParserException(string message) : base(message) { }
    }

    public class SaxParser_ActionNotFoundException : SaxParserException
    {
        public SaxParser_ActionNotFoundException() : base() { }
    }
}
