/*
 * Currency names sent as the virtual_currency_name analytics parameter.
 */
namespace MatchSolitaire.Analytics
{
    public static class VirtualCurrencyName
    {
        public const string Coins = "coins";
        public const string Stars = "stars";
    }
}
