using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProValPlugin
{
    /// <summary>
    /// Turns an appraisal file exported as JSON (AppraisalTools.Export) back into the XML that the import reads.
    /// </summary>
    public static class JSonConverter
    {
        /// <summary>
        /// One appraisal gives its own XML; a list of appraisals gives an Export document holding them.
        /// </summary>
        public static string ConvertJsonToXml(string json)
        {
            // Parsed first only to tell a single object from an array.
            var token = JToken.Parse(json);
            var array = token as JArray;
            if (array == null)
                return JsonConvert.DeserializeXNode(json).ToString();

            // Each item's root is wrapped, giving Export/Appraisals/Appraisal/<item root> once per
            // item.
            var appraisals = array.Select(item => new XElement("Appraisal", JsonConvert.DeserializeXNode(item.ToString()).Root));
            return new XElement("Export", new XElement("Appraisals", appraisals)).ToString();
        }
    }
}
