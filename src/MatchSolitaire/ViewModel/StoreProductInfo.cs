/*
 * Holds a fixed catalogue of store products, all built once in the static constructor. Each
 * product carries a coin amount, counts for five kinds of power-up, and an ad-removal flag.
 * Products are indexed by ProductId in a consumable dictionary and a durable dictionary.
 * TryGetStoreItem searches the consumables first and then the durables, and the two id getters
 * return copies of the keys. Names and descriptions are kept as untranslated source text and
 * translated on every read, so they follow the current translation.
 */
using System;
using System.Collections.Generic;
using MatchSolitaire.Model;
using System.Linq;
using MatchSolitaire.Localization;

namespace MatchSolitaire.ViewModel
{
    public sealed class StoreProductInfo
    {
        /// <summary>
        /// Thirteen products keyed by ProductId: six bundles, six coin packs and the starter
        /// bundle. Invitation and SendCoins belong to neither dictionary, so TryGetStoreItem does
        /// not find them.
        /// </summary>
        private static readonly Dictionary<String, StoreProductInfo> _Consumables;

        private static readonly Dictionary<String, StoreProductInfo> _Durables;

        public static readonly StoreProductInfo Bundle1;
        public static readonly StoreProductInfo Bundle2;
        public static readonly StoreProductInfo Bundle3;
        public static readonly StoreProductInfo Bundle4;
        public static readonly StoreProductInfo Bundle5;
        public static readonly StoreProductInfo Bundle6;
        public static readonly StoreProductInfo Coins150;
        public static readonly StoreProductInfo Coins500;
        public static readonly StoreProductInfo Coins1000;
        public static readonly StoreProductInfo Coins2000;
        public static readonly StoreProductInfo Coins4000;
        public static readonly StoreProductInfo Coins8000;
        public static readonly StoreProductInfo StarterBundle1;
        public static readonly StoreProductInfo Invitation;
        public static readonly StoreProductInfo SendCoins;
        public static readonly StoreProductInfo RemoveAds;

        /// <summary>
        /// The product fields must be assigned before the dictionaries are built, because the
        /// initializers read each ProductId. A repeated id within one initializer would throw from
        /// Dictionary.Add here, and the type would then fail to initialize.
        /// </summary>
        static StoreProductInfo()
        {
            // The arguments are the id, the name, the description, the coins, and then the sink,
            // shuffle, wild, collect and hint counts; for example, Bundle3 gives 1000 coins and 3
            // of each power-up.
            Bundle1 = new StoreProductInfo("bundle_1", "RELAX BUNDLE".WillLocalize(), null, 200, 1, 1, 1, 1, 1);
            Bundle2 = new StoreProductInfo("bundle_2", "STRETCH BUNDLE".WillLocalize(), null, 500, 1, 1, 1, 1, 1);
            Bundle3 = new StoreProductInfo("bundle_3", "WARM-UP BUNDLE".WillLocalize(), null, 1000, 3, 3, 3, 3, 3);
            Bundle4 = new StoreProductInfo("bundle_4", "WORKOUT BUNDLE".WillLocalize(), null, 2000, 5, 5, 5, 5, 5);
            Bundle5 = new StoreProductInfo("bundle_5", "ENDURANCE BUNDLE".WillLocalize(), null, 5000, 12, 12, 12, 12, 12);
            Bundle6 = new StoreProductInfo("bundle_6", "OVERLOAD BUNDLE".WillLocalize(), null, 10000, 25, 25, 25, 25, 25);
            // Coin packs have no name or description, so ProductName and ProductDescription return
            // null for them.
            Coins150 = new StoreProductInfo("coins_150", null, null, 150, 0, 0, 0, 0, 0);
            Coins500 = new StoreProductInfo("coins_500", null, null, 500, 0, 0, 0, 0, 0);
            Coins1000 = new StoreProductInfo("coins_1000", null, null, 1000, 0, 0, 0, 0, 0);
            Coins2000 = new StoreProductInfo("coins_2000", null, null, 2000, 0, 0, 0, 0, 0);
            Coins4000 = new StoreProductInfo("coins_4000", null, null, 4000, 0, 0, 0, 0, 0);
            Coins8000 = new StoreProductInfo("coins_8000", null, null, 8000, 0, 0, 0, 0, 0);
            // Has the same name and contents as Bundle1 but its own id, so each is a separate
            // dictionary entry.
            StarterBundle1 = new StoreProductInfo("starter_1", "RELAX BUNDLE".WillLocalize(), null, 200, 1, 1, 1, 1, 1);
            Invitation = new StoreProductInfo("invitation", "INVITE A FRIEND".WillLocalize(), null, 100, 0, 0, 0, 0, 0);
            SendCoins = new StoreProductInfo("send_coins", "SEND A GIFT".WillLocalize(), null, 100, 0, 0, 0, 0, 0);
            // The only product with a description and with removeAds set; it grants no coins or
            // power-ups.
            RemoveAds = new StoreProductInfo("remove_ads", "PREMIUM UPGRADE".WillLocalize(), "NO ADVERTISING".WillLocalize(), 0, 0, 0, 0, 0, 0, true);

            _Consumables = new Dictionary<String, StoreProductInfo>()
            {
                { Bundle1.ProductId, Bundle1 },
                { Bundle2.ProductId, Bundle2 },
                { Bundle3.ProductId, Bundle3 },
                { Bundle4.ProductId, Bundle4 },
                { Bundle5.ProductId, Bundle5 },
                { Bundle6.ProductId, Bundle6 },
                { Coins150.ProductId, Coins150 },
                { Coins500.ProductId, Coins500 },
                { Coins1000.ProductId, Coins1000 },
                { Coins2000.ProductId, Coins2000 },
                { Coins4000.ProductId, Coins4000 },
                { Coins8000.ProductId, Coins8000 },
                { StarterBundle1.ProductId, StarterBundle1 }
            };

            _Durables = new Dictionary<String, StoreProductInfo>()
            {
                { RemoveAds.ProductId, RemoveAds }
            };
        }

