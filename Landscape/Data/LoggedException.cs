/*
 * Exception that writes an ERROR log entry for its project on construction.
 */
using System;

namespace Landscape.Data
{
    public class LoggedException : ApplicationException
    {
        public LoggedException(Guid? projectID)
        {
            Connection.Log(projectID, ActionType.ERROR, this.Source, this.Message);
        }
    }
}
