using System;

namespace Template
{
    /// <summary>
    /// The idle game's global settings (one row).
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleGlobals
    {
        /// <summary>Seconds per production cycle.</summary>
        public float cycleTime;

        /// <summary>Seconds of production that a level up pays when its row gives no reward.</summary>
        public double levelUpValueTime;

        public double levelUpAdvertMultiplier;

        public double offlineAdvertMultiplier;

        /// <summary>Seconds away below which offline earnings are paid without the popup.</summary>
        public int minimumOfflineTime;

        /// <summary>Seconds away that are paid at most.</summary>
        public int maximumOfflineTime;
    }

    /// <summary>
    /// A world: its starting balance, the level that unlocks it and its currency prefix.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleWorld
    {
        public double initialCurrency;

        public int unlockLevel;

        public string currencyPrefix;
    }

    /// <summary>
    /// One row per level: the XP it takes to leave it and the reward for doing so (0: earned from the rate).
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleLevelUp
    {
        public int xp;

        public double reward;
    }

    /// <summary>
    /// An ornament of a world, with the cost of each of its levels.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleOrnament
    {
        public string id;

        public int world;

        public int unlockLevel;

        public double[] upgradeCost;
    }

    /// <summary>
    /// One row per level of an upgrade: the cost to leave it and the level shown.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleUpgrade
    {
        public double cost;

        public double display;
    }

    /// <summary>
    /// An upgrade level that sets a stage's rate.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleRate : MetaDataStorageIdleUpgrade
    {
        public double multiplier;
    }

    /// <summary>
    /// An upgrade level that sets a stage's capacity.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleCapacity : MetaDataStorageIdleUpgrade
    {
        public int amount;
    }

    /// <summary>
    /// An upgrade level that sets the value of one product.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleProduct : MetaDataStorageIdleUpgrade
    {
        public double value;
    }

    /// <summary>The input stage's rate levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleInputRate : MetaDataStorageIdleRate
    {
    }

    /// <summary>The input stage's first capacity levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleInputCapacity1 : MetaDataStorageIdleCapacity
    {
    }

    /// <summary>The input stage's second capacity levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleInputCapacity2 : MetaDataStorageIdleCapacity
    {
    }

    /// <summary>The processing stage's rate levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleProcessingRate : MetaDataStorageIdleRate
    {
    }

    /// <summary>The processing stage's first capacity levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleProcessingCapacity1 : MetaDataStorageIdleCapacity
    {
    }

    /// <summary>The processing stage's second capacity levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleProcessingCapacity2 : MetaDataStorageIdleCapacity
    {
    }

    /// <summary>The output stage's rate levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleOutputRate : MetaDataStorageIdleRate
    {
    }

    /// <summary>The output stage's first capacity levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleOutputCapacity1 : MetaDataStorageIdleCapacity
    {
    }

    /// <summary>The output stage's second capacity levels.</summary>
    [Serializable]
    public class MetaDataStorageIdleOutputCapacity2 : MetaDataStorageIdleCapacity
    {
    }

    /// <summary>
    /// An upgrade shown in the bottom menu.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleBottomButton
    {
        public IdleUpgrade type;
    }

    /// <summary>
    /// An upgrade shown in the first side menu.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleSideButton1
    {
        public IdleUpgrade type;
    }

    /// <summary>
    /// An upgrade shown in the second side menu.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleSideButton2
    {
        public IdleUpgrade type;
    }
}
