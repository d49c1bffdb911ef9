using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Reflection;

///
/// Class to convert or extract information from a Post Code.
///

public class Geocode
{
    #region -------------- Constants --------------
    /// Semi-major axis of the ellipsoid used to create the OS Grid.
    private const double a = 6377563.396;
    /// Semi-minor axis of the ellipsoid used to create the OS Grid.
    private const double b = 6356256.910;
    /// False X value used in the transverse mercator conversion calculations
    private const double e0 = 400000.0;
    /// False Y value used in the transverse mercator conversion calculations
    private const double n0 = -100000.0;
    /// Central meridian scale factor. Used in the transverse mercator 
    /// conversion calculations
    private const double f0 = 0.9996012717;
    /// Square of the eccentricity of the ellipse. Used in the Transverse 
    /// Mercator conversion calculations
    private const double e2 = 0.0066705397616;
    /// Value of lam0 in radians. The longitude of the true origin (2 degrees
    /// west). Used in the transverse mercator conversion calculations
    private const double lam0 = -0.03490658503988659;
    /// Value of phi0 in radians. The latitude of the true origin. Used in the 
    /// transverse Mercator conversion calculations.
    private const double phi0 = 0.8552113334772214;
    #endregion
    /// Used to hold cached lat/lon Postcodes
    private static Dictionary<string, Geocode> cache = new Dictionary<string, Geocode>();
    /// Disbles downloading of hyperlink and HTML page deconstruction. Useful
    /// for unit testing
    public static bool DisableUpdates = true;
    /// to synchronize on
    private static object synchRoot = new object();


    #region -------------- Public Methods --------------
    /// The full postcode of the place you are looking at E.G. SW1A 1AA.
    public string PostCode { get; set; }
    /// Country for the Post code E.G. ENGLAND
    public string Country { get; set; }
    /// Local authority for the Post code e.g. WESTMINISTER
    public string LocalAuthority { get; set; }
    /// County for the Post code e.g. GREATERLONDON
    public string County { get; set; }
    /// Middle Super Out. Empty string if not set (ENGLAND/WALES Only)
    public string MiddleSuperOuterArea { get; set; }
    /// Lower Super Out. Empty string if not set (ENGLAND/WALES Only)
    public string LowerSuperOuterArea { get; set; }
    /// Ward for the Post code
    public string Ward { get; set; }
    /// Latitude of the Post code
    public double Latitude { get; set; }
    /// Longitude of the Post code
    public double Longitude { get; set; }
    /// BRMA of the Post code
    public string BRMA { get; set; }
    /// <summary>
    /// Calculates the OS X position
    /// </summary>
    public double OSX
    {
        get
        {
            double OSX = 0;
            double OSY = 0;
            LLtoNE(Latitude, Longitude, out OSY, out OSX);
            return OSX;
        }
    }
    /// <summary>
    /// Calculates the OS Y position
    /// </summary>
    public double OSY
    {
        get
        {
            double OSX = 0;
            double OSY = 0;
            LLtoNE(Latitude, Longitude, out OSY, out OSX);
            return OSY;
        }
    }

    /// <summary>
    /// Create a new Geocode object
    /// </summary>
    /// <param name="postcode"></param>
    /// <param name="country"></param>
    /// <param name="la"></param>
    /// <param name="county"></param>
    /// <param name="middlesuperouterarea"></param>
    /// <param name="lowersuperouterarea"></param>
    /// <param name="ward"></param>
    /// <param name="latitude"></param>
    /// <param name="longitude"></param>
    /// <param name="brma"></param>
    public Geocode(string postcode, string country, string la, string county,
                   string middlesuperouterarea, string lowersuperouterarea,
                   string ward, double latitude, double longitude, string brma)
    {
        PostCode = postcode;
        Country = country;
        LocalAuthority = la;
        County = county;
        MiddleSuperOuterArea = middlesuperouterarea;
        LowerSuperOuterArea = lowersuperouterarea;
        Ward = ward;
        Latitude = latitude;
        Longitude = longitude;
        BRMA = brma;
    }

    /// <summary>
    /// Returns the eccentricity of the ellipse
    /// </summary>
    /// <param name="major">The major axis</param>
    /// <param name="minor">The minor axis</param>
    /// <returns></returns>
    private double ecc(double major, double minor)
    {
        // Gives the square of the eccentricity, not the eccentricity; with a and b it yields about
        // 0.0066705, matching e2.
        return (major * major - minor * minor) / (major * major);
    }

