/*
 * Holds the brand and company names as const strings, which the compiler copies into every caller.
 */
namespace AlbeZo
{
    public class OEM
    {
        public const string Brand = "Northwind Storage";
        public const string Company = "Northwind";
    }
}
