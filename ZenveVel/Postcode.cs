/*
 * Copies fields from a dynamic source into read-only properties; null-conditional access leaves
 * scalar values null for a null source, while BRMA, LivingRent and Parents are still constructed,
 * from null inputs.
 */
using System;
using System.Dynamic;

namespace ZenveVel
{
  public class Postcode
  {
    public Postcode(dynamic data)
    {
      postcode = data?.postcode;
      // Conversions to double? and DateTime? are bound at runtime, so an incompatible value fails
      // here.
      Latitude = data?.latitude;
      Longitude = data?.longitude;
      IMD = data?.imd;
      BRMA = new BRMA("", data?.brma);
      LivingRent = new LivingRent(data?.livingRent);
      Timestamp = data?.__timestamp;
      Parents = new Parents(data?.parents);
    }
    public string postcode { get; private set; }
    public double? Latitude { get; private set; }
    public double? Longitude { get; private set; }
    public string IMD { get; private set; }
    public BRMA BRMA { get; private set; }
    public LivingRent LivingRent { get; private set; }
    public DateTime? Timestamp { get; private set; }
    public Parents Parents { get; private set; }


    /// <summary>
    /// Returns an empty string, never null, when no postcode was supplied.
    /// </summary>
    public override string ToString() => postcode ?? "";
  }
}
