/*
 * Reports the machine's physical core count through a WMI query, computed once and cached in a
 * static field.
 */
using System.Management;

namespace DRABETRO.BL.Core
{
    public class Helper
    {
        private static int? _numCores;

        public static int NumberOfCores
        {
            get
            {
                // Summing over every Win32_Processor row counts the cores on all sockets, so two
                // 4-core processors give 8. Once a value is set, by the query or by the setter,
                // the query never runs again.
                if (!_numCores.HasValue)
                {
                    int coreCount = 0;
                    foreach (var item in new System.Management.ManagementObjectSearcher("Select NumberOfCores from Win32_Processor").Get())
                    {
                        coreCount += int.Parse(item["NumberOfCores"].ToString());
                    }
                    _numCores = coreCount;
                }
                return _numCores.Value;
            }
            set
            {
                _numCores = value;
            }
        }

    }
}
