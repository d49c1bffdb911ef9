/*
 * Turns a dynamic collection of name/value items into a string dictionary; null input leaves it
 * empty.
 */
namespace ZenveVel
{
    using System.Collections.Generic;

    /// <summary>
    /// Класс Parents.
    /// </summary>
    public class Parents : Dictionary<string, string>
    {
        public Parents(dynamic items)
        {
            if (items != null)
            {
                foreach (dynamic item in items)
                {
                    // Add throws on a repeated name, so names must be unique.
                    this.Add((string)item.Name, (string)item.Value);
                }
            }
        }
    }
}
