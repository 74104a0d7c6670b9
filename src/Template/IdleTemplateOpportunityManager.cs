using System;

namespace Template
{
    /// <summary>
    /// Offers the idle game's timed opportunities. For now it offers nothing and every multiplier is 1.
    /// </summary>
    public class IdleTemplateOpportunityManager : BaseTemplateManager
    {
        public event Action<MetaDataStorageIdleOpportunity> OnOffer;

        public event Action<MetaDataStorageIdleOpportunity> OnOfferRevoked;

        public event Action<MetaDataStorageIdleOpportunity> OnOfferActivated;

        public event Action<MetaDataStorageIdleOpportunity> OnComplete;

        public event Action<MetaDataStorageIdleOpportunity, float> OnOfferProgress;

        public double ProductMultiplier => 1;

        public int XpMultiplier => 1;

        public double SpeedBoostMultiplier => 1;

        public bool MultiplierAccepted => false;

        public long MultiplierEndTime => 0;

        public double MultiplierValue => 1;

        /// <summary>
        /// Called every update: offers, revokes and completes opportunities.
        /// </summary>
        public void Check()
        {
        }

        public bool AcceptMultiplier() => false;

        public bool AcceptBoost() => false;

        public bool AcceptReward(MetaDataStorageIdleRewardOpportunity.Type type) => false;

        /// <summary>
        /// The multiplier of offline earnings over the offline time.
        /// </summary>
        public double GetOfflineProductMultiplier(int offlineTime, int duration) => 1;
    }
}
