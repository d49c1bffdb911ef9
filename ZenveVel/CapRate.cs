/*
 * Holds a country and its rates per unit size, each read by string key from a dynamic lookup.
 */
namespace ZenveVel
{
    public class CapRate
    {
        public CapRate(dynamic country, dynamic data)
        {
            this.Country = country;
            // When data is null, the null-conditional index yields null, so all five rates stay
            // null.
            this.OneBed = data?["1bed"];
            this.TwoBed = data?["2bed"];
            this.ThreeBed = data?["3bed"];
            this.FourBed = data?["4bed"];
            this.Room = data?["room"];
        }

        public string Country { get; private set; }
        public double? OneBed { get; private set; }
        public double? TwoBed { get; private set; }
        public double? ThreeBed { get; private set; }
        public double? FourBed { get; private set; }
        public double? Room { get; private set; }
    }
}
