/*
 * Popup result codes in which None is -1, so zero means Cancel.
 */
namespace MibeTo
{
    public enum PopupResponseCode
    {
        None = -1,
        Cancel = 0,
        Yes = 1,
        No = 2,
        Ok_Acq = 3,
        Ok_Yes = 4,
        OK = 5
    }
}