    /// <summary>
    /// Calculates the transverse mercrtor projection of latitude and places
    /// the result in north.
    /// </summary>
    /// <param name="lat">The latitude</param>
    /// <param name="lon">The longitude</param>
    /// <param name="north">The north latitude returned</param>
    /// <param name="east">The east longitutde returned</param>
    private void LLtoNE(double lat, double lon, out double north, out double east)
    {
        // Degrees to radians, the value of pi / 180.
        double convertToRadians = 0.017453292519943295;
        double lrad = lat * convertToRadians;
        double longrad = lon * convertToRadians;
        // Semi-major axis scaled by the scale factor, a * f0: 6377563.396 * 0.9996012717 gives
        // 6375020.481.
        double major = 6375020.480988971;
        // Semi-minor axis scaled the same way, b * f0: 6356256.910 * 0.9996012717 gives
        // 6353722.490.
        double minor = 6353722.490487913;
        double k2 = Math.Sin(lrad) * Math.Sin(lrad);
        double nu = major / (Math.Sqrt(1.0 - e2 * k2));
        // The constant is 1 - e2 (1 - 0.0066705397616), so rho = nu * (1 - e2) / (1 - e2 *
        // sin^2(lat)).
        double rho = (nu * 0.9933294602384) / (1.0 - (e2 * k2));
        double eta2 = (nu / rho) - 1.0;
        // Longitude measured from the true origin at 2 degrees west, so a point at 0 degrees gives
        // +2 degrees in radians.
        double lonDiff = longrad - lam0;
        double m1 = nu * Math.Cos(lrad);
        double m2 = Math.Pow(Math.Cos(lrad), 3.0);
        double t2 = Math.Tan(lrad) * Math.Tan(lrad);
        double m3 = (nu / 6.0) * m2 * ((nu / rho) - t2);
        double m4 = Math.Pow(Math.Cos(lrad), 5.0);

        double t4 = Math.Pow(Math.Tan(lrad), 4);

        double m5 = (nu / 120.0) * m4 * (5.0 - (18.0 * t2) + t4 + (14 * eta2) - (58 * t2 * eta2));
        // Easting is the false easting plus the odd powers of lonDiff; on the central meridian it
        // is exactly e0 (400000).
        east = e0 + (lonDiff * m1) + (Math.Pow(lonDiff, 3.0) * m3) + (Math.Pow(lonDiff, 5.0) * m5);
        // Both axes carry the same f0 factor, so this ratio equals (a - b) / (a + b).
        double n = (major - minor) / (major + minor);
        // Meridional arc from phi0 to the latitude, shifted by the false northing n0.
        double m0 = Project(minor, n, phi0, lrad) + n0;
        double n1 = (nu / 2.0) * Math.Sin(lrad) * Math.Cos(lrad);
        double n2 = (nu / 24.0) * Math.Sin(lrad) * Math.Pow(Math.Cos(lrad), 3.0) * (5.0 - Math.Pow(Math.Tan(lrad), 2.0) + (9.0 * eta2));
        double n3 = (nu / 720.0) * Math.Sin(lrad) * m4 * (61.0 - (58.0 * t2) + t4);
        // Northing adds the even powers of lonDiff to the arc, so it is symmetric either side of
        // the central meridian.
        north = m0 + (lonDiff * lonDiff * n1) + (Math.Pow(lonDiff, 4.0) * n2) + (Math.Pow(lonDiff, 6.0) * n3);
    }

    /// <summary>
    /// Projects the lat/lon values
    /// </summary>
    /// <param name="bf0">Convcert To East or North</param>
    /// <param name="n">n Constant</param>
    /// <param name="phi0">Phi0 Constant</param>
    /// <param name="phi">Phi Value</param>
    /// <returns></returns>
    private double Project(double bf0, double n, double phi0, double phi)
    {
        // bf0 is the scaled semi-minor axis; the result is zero when phi equals phi0 and grows
        // with phi - phi0.
        return bf0 * (((1.0 + n + ((5.0 / 4.0) * (n * n)) + ((5.0 / 4.0) * (n * n * n))) * (phi - phi0))
                      - (((3.0 * n) + (3.0 * (n * n)) + (((21.0 / 8.0) * (n * n * n)))) * Math.Sin(phi - phi0) * Math.Cos(phi + phi0))
                      + ((((15.0 / 8.0) * (n * n)) + ((15.0 / 8.0) * (n * n * n)))) * Math.Sin(2.0 * (phi - phi0)) * Math.Cos(2.0 * (phi + phi0))
                      - (35.0 / 24.0 * (n * n * n)) * Math.Sin(3.0 * (phi - phi0)) * Math.Cos(3.0 * (phi + phi0)));
    }

    /// <summary>
    /// Parses a CSV line into a GeoCode object
    /// </summary>
    /// <param name="data">The data to parse</param>
    /// <returns></returns>
    public static Geocode Parse(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return null;
        }

        // The count of 10 stops splitting after nine commas, so any further commas stay inside the
        // last field (BRMA).
        string[] items = data.Split(new char[] { ',' }, 10);

