using Newtonsoft.Json.Linq;

namespace ZenveVel
{

    // Rent figures by number of bedrooms
    public class LivingRent
    {
        // Builds the rent figures from a data record
        public LivingRent(dynamic data)
        {
            // goes to the value in the snapshot
            OneBed = data?["1bed"];
            // A missing key or null data leaves a rent null rather than zero, so callers must
            // check each figure before using it.
            TwoBed = data?["2bed"];
            ThreeBed = data?["3bed"];
            FourBed = data?["4bed"];
            FiveBed = data?["5bed"];
            SixBed = data?["6bed"];
        }
        // 1 bedroom rent
        public double? OneBed { get; private set; }
        // 2 bedroom rent
        public double? TwoBed { get; private set; }
        // 3 bedroom rent
        public double? ThreeBed { get; private set; }
        // 4 bedroom rent
        public double? FourBed { get; private set; }
        // 5 bedroom rent
        public double? FiveBed { get; private set; }
        // 6 bedroom rent
        public double? SixBed { get; private set; }

        // returns the one bedroom rent as a string
        public override string ToString() => $"{OneBed}";
    }

}
