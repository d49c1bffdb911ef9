using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenveVel;
using ZenveVel.Interfaces;

namespace ProValLS.BusinessRules
{
    public class SGDHelper
    {
        static Connect _sharedGeographyDatabase = null;
        /// <summary>
        /// The Connect is created on the first lookup and then reused by every later call.
        /// </summary>
        private static Connect sharedGeographyDatabase => _sharedGeographyDatabase ?? (_sharedGeographyDatabase = new Connect(cAppraisalSharedProperies.Configuration));

        const string _defaultCountry = "gb";

        /// <summary>
        /// Gets the postcode details for the given postcode
        /// </summary>
        /// <param name="postcode">The postcode to look up</param>
        /// <param name="country">Optional country</param>
        /// <returns>The matching postcodes</returns>
        public static async Task<IEnumerable<ZenveVel.Postcode>> GetPostcode(string postcode, string country = null)
        {
            // A null country falls back to "gb"; the single postcode is sent as a one-item list.
            return await SGDHelper.sharedGeographyDatabase.GetPostcodes(country ?? _defaultCountry, new List<string> { postcode } );
        }



        /// <summary>
        /// Returns the Broad Rental Market Areas
        /// </summary>
        /// <param name="country">Optional country</param>
        /// <returns>The BRMAs for the country</returns>
        public static async Task<IEnumerable<ZenveVel.BRMA>> GetBRMAs(string country = null)
        {

            return await SGDHelper.sharedGeographyDatabase.GetBRMAs(country ?? _defaultCountry);
        }


        /// <summary>
        /// Gets the LHA Cap Rates for the country
        /// </summary>
        /// <param name="country">Optional country</param>
        /// <returns>A list of LHA Caps</returns>
        public static async Task<IEnumerable<ZenveVel.CapRate>> GetLHACapRates(string country = null)
        {
            return await SGDHelper.sharedGeographyDatabase.GetLHACapRates(country ?? _defaultCountry);
        }


        /// <summary>
        /// Gets the LHA Cap Rate from the specified BRMA
        /// </summary>
        /// <param name="isBedsit">Indicates bedsit</param>
        /// <param name="bedrooms">The number of bedroom</param>
        /// <param name="brmaCountry">The BRMA to match against the cap rates</param>
        /// <param name="country">Optional country</param>
        /// <returns>The cap rate of the unit or null.</returns>
        public static double? GetLHACap(bool isBedsit, int bedrooms, string brmaCountry, string country = null)
        {
            // Runs the async lookup on the thread pool and blocks until it ends, so synchronous
            // callers can use it; a failed lookup surfaces from Wait as an AggregateException.
            var taskRates = Task.Run(() => SGDHelper.GetLHACapRates(country));
            taskRates.Wait();
            var capRates = taskRates.Result;
            // The first rate whose Country equals brmaCountry is used; when none matches the
            // method returns null.
            var capRate = capRates.FirstOrDefault(c => c.Country == brmaCountry);
            if (capRate != null)
            {
                if (isBedsit)
                {
                    return capRate.Room;
                }
                else
                {

                    // A bedsit or 0 bedrooms takes the room rate; 4 or more bedrooms, and any
                    // negative count, fall to the four-bed rate.
                    switch (bedrooms)
                    {
                        case 0:
                            return capRate.Room;
                        case 1:
                            return capRate.OneBed;
                        case 2:
                            return capRate.TwoBed;
                        case 3:
                            return capRate.ThreeBed;
                        default:
                            return capRate.FourBed;
                    }
                }
            }
            return null;
        }


    }
}
