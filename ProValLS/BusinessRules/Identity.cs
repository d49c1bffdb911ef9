using System;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// The PropID that a new item of a collection is created with. DataLinkEnum.Questions names it after
    /// the item's class, less its "c" prefix and "Base" suffix, with "_Item": cCapitalReceipt is
    /// CapitalReceipt_Item, cCostBase Cost_Item, cUnitType UnitType_Item.
    /// </summary>
    public static class Identity
    {
        public static int Create(Type type)
        {
            return Create(type.Name);
        }

        public static int Create(string className)
        {
            // Only one leading lower-case "c" and one trailing "Base" are removed, so any class
            // name starting with "c" loses that letter.
            string name = className.StartsWith("c") ? className.Substring(1) : className;
            if (name.EndsWith("Base"))
                name = name.Substring(0, name.Length - "Base".Length);
            // Enum.Parse is case-sensitive and throws ArgumentException when there is no matching
            // "_Item" member.
            return (int)(DataLinkEnum.Questions)Enum.Parse(typeof(DataLinkEnum.Questions), name + "_Item");
        }
    }
}
