/*
 * Supplies name-value pairs for a preview, sized by a requested count.
 */
using System.Collections.Generic;

namespace Interfaces
{
    public interface IPreviewable
    {
        IEnumerable<KeyValuePair<string, object>> GetPreviewItems(int count);
    }
}
