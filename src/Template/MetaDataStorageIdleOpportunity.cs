using System;

namespace Template
{
    /// <summary>
    /// A timed offer: its multiplier, how many seconds it runs, how many seconds of play pass before
    /// it is offered (after the previous offer of its kind) and how many it stays on offer.
    /// </summary>
    [Serializable]
    public class MetaDataStorageIdleOpportunity
    {
        public double multiplier;

        public int duration;

        public float delay;

        public float offerTime;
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
