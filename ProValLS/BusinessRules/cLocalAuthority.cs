/*
 * A local authority record, plus a static cache of every authority built once from
 * AllLocalAuthorityData and keyed by a normalised name. Lookup by name normalises the query the
 * same way and does a dictionary hit; lookup by code scans the cache. Init builds the cache under
 * a lock and publishes it only when complete. While Init runs, a flag makes lookups return null
 * instead of re-entering it. Names that collide after normalisation are removed entirely, so they
 * cannot be found by name or by code.
 */
using System.Collections.Generic;
using DRABETRO.BL.Core;
using Interfaces;
using System.Linq;

namespace ProValLS.BusinessRules
{
    public class cLocalAuthority : cProValBase
    {
        /// <summary>
        /// Null until the first lookup or name enumeration; keys are MakeNameInvariant results, not
        /// the display names.
        /// </summary>
        private static Dictionary<string, cLocalAuthority> cache = null;
        /// <summary>
        /// Set only while Init runs, so that any lookup made during construction of the records
        /// returns null.
        /// </summary>
        private static bool isInitializingLocalAuthorities = false;
        private static object _lock = new object();

        public QueueNode QueueNode_HC_CodeChanged { get; set; }

        public cLocalAuthority(ICalculator parent, int propID) : this(parent, null, propID)
        {

        }

        public cLocalAuthority(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID, null, null)
        {

        }

        #region Answers

        [PropID(5574)]
        public Answer<int> HC_Code { get; internal set; } // = (id = 5574, type = Integer, display_name = "LA Name")
        
        [PropID(5578)]
        public AnswerLight<string> Name { get; internal set; } // = (id = 5578, type = Text, forename = Name, )

        [PropID(5257)]
        public AnswerLight<string> Nuts2 { get; internal set; } // = (id = 5257, type = Text, forename = region_code)

        [PropID(5577)]
        public AnswerLight<string> TCI { get; internal set; } // = (id = 5577, type = Text, forename = TCI_region, synonyms = [[TCI region]])

        [PropID(5573)]
        public AnswerLight<string> County { get; internal set; } // = (id = 5573, type = Text, forename = County)
        
        [PropID(5258)]
        public AnswerLight<string> Region { get; internal set; } // = (id = 5258, type = Text, forename = region)
        
        [PropID(5575)]
        public Answer<string> InvestmentRegion { get; internal set; } // = (id = 5575, type = Text, forename = InvestmentRegion)

        [PropID(5576)]
        public Answer<decimal> Earnings { get; internal set; } // = (id = 5576, type = Decimal, )

        #endregion Answers

        /// <summary>
        /// A null argument resets every field to empty or zero; otherwise all fields are copied
        /// from the given record.
        /// </summary>
        public void Set(cLocalAuthority la)
        {
            if (la == null)
            {
                HC_Code.SetValue(0);
                Name.SetValue(string.Empty);
                Nuts2.SetValue(string.Empty);
                TCI.SetValue(string.Empty);
                County.SetValue(string.Empty);
                Region.SetValue(string.Empty);
                InvestmentRegion.SetValue(string.Empty);
                Earnings.SetValue(0);
            }
            else
            {
                HC_Code.SetValue(la.HC_Code);
                Name.SetValue(la.Name);
                Nuts2.SetValue(la.Nuts2);
                TCI.SetValue(la.TCI);
                County.SetValue(la.County);
                Region.SetValue(la.Region);
                InvestmentRegion.SetValue(la.InvestmentRegion);
                Earnings.SetValue(la.Earnings);
            }
        }

        #region Calculations
        
        /// <summary>
        /// An unknown code leaves the fields as they are. A matching name means the record is
        /// already in place, so Set is skipped.
        /// </summary>
        [DependsOn(5574)] // HC_Code
        public void HC_CodeChanged()
        {
            // Look for code change (This should NEVER found as HC code is Read only!)
            cLocalAuthority copy = Lookup((int)HC_Code);
            if (copy != null)
            {
                if (Name.GetValue() == copy.Name)
                {
                    return;
                }
                Set(copy);
            }
        }

        #endregion Calculations

        /// <summary>
        /// A linear scan that returns the first record, in cache enumeration order, whose code
        /// matches.
        /// </summary>
        public static cLocalAuthority Lookup(int HCcode)
        {
            if (isInitializingLocalAuthorities)
            {
                return null;
            }
            if (cache == null)
            {
                Init();
            }
            foreach (KeyValuePair<string, cLocalAuthority> kvp in cache)
            {
                if ((int)kvp.Value.HC_Code == HCcode)
                {
                    return kvp.Value;
                }
            }

            return null;
        }

