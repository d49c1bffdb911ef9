/*
 * Contract with a single boolean IsValidContentControl query.
 */
using System.Windows.Controls;

namespace MibeTo
{
    public interface IsNotAValidContentControl
    {
        bool IsValidContentControl();
    }
}
