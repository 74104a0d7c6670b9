using System;

namespace Template
{
    /// <summary>
    /// A timed offer: its multiplier and how many seconds it runs.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleOpportunity
    {
        public double multiplier;

        public int duration;
    }

    /// <summary>
    /// An offer that multiplies income for its duration.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleMultiplierOpportunity : MetaDataStorageIdleOpportunity
    {
    }

    /// <summary>
    /// An offer that boosts speed, XP or income for its duration.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleBoostOpportunity : MetaDataStorageIdleOpportunity
    {
        public enum Type
        {
            Speed,
            XP,
            Income
        }

        public Type type;
    }

    /// <summary>
    /// An offer that pays a reward: multiplier seconds of the current income.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleRewardOpportunity : MetaDataStorageIdleOpportunity
    {
        public enum Type
        {
            Random
        }

        public Type type;
    }
}
