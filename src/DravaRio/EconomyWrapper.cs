namespace DravaRio {
    /// <summary>
    /// One economy entry: a named currency or item with a signed amount; Taipe decides which event
    /// attribute it feeds.
    /// </summary>
    public class EconomyWrapper {

        public string CurrencyName { get; private set; }

        public long Amount { get; private set; }

        /// <summary>
        /// Taipe has only a private setter, so these factory methods are the only way to set the
        /// type outside the class.
        /// </summary>
        public static EconomyWrapper CreateHardCurrency(string currencyName, long rewardAmount) {
            return new EconomyWrapper() { CurrencyName = currencyName, Amount = rewardAmount , Taipe = CurrencyType.Hard};
        }

        public static EconomyWrapper CreateSoftCurrency(string currencyName, long rewardAmount) {
            return new EconomyWrapper() { CurrencyName = currencyName, Amount = rewardAmount, Taipe = CurrencyType.Soft };
        }

        /// <summary>
        /// Items are grouped by CurrencyName, so two items with one name in the same list cannot
        /// both be recorded.
        /// </summary>
        public static EconomyWrapper CreateItem(string currencyName, long rewardAmount) {
            return new EconomyWrapper() { CurrencyName = currencyName, Amount = rewardAmount, Taipe = CurrencyType.Item};
        }

        public CurrencyType Taipe { get; private set; }

        public enum CurrencyType {
            Hard, // hard currency is the most valuable currency that usually relates to cash
            Soft, // soft currency can be purchased using hard currency, or can be used to buy other items outside of an in-app purchase.
            Item // Virtual items to exchange with player
        }
    }
}
