using System;
using System.Collections.Generic;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// The amounts of each allowance of a unit (and of the incomes set against them), year by year:
    /// the parts its total allowances are made of.
    /// </summary>
    public class TotalAllowances
    {
        /// <summary>
        /// One array per allowance, made on first request and then kept, so every caller writes
        /// into and reads the same slots.
        /// </summary>
        private readonly Dictionary<Allowances, decimal?[]> _years = new Dictionary<Allowances, decimal?[]>();

        /// <summary>
        /// The amounts by year of <paramref name="allowance"/>, which the calculation of each year writes into.
        /// </summary>
        public decimal?[] GetAllowance(Allowances allowance)
        {
            lock (_years)
            {
                decimal?[] years;
                if (!_years.TryGetValue(allowance, out years))
                    _years[allowance] = years = new decimal?[Helper.MAX_LTCF_YEARS + 2];
                return years;
            }
        }

        public void Clear()
        {
            // Keeps the arrays and resets each entry to null, so arrays already handed out stay in
            // use.
            lock (_years)
                foreach (decimal?[] years in _years.Values)
                    Array.Clear(years, 0, years.Length);
        }
    }
}
