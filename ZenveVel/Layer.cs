/*
 * Wraps a keyed item whose name, count and timestamp are read from a dynamic object, and formats
 * it as name then key.
 */
using System;

namespace ZenveVel
{
    public class Layer
    {
        public Layer(string key, dynamic data)
        {
            this.Key = key;
            this.Name = data.name;
            this.Count = data.count;
            this.Timestamp = data.__timestamp;
        }

        public string Key { get; private set; }
        public string Name { get; private set; }
        public int Count { get; private set; }
        public DateTime Timestamp { get; private set; }

        public override string ToString()
        {
            // For example, Name "Roads" with Key "r1" renders as "Roads (r1)".
            return $"{Name} ({Key})";
        }

    }
}
