using System;
using System.Collections.Generic;
using UnityEngine;

namespace Template
{
    /// <summary>
    /// Offers the idle game's timed opportunities: each kind (multiplier, boost, reward) has a line of
    /// its own that offers the kind's opportunities of the balance data in turn. An offer is taken
    /// through a rewarded advert and runs for its duration; one not taken in time is revoked. A running
    /// multiplier is timed on the wall clock and kept in PlayerPrefs, so it survives a restart.
    /// </summary>
    public class IdleTemplateOpportunityManager : BaseTemplateManager
    {
        private const string MultiplierKey = "IdleOpportunityManager_Multiplier";

        private const string MultiplierEndTimeKey = "IdleOpportunityManager_MultiplierEndTime";

        /// <summary>Raised when an opportunity is offered.</summary>
        public event Action<MetaDataStorageIdleOpportunity> OnOffer;

        /// <summary>Raised when an offer was not taken in time.</summary>
        public event Action<MetaDataStorageIdleOpportunity> OnOfferRevoked;

        /// <summary>Raised when a taken offer starts to run.</summary>
        public event Action<MetaDataStorageIdleOpportunity> OnOfferActivated;

        /// <summary>Raised when a running opportunity's duration is over.</summary>
        public event Action<MetaDataStorageIdleOpportunity> OnComplete;

        /// <summary>Raised every update with a running opportunity's progress, 0 to 1.</summary>
        public event Action<MetaDataStorageIdleOpportunity, float> OnOfferProgress;

        /// <summary>The income multiplier: a running multiplier's value times a running income boost's.</summary>
        public double ProductMultiplier => MultiplierValue * GetBoostMultiplier(MetaDataStorageIdleBoostOpportunity.Type.Income);

        /// <summary>The XP multiplier of a running XP boost, else 1.</summary>
        public int XpMultiplier => (int)GetBoostMultiplier(MetaDataStorageIdleBoostOpportunity.Type.XP);

        /// <summary>The multiplier of a running speed boost, else 1.</summary>
        public double SpeedBoostMultiplier => GetBoostMultiplier(MetaDataStorageIdleBoostOpportunity.Type.Speed);

        /// <summary>Whether a multiplier is running.</summary>
        public bool MultiplierAccepted => this.multiplier.active != null;

        /// <summary>When the running multiplier ends, in epoch seconds.</summary>
        public long MultiplierEndTime => (long)this.multiplier.end;

        /// <summary>The running multiplier's value, else 1.</summary>
        public double MultiplierValue => this.multiplier.active?.multiplier ?? 1;