        // Fewer than ten fields is treated as an unusable row rather than an error.
        if (items.Length != 10)
        {
            return null;
        }

        // Latitude and longitude must be numeric or Double.Parse throws instead of returning null.
        return new Geocode(items[0], items[1], items[2], items[3], items[4], items[5], items[6],
                           Double.Parse(items[7]), Double.Parse(items[8]), items[9]);
    }

    /// <summary>
    /// Finds the row in the CSV file that contains this Post code and returns its
    /// information.
    /// </summary>
    /// <returns></returns>
    public static Geocode Find(string postcode)
    {
        if (string.IsNullOrEmpty(postcode))
        {
            return null;
        }
        // Cache keys are trimmed and lower-case, so "SW1A 1AA " and "sw1a 1aa" share one entry.
        postcode = postcode.Trim().ToLower();
        if (cache.ContainsKey(postcode))
        {
            return cache[postcode];
        }

        // The CSV is looked up in a Database folder beside the running assembly, not the working
        // directory.
        string databasePath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Database\postcodes.csv");
        if (!System.IO.File.Exists(databasePath))
        {
            return null;
        }

        using (StreamReader stream = new StreamReader(databasePath))
        {
            while (!stream.EndOfStream)
            {
                string line = stream.ReadLine();
                // This is a prefix match, so a partial postcode returns the first row that begins
                // with it; row order decides the result.
                if (line.Trim().StartsWith(postcode.Trim(), StringComparison.InvariantCultureIgnoreCase))
                {
                    Geocode result = Parse(line);
                    // Only found rows are cached; an unmatched postcode rescans the whole file
                    // every call. A row that fails Parse is cached as null.
                    cache.Add(postcode, result);
                    return result;
                }
            }
        }

        return null;
    }

    public static Geocode FromXML(String xmlString, Dictionary<string, string> postcodeComponents)
    {
        XmlDocument xml = new XmlDocument();
        // With no resolver, DTDs and external entities referenced by the XML are not fetched.
        xml.XmlResolver = null;
        xml.LoadXml(xmlString);
        return FromXML(xml, postcodeComponents);
    }

    public static Geocode FromXML(XmlDocument xml, Dictionary<string, string> postcodeComponents)
    {
        // All four keys must be present in postcodeComponents or the indexer throws
        // KeyNotFoundException.
        string area = postcodeComponents["area"].ToUpper();
        string district = postcodeComponents["district"].ToUpper();
        string sector = postcodeComponents["sector"].ToUpper();
        string route = postcodeComponents["route"].ToUpper();

        // The underscore stands in for the space because XML element names cannot contain one;
        // "SW","1A","1","AA" gives SW1A_1AA here and SW1A 1AA below.
        string PostcodeSubString = string.Format("{0}{1}_{2}{3}", area, district, sector, route);
        string PostCodeText = string.Format("{0}{1} {2}{3}", area, district, sector, route);

        string Country = _FindInXML(xml, @"//country/name");
        string LocalAuthority = _FindInXML(xml, @"//localAuthorityDistrict/name");
        string County = _FindInXML(xml, @"//county/name");
        // This source supplies no middle layer area, so it is always empty.
        string MiddleSuperOuterArea = "";
        string LowerSuperOutputArea = _FindInXML(xml, @"//lowerLayerSuperOutputArea/name");
        string Ward = _FindInXML(xml, @"//ward/name");
        string BRMA = _FindInXML(xml, @"//" + PostcodeSubString + @"/brma/name");

        string latitudeS = _FindInXML(xml, @"//" + PostcodeSubString + @"/latitude");
        string longitudeS = _FindInXML(xml, @"//" + PostcodeSubString + @"/longitude");
        double latitude;
        double longitude;
        // A missing or non-numeric value leaves the coordinate at 0.
        double.TryParse(latitudeS, out latitude);
        double.TryParse(longitudeS, out longitude);

        return new Geocode(PostCodeText, Country, LocalAuthority, County,
                                  MiddleSuperOuterArea, LowerSuperOutputArea,
                                  Ward, latitude, longitude, BRMA);
    }

    private static string _FindInXML(XmlDocument xml, string xPath)
    {
        XmlNodeList nodeList = xml.SelectNodes(xPath);
        // Absent nodes give an empty string, never null; only the first match is used.
        if (nodeList.Count < 1) return "";
        return nodeList[0].InnerText;
    }

    #endregion
    #region -------------- Helper methods --------------


    private static string MakeRequest(string request)
    {
        // DisableUpdates defaults to true, so all network lookups return null until it is cleared.
        if (DisableUpdates)
        {
            return null;
        }

        HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://www.streetmap.co.uk/streetmap.dll?GridConvert?" + request);

        HttpWebResponse response = req.GetResponse() as HttpWebResponse;
        try
        {
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")))
            {
                return sr.ReadToEnd();
            }
        }
        finally
        {
            // Closing in finally releases the connection even if reading the body throws.
            response.Close();
        }
    }

    /// <summary>
    /// Convert a postcode to OS co-ordinates. Pass in a valid post code and receive the
    /// XPos and YPos values. Pass back zero co-ordinates on error.
    /// </summary>
    /// <param name="Postcode">Full post code. Will fail if it is a partial post code.</param>
    /// <param name="XPos">XPos value of the post code. If it fails then zero is passed back.</param>
    /// <param name="YPos">YPos value of the post code. If it fails then zero is passed back.</param>
    public static void ToOS(string Postcode, out int XPos, out int YPos)
    {
        lock (synchRoot)
        {
            // Zero is returned when the postcode is not found in the CSV.
            XPos = 0;
            YPos = 0;
            Geocode g = Find(Postcode);
            if (g != null)
            {
                // Math.Round uses banker's rounding by default, so a value exactly halfway goes to
                // the even integer.
                XPos = (int)Math.Round(g.OSX);
                YPos = (int)Math.Round(g.OSY);
            }
        }
    }

    /// <summary>
    /// Get a string after the pass in string text
    /// </summary>
    /// <param name="html"></param>
    /// <param name="text"></param>
    /// <returns></returns>
    private static string GetStringAfterText(string html, string text)
    {
        int pos = html.IndexOf(text);
        return html.Substring(pos + text.Length, html.Length - pos - text.Length);
    }

    /// <summary>
    /// Convert Ordnance Survey co-ordinates to a post code. Pass in
    /// the XPos and YPos from the OS grid and returns a post code.
    /// </summary>
    /// <param name="XPos"></param>
    /// <param name="YPos"></param>
    /// <returns></returns>
    public static string FromOS(int XPos, int YPos)
    {
        lock (synchRoot)
        {
            string html = MakeRequest("type=OSgrid&name=" + XPos.ToString() + "," + YPos.ToString());
            if (String.IsNullOrEmpty(html))
            {
                return null;
            }

            // The postcode is the text between this table cell marker and the next " <".
            string result = GetStringAfterText(html, "Nearest Post Code</strong> </td> <td width=\"50%\" align=\"center\" valign=\"middle\">");
            int closePos = result.IndexOf(" <");
            string postcode = result.Substring(0, closePos);

            // Anything over 10 characters is taken as not being a postcode.
            if (postcode.Length > 10)
            {
                // invalid result.
                postcode = null;
            }

            return postcode;
        }
    }

    /// <summary>
    /// Converts from Latitude/Longitude to a Post code
    /// </summary>
    /// <param name="latitude">Latitude of the postcode</param>
    /// <param name="longitude">Longitude of the Post code</param>
    /// <returns>Post Code. Null on error.</returns>
    public static string FromLatLong(float latitude, float longitude)
    {
        lock (synchRoot)
        {
            string html = MakeRequest("type=LatLong&name=" + latitude.ToString() + "," + longitude.ToString());
            if (string.IsNullOrEmpty(html))
            {
                return null;
            }

            string result = GetStringAfterText(html, "Nearest Post Code</strong> </td> <td width=\"50%\" align=\"center\" valign=\"middle\">");
            int closePos = result.IndexOf(" <");
            string postcode = result.Substring(0, closePos);

            if (postcode.Length > 10)
            {
                // invalid result.
                postcode = null;
            }

            return postcode;
        }
    }

    /// <summary>
    /// Converts from Post code to latitude/longitude
    /// </summary>
    /// <param name="Postcode">Post code</param>
    /// <param name="latitude">Latitude</param>
    /// <param name="longitude">longitude</param>
    public static void ToLatLong(string Postcode, out float latitude, out float longitude)
    {
        lock (synchRoot)
        {
            latitude = 0;
            longitude = 0;
            string html = MakeRequest("type=Postcode&name=" + Postcode);
            if (string.IsNullOrEmpty(html))
            {
                return;
            }

            // The first " ( " after the WGS84 label introduces the latitude; the next one the
            // longitude.
            html = GetStringAfterText(html, "<strong>Lat</strong> (WGS84)");
            html = GetStringAfterText(html, " ( ");

            int brackPos = html.IndexOf(" ) ");
            if (brackPos > -1)
            {
                // Parsed with the current culture; text that is not a number throws.
                latitude = float.Parse(html.Substring(0, brackPos));

                // Repeat for the longitude.
                html = GetStringAfterText(html, " ( ");

                brackPos = html.IndexOf(" ) ");
                longitude = float.Parse(html.Substring(0, brackPos));
            }
            else
            {
                // Both stay zero when no closing bracket is found, matching the failure value
                // above.
                latitude = 0;
                longitude = 0;
            }
        }
    }
    #endregion
}
