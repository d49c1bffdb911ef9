using System;

namespace ProValPlugin
{
    /// <summary>
    /// Numbering starts at 1, so an unset value of zero names no option.
    /// </summary>
    public enum ExitOption { 
        Save = 1,                   
        Discard = 2,               
        SaveAs = 3,                 
        Cancel = 4,
        Checkpoint = 5,
    }

    public enum ARType { 
      Add,
      Delete
    }

    /// <summary>
    /// Each value is a single bit so options combine, e.g. ShowInputs | ShowDates is 10.
    /// </summary>
    [Flags]
    public enum FilterOptions { 
        None            = 0,
        ShowQuestions   = 1,
        ShowInputs      = 2,
        ShowOutputs     = 4,
        ShowDates       = 8,
    }

    public enum ColourMapTypes { 
        BlueRed,
        RedBlue,
        GreenRed,
        RedGreen,
    }

    /// <summary>
    ///  indicates whether we should save this as a XML
    ///  or a JSON.
    /// </summary>
    public enum Formats { 
      XML,
      JSON
    }

}
