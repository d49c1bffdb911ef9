/*
 * Holds a changeable country, layer and code triple that prints as a brace-enclosed text.
 */
namespace ZenveVel
{
    /// <summary>
    /// Класс BoundaryArgument.
    /// </summary>
    public class BoundaryArgument
    {
        public BoundaryArgument(string ctry, string layer, string code)
        {
            this.ctry = ctry;
            this.layer = layer;
            this.code = code;
        }

        public string ctry { get; set; }

        public string layer { get; set; }

        public string code { get; set; }

        /// <summary>
        /// For ("a", "b", "c") this gives {ctry: a, layer: b, code: c}; a null part prints as
        /// empty.
        /// </summary>
        public override string ToString() { return "{ctry: " + this.ctry + ", layer: " + this.layer + ", code: " + this.code + "}"; }
    }
}
