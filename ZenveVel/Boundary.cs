/*
 * Builds a boundary record from a dynamic object; both constructors copy id, country and layer,
 * but only the first copies the name and only the second copies bounds.
 */
namespace ZenveVel
{
    using System.Collections.Generic;

    /// <summary>
    /// Класс Boundary.
    /// </summary>
    public class Boundary
    {
        public volatile static int _counter;

        public Boundary(dynamic data)
        {
            this.Name = data.name;
            this.id = data.id;
            this.ctry = data.ctry;
            this.layer = data.layer;
            this.bounds = new List<string>();
        }

        public Boundary(dynamic data, bool ar)
        {
            this.id = data.id;
            this.ctry = data.ctry;
            this.layer = data.layer;
            this.bounds = new List<string>();
            // Bounds are read only when the data's string form contains the text "bounds" anywhere
            // in it.
            if (System.Convert.ToString(data).Contains("bounds"))
            {
                try
                {
                    // This shared counter goes up once per read attempt, even when bounds then
                    // turns out null.
                    System.Threading.Interlocked.Increment(ref _counter);
                    // A null bounds member throws NullReferenceException here; it is caught, and
                    // the list stays empty.
                    foreach (dynamic bound in data.bounds)
                    {
                        this.bounds.Add(string.Format("{0}", bound));
                    }
                }
                catch (System.NullReferenceException)
                {
                }
            }
        }

        public string Name { get; private set; }

        public string ctry { get; private set; }

        public string layer { get; private set; }

        public string id { get; private set; }

        public List<string> bounds { get; private set; }

        /// <summary>
        /// Objects from the second constructor have no Name, so they print as an empty string.
        /// </summary>
        public override string ToString() { return this.Name ?? ""; }
    }
}
