using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ConfigurationSettings;
using Newtonsoft.Json.Linq;

namespace ZenveVel.Interfaces
{
    /// <summary>
    /// Client of the shared geography database (SGD): asks the service at the address that the
    /// setting SGDBaseUrl names for postcodes, broad rental market areas and LHA cap rates, and
    /// builds the ZenveVel types from the JSON it answers.
    /// </summary>
    public class Connect
    {
        private readonly HttpClient _client;

        public Connect(ConfigurationBase configuration)
        {
            _client = new HttpClient { BaseAddress = new Uri(configuration.SGDBaseUrl.TrimEnd('/') + "/") };
        }

        /// <summary>
        /// The postcodes of the country that the service knows among <paramref name="postcodes"/>
        /// (GET {country}/postcodes?postcode=…, answered with an array of postcode records).
        /// </summary>
        public async Task<IEnumerable<Postcode>> GetPostcodes(string country, List<string> postcodes)
        {
            // One postcode parameter per entry, each escaped. An empty list sends "postcodes?"
            // with no parameters.
            string query = string.Join("&", postcodes.Select(p => "postcode=" + Uri.EscapeDataString(p)));
            JToken data = await get(Uri.EscapeDataString(country) + "/postcodes?" + query).ConfigureAwait(false);
            return data.Select(p => new Postcode(p)).ToList();
        }

        /// <summary>
        /// The BRMAs of the country (GET {country}/brmas, answered with the BRMA records by the
        /// part of the country they lie in).
        /// </summary>
        public async Task<IEnumerable<BRMA>> GetBRMAs(string country)
        {
            JToken data = await get(Uri.EscapeDataString(country) + "/brmas").ConfigureAwait(false);
            // The answer is an object keyed by the part of the country, each part holding an array
            // of BRMA records.
            return ((JObject)data).Properties().SelectMany(part => part.Value.Select(b => new BRMA(part.Name, b))).ToList();
        }

        /// <summary>
        /// The LHA cap rates of the country (GET {country}/lhacaps, answered with one record of
        /// rates for each part of the country).
        /// </summary>
        public async Task<IEnumerable<CapRate>> GetLHACapRates(string country)
        {
            JToken data = await get(Uri.EscapeDataString(country) + "/lhacaps").ConfigureAwait(false);
            return ((JObject)data).Properties().Select(part => new CapRate(part.Name, part.Value)).ToList();
        }

        private async Task<JToken> get(string path)
        {
            using (HttpResponseMessage response = await _client.GetAsync(path).ConfigureAwait(false))
            {
                // Any status other than success throws HttpRequestException before the body is
                // parsed.
                response.EnsureSuccessStatusCode();
                return JToken.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