        public readonly String ProductId;

        private readonly String _productName;

        private readonly String _productDescription;

        public readonly int CoinCount;
        public readonly int SinkCount;
        public readonly int ShuffleCount;
        public readonly int WildCount;
        public readonly int CollectCount;
        public readonly int HintCount;
        public readonly bool DoRemoveAds;

        /// <summary>
        /// Private, so the static fields are the only instances.
        /// </summary>
        private StoreProductInfo(String productId, String productName, String description, int coinCount, int sinkCount, int shuffleCount, int wildCount, int collectCount, int hintCount, bool removeAds = false)
        {
            ProductId = productId;
            _productName = productName;
            _productDescription = description;
            CoinCount = coinCount;
            SinkCount = sinkCount;
            ShuffleCount = shuffleCount;
            WildCount = wildCount;
            CollectCount = collectCount;
            HintCount = hintCount;
            DoRemoveAds = removeAds;
        }

        // LOCALIZE
        public string ProductName
        {
            // Translated on each read, so the result changes if Translation.Current changes; a
            // null source gives null, not a lookup.
            get 
            { 
                if (_productName == null)
                    return null;
                else
                    return Translation.Current.GetTranslationOrDefault(_productName);
            } 
        }

        // LOCALIZE
        public string ProductDescription
        {
            // The translated text is uppercased with the current translation's culture, so the
            // casing rules follow the language rather than the invariant culture.
            get 
            {
                if (_productDescription == null)
                    return null;
                else
                    return LocalizableString.ToUpper(Translation.Current.GetTranslationOrDefault(_productDescription));
            }
        }

        public static bool TryGetStoreItem(String productId, out StoreProductInfo item)
        {
            // When the durable lookup also misses, its TryGetValue leaves item null, so a false
            // result always comes with a null item. A null productId throws from the dictionary.
            if (!_Consumables.TryGetValue(productId, out item) && !_Durables.TryGetValue(productId, out item))
                return false;
            return true;
        }

        public static String[] GetConsumableProductIds()
        {
            // Returns a new array on every call, so callers can change it without affecting the
            // catalogue; the order follows the dictionary's key enumeration.
            var items = new List<String>(_Consumables.Keys);
            return items.ToArray();
        }

        public static String[] GetDurableProductIds()
        {
            var items = new List<String>(_Durables.Keys);
            return items.ToArray();
        }

    }
}
