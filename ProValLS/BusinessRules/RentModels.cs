/*
 * Holds the localised display names of the rent models as static strings, each looked up with a
 * comment for translators. Static field initializers run once, when the type is first used. The
 * language and currency symbol in effect at that moment are therefore the ones kept for the rest
 * of the process.
 */
using SelleRia;

namespace ProValLS.BusinessRules
{
    public class RentModels
    {
        /// <summary>
        /// The translated pattern has its {0} filled with the current currency symbol, giving for
        /// example "£ per week".
        /// </summary>
        public static string ABSOLUTE =
            string.Format(International.LocalisedWithComment("{0} per week", "{0} is replaced with the currency symbol"), LandscapeHelper.Helper.CurrencySymbol);

        public static string RENTCAP =
            International.LocalisedWithComment("100% Rent Cap", "Rent model");
        public static string TARGET =
            International.LocalisedWithComment("100% Target", "Rent model");
        public static string PCTARGET =
            International.LocalisedWithComment("% Target", "Rent model");

        public static string EQUITY =
            International.LocalisedWithComment("% U/Equity", "Rent model (unsold equity)");

        public static string MARKET =
            International.LocalisedWithComment("100% Market", "Rent model (open market)");
        public static string PCMARKET =
            International.LocalisedWithComment("% Market", "Rent model (open market)");

        public static string INFLATEDMARKET =
            International.LocalisedWithComment("100% Inflated Market", "Rent model (inflated open market)");
        public static string PCINFLATEDMARKET =
            International.LocalisedWithComment("% Inflated Market", "Rent model (inflated open market)");

        public static string PCLHA =
            International.LocalisedWithComment("% LHA", "Rent model  (local housing allowance)");
        public static string PCMARKETLHA =
            International.LocalisedWithComment("% Market (LHA cap)", "Rent model (open market capped at local housing allowance)");

        public static string INTPOINTS =
            International.LocalisedWithComment("Internal Points", "Rent model (internal points)");
        public static string OFFPOINTS =
            International.LocalisedWithComment("Official Points", "Rent model (official points)");
    }
}
