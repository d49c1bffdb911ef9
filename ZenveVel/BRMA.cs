using Newtonsoft.Json.Linq;

namespace ZenveVel
{
    // *------------------------------------------------------------------ *
    // *--------------------------SHARED CLASSES-------------------------- *
    // *------------------------------------------------------------------ *
    // Shared rental area class with room and bedroom rates
    public class BRMA
    {
        // Builds the rental area from its country and data record
        public BRMA(dynamic country, dynamic data)
        {
            // The dynamic value is converted to string at run time, so a value that cannot convert
            // throws here.
            Country = country;
            // goes to the value in the snapshot
            Name = data?.name;
            // Keys such as "1bed" start with a digit and cannot be member names, so rates are read
            // through the indexer; null data leaves every rate null.
            Room = data?["room"];
            OneBed = data?["1bed"];
            TwoBed = data?["2bed"];
            ThreeBed = data?["3bed"];
            FourBed = data?["4bed"];
        }

        // Country of location
        public string Country { get; private set; }
        // Name of this location
        public string Name { get; private set; }
        // Rate for a single room
        public double? Room { get; private set; }
        // Rate for one bedroom
        public double? OneBed { get; private set; }
        // Rate for two bedrooms
        public double? TwoBed { get; private set; }
        // Rate for three bedrooms
        public double? ThreeBed { get; private set; }
        // Rate for four bedrooms
        public double? FourBed { get; private set; }

        // returns the name of the rental area, or an empty string
        public override string ToString() => Name ?? "";
    }
}