        /// <summary>
        /// Called every update: offers, revokes and completes opportunities and reports progress.
        /// </summary>
        public void Check()
        {
            foreach (var line in this.lines)
            {
                if (line.active != null)
                {
                    var left = line.end - Now(line);
                    if (left > 0)
                    {
                        OnOfferProgress?.Invoke(line.active, 1f - (float)(left / line.active.duration));
                    }
                    else
                    {
                        Complete(line);
                    }
                }
                else if (Time.time >= line.time)
                {
                    if (line.offered != null)
                    {
                        var revoked = line.offered;
                        line.offered = null;
                        Wait(line);
                        OnOfferRevoked?.Invoke(revoked);
                    }
                    else if (CanOffer(line.list[line.next]))
                    {
                        var opportunity = line.list[line.next];
                        line.next = (line.next + 1) % line.list.Count;
                        line.offered = opportunity;
                        line.time = Time.time + opportunity.offerTime;
                        OnOffer?.Invoke(opportunity);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the multiplier on offer through a rewarded advert; false when none is on offer or no
        /// advert could be shown.
        /// </summary>
        public bool AcceptMultiplier() => Accept(this.multiplier);

        /// <summary>
        /// Takes the boost on offer through a rewarded advert; false when none is on offer or no
        /// advert could be shown.
        /// </summary>
        public bool AcceptBoost() => Accept(this.boost);

        /// <summary>
        /// Takes the reward of the type on offer through a rewarded advert; it pays when its duration
        /// is over. False when none is on offer or no advert could be shown.
        /// </summary>
        public bool AcceptReward(MetaDataStorageIdleRewardOpportunity.Type type) =>
            this.reward.offered is MetaDataStorageIdleRewardOpportunity offered && offered.type == type && Accept(this.reward);

        /// <summary>
        /// The multiplier of offline earnings over the offline time: the running multiplier over the
        /// part of the time that it covered, 1 over the rest. Half the time at x2 gives 1.5.
        /// </summary>
        public double GetOfflineProductMultiplier(int offlineTime, int duration)
        {
            if (MultiplierAccepted == false)
            {
                return 1;
            }
            var covered = Math.Max(0, Math.Min(MultiplierEndTime - offlineTime, duration));
            return 1 + (MultiplierValue - 1) * covered / duration;
        }

        protected override void OnInitialise()
        {
            base.OnInitialise();
            this.gameManager = ((IdleTemplateInitialiser)Initialiser).GameManager;
            var data = this.gameManager.MetaDataStorage;
            this.multiplier = new Line(data.GetDataStorage<MetaDataStorageIdleMultiplierOpportunity>());
            this.boost = new Line(data.GetDataStorage<MetaDataStorageIdleBoostOpportunity>());
            this.reward = new Line(data.GetDataStorage<MetaDataStorageIdleRewardOpportunity>());
            this.lines = new[] { this.multiplier, this.boost, this.reward };
            foreach (var line in this.lines)
            {
                Wait(line);
            }

            // A multiplier that was running at the last exit runs on until its end time.
            var endTime = PlayerPrefs.GetInt(MultiplierEndTimeKey, 0);
            if (endTime > 0)
            {
                this.multiplier.active = this.multiplier.list[PlayerPrefs.GetInt(MultiplierKey, 0)];
                this.multiplier.end = endTime;
            }
        }

        /// <summary>
        /// The opportunities of one kind: the next in turn waits its delay, is offered for its offer
        /// time and, once taken, runs for its duration.
        /// </summary>
        private class Line
        {
            public readonly List<MetaDataStorageIdleOpportunity> list;

            public int next;

            public MetaDataStorageIdleOpportunity offered;

            public MetaDataStorageIdleOpportunity active;

            /// <summary>Game time of the next offer, or of the revoke of the one on offer.</summary>
            public float time;

            /// <summary>When the running one ends, on the line's clock (see Now).</summary>
            public double end;

            public Line(IEnumerable<MetaDataStorageIdleOpportunity> list)
            {
                this.list = new List<MetaDataStorageIdleOpportunity>(list);
            }
        }

        private IdleTemplateGameManager gameManager;

        private Line multiplier;

        private Line boost;

        private Line reward;

        private Line[] lines;

        /// <summary>
        /// The clock that a running opportunity is timed on: the wall clock for the multiplier, which
        /// survives a restart, game time for the others.
        /// </summary>
        private double Now(Line line) => line == this.multiplier ? BaseTemplateGameManager.EpochSeconds : (double)Time.time;

        private bool CanOffer(MetaDataStorageIdleOpportunity opportunity) =>
            !(opportunity is MetaDataStorageIdleRewardOpportunity rewardOpportunity) || this.gameManager.CanShowRewardOpportunity(rewardOpportunity.type);

        private double GetBoostMultiplier(MetaDataStorageIdleBoostOpportunity.Type type) =>
            this.boost.active is MetaDataStorageIdleBoostOpportunity running && running.type == type ? running.multiplier : 1;

        private void Wait(Line line)
        {
            line.time = Time.time + line.list[line.next].delay;
        }

        /// <summary>
        /// While the advert plays the line holds: a watched advert activates the offer, a cancelled or
        /// failed one sends the line back to waiting for its next offer.
        /// </summary>
        private bool Accept(Line line)
        {
            var opportunity = line.offered;
            var time = line.time;
            line.offered = null;
            line.time = float.PositiveInfinity;
            if (opportunity != null && this.gameManager.ShowOpportunityAdvert(() => Activate(line, opportunity), () => Wait(line), _ => Wait(line)))
            {
                return true;
            }
            line.offered = opportunity;
            line.time = time;
            return false;
        }

        private void Activate(Line line, MetaDataStorageIdleOpportunity opportunity)
        {
            line.active = opportunity;
            line.end = Now(line) + opportunity.duration;
            if (line == this.multiplier)
            {
                PlayerPrefs.SetInt(MultiplierKey, line.list.IndexOf(opportunity));
                PlayerPrefs.SetInt(MultiplierEndTimeKey, (int)line.end);
            }
            OnOfferActivated?.Invoke(opportunity);
            // One with no duration, such as a reward, is over at once.
            if (opportunity.duration <= 0)
            {
                Complete(line);
            }
        }

        private void Complete(Line line)
        {
            var completed = line.active;
            line.active = null;
            if (line == this.multiplier)
            {
                PlayerPrefs.SetInt(MultiplierEndTimeKey, 0);
            }
            Wait(line);
            OnComplete?.Invoke(completed);
        }
    }
}
