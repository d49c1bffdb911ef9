/*
 * Event data carrying a status text and a mode that tells the receiver to append the text, replace
 * the current status with it, or clear the status.
 */
using System;

namespace ProValLS.BusinessRules
{
    public class UpdateStatusEventArgs: EventArgs
    {
        public UpdateStatusEventArgs(string status, UpdateMode mode)
        {
            Status = status;
            Mode = mode;
        }
        public string Status { get; set; }
        public UpdateStatusEventArgs.UpdateMode Mode { get; set; }

        public enum UpdateMode
        {
            Append,
            Replace,
            Clear
        }
    }
}