        public static cLocalAuthority Lookup(string HCname)
        {
            if (isInitializingLocalAuthorities)
            {
                return null;
            }
            if (cache == null)
            {
                Init();
            }

            // Make it case insensitive
            string name = MakeNameInvariant(HCname);

            // The key is the normalised query, so spelling variants normalise to the same key. For
            // example, "St. Albans" becomes "st alban", and "Brighton and Hove" becomes
            // "brighton&hove".
            if (cache.ContainsKey(name))
            {
                return cache[name];
            }
            else
            {
                return null;
            }
        }

        private static string MakeNameInvariant(string localAuthority)
        {
            if (string.IsNullOrEmpty(localAuthority))
            {
                return "";
            }

            // Order matters: hyphens become spaces before the double-space and " and "
            // replacements run, so hyphenated and spaced forms normalise alike. A leading "the "
            // and a trailing "s" are stripped last.
            localAuthority = localAuthority.Trim().ToLowerInvariant();
            localAuthority = localAuthority.Replace("-", " ");
            localAuthority = localAuthority.Replace("  ", " ");
            localAuthority = localAuthority.Replace(" and ", "&");
            localAuthority = localAuthority.Replace(" & ", "&");
            localAuthority = localAuthority.Replace(" under ", ""); // This seems to be in 2017 HCA!
            localAuthority = localAuthority.Replace(" upon ", "");
            localAuthority = localAuthority.Replace(" on ", "");
            localAuthority = localAuthority.Replace(" with ", "");
            localAuthority = localAuthority.Replace(".", "");
            if (localAuthority.StartsWith("the "))
            {
                localAuthority = localAuthority.Substring(4);
            }
            localAuthority = localAuthority.Trim();
            if (localAuthority.EndsWith("s"))
            {
                localAuthority = localAuthority.Substring(0, localAuthority.Length - 1);
            }
            return localAuthority;
        }

        /// <summary>
        /// As an iterator, this runs Init on first enumeration, not when the property is read.
        /// </summary>
        public static IEnumerable<string> NameList
        {
            get
            {
                if (cache == null)
                {
                    Init();
                }

                foreach (KeyValuePair<string, cLocalAuthority> kvp in cache)
                {
                    yield return kvp.Value.Name;
                }
            }
        }

        public static IEnumerable<string> GetNameList(int yearEnd)
        {
            if (cache == null)
            {
                Init();
            }

            foreach (KeyValuePair<string, cLocalAuthority> kvp in cache)
            {
                yield return kvp.Value.Name.GetValue();
            }
        }

        private static void Init()
        {
            // The second null check inside the lock stops two threads from both building the
            // cache.
            lock (_lock)
            {
                if (cache != null)
                {
                    return;
                }
                try
                {
                    isInitializingLocalAuthorities = true;
                    var newCache = new Dictionary<string, cLocalAuthority>();

                    var duplicates = new List<string>();
                    var rows = cProValBase.AllLocalAuthorityData.Values.ToList();
                    if(rows != null)
                    {
                        foreach (var row in rows)
                        {
                            string laName = MakeNameInvariant(row.laName);
                            if (!newCache.ContainsKey(laName))
                            {
                                // Cache records have no parent and use int.MinValue as their
                                // PropID.
                                cLocalAuthority newla = new cLocalAuthority(null, int.MinValue);
                                newla.HC_Code.SetValue((int)row.laCode);
                                newla.Name.SetValue(row.laName);
                                newla.TCI.SetValue(row.laTCI);
                                newla.County.SetValue(row.laCounty);
                                newla.Region.SetValue(row.laRegion);
                                newla.InvestmentRegion.SetValue(row.laInvRegion);
                                newla.Earnings.SetValue((decimal)row.laEarnings);

                                newCache.Add(laName, newla);
                            }
                            else
                            {
                                // Each colliding key is recorded once; every record with that key
                                // is dropped below.
                                if (!duplicates.Contains(laName))
                                {
                                    duplicates.Add(laName);
                                }
                            }
                        }

                        foreach (var duplicate in duplicates)
                        {
                            newCache.Remove(duplicate);
                        }
                    }
                    // The cache is published only after it is fully built and de-duplicated, so
                    // readers never see a partial dictionary.
                    cache = newCache;
                }
                finally
                {
                    // The flag is cleared even if building throws; the cache then stays null, and
                    // the next call tries again.
                    isInitializingLocalAuthorities = false;
                }
            }
        }
    }
}
