/*
 * Runs the economy of an idle production game. It keeps currency for each world and a shared XP
 * and level in PlayerPrefs, builds lookup tables of upgrade costs, rates and capacities from
 * metadata, and derives a production volume that prices offline earnings, level-up rewards and
 * opportunity rewards. Most rewards are first parked as DeferredCurrencyChange objects, which add
 * to a persisted reserve and move into Currency only when released, usually when the player
 * presses a collect button in MainMenuPanel. MainMenuPanel listens to the manager's events and
 * turns presses into Upgrade, UpgradeOrnament, SelectWorld and level-up calls. OnInitialise must
 * build the tables before any cost, rate, capacity or product value is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DallaVo;
using DallaVo.AssetManagement;
using DallaVo.DataManagement;
using DallaVo.Execution;
using DallaVo.Localisation;
using DallaVo.Ui;
using DallaVo.Utilities.Adverts;
using UnityEngine;

namespace Template
{
    /// <summary>
    /// Abstract base that a concrete game subclasses. It adds currency, upgrades, ornaments,
    /// worlds, XP levels and offline earnings on top of the basic template manager.
    /// </summary>
    public abstract class IdleTemplateGameManager : BasicTemplateGameManager
    {
        /// <summary>
        /// Set only when the asynchronous UI load in LoadMainMenu completes, so it stays null until
        /// the main menu scene is ready.
        /// </summary>
        private MainMenuPanel mainMenuPanel;

        /// <summary>
        /// Prefix for every PlayerPrefs key written here. Currency, XP, level, offline time, haptic
        /// and sound keys join it directly, while upgrade and ornament level keys go through the
        /// GameManagerKey property.
        /// </summary>
        protected const string GameManagerKeyPrefix = "IdleGameManager";

        /// <summary>
        /// Also passed to analytics resource events as the currency name, so renaming it changes
        /// both the saved key and the logged currency.
        /// </summary>
        private const string CurrencyKey = "Currency";

        private const string DeferredCurrencyKey = "DeferredCurrency";

        private const string OfflineTimeKey = "OfflineTime";

        private const string XpKey = "XP";

        private const string LevelKey = "Level";

        private const string HapticEnabledKey = "Haptic";

        private const string SoundEnabledKey = "SoundEnabled";

        /// <summary>
        /// Used as the analytics item type for upgrade purchases, not as a PlayerPrefs key.
        /// </summary>
        private const string UpgradeKey = "Upgrade";

        /// <summary>
        /// Used as the analytics item type for ornament purchases, not as a PlayerPrefs key.
        /// </summary>
        private const string OrnamentKey = "Ornament";

        /// <summary>
        /// Base key for the current world's currency. GetCurrencyKey appends a world suffix for
        /// every world except 0.
        /// </summary>
        private const string GameManagerCurrencyKey = GameManagerKeyPrefix + "_" + CurrencyKey;

        private const string GameManagerDeferredCurrencyKey = GameManagerKeyPrefix + "_" + DeferredCurrencyKey;

        /// <summary>
        /// Holds the epoch second at which the app was last paused. Online reads it to work out how
        /// long the player was away.
        /// </summary>
        private const string GameManagerOfflineTimeKey = GameManagerKeyPrefix + "_" + OfflineTimeKey;

        /// <summary>
        /// XP and level keys carry no world suffix, so progress is shared across all worlds while
        /// currency is stored per world.
        /// </summary>
        private const string GameManagerXpKey = GameManagerKeyPrefix + "_" + XpKey;

        private const string GameManagerLevelKey = GameManagerKeyPrefix + "_" + LevelKey;

        private const string GameManagerHapticKey = GameManagerKeyPrefix + "_" + HapticEnabledKey;

        private const string GameManagerSoundEnabledKey = GameManagerKeyPrefix + "_" + SoundEnabledKey;

        /// <summary>
        /// Raised with the old and new value whenever the Currency setter stores a different
        /// amount.
        /// </summary>
        public event Action<double, double> CurrencyHasChanged;

        /// <summary>
        /// Raised after a bought upgrade's new level has been saved, with that new level.
        /// </summary>
        public event Action<IdleUpgrade, int> UpgradeHasChangedLevel;

        /// <summary>
        /// Raised by SelectWorld with the previous and the new world index.
        /// </summary>
        public event Action<int, int> WorldHasChanged;

        /// <summary>
        /// Raised by ProcessProduct with the unit count, the per-unit value after multipliers, and
        /// the caller's reference object.
        /// </summary>
        public event Action<int, double, object> ProductHasProcessed;

        public event Action<MetaDataStorageIdleBoostOpportunity.Type> BoostHasStarted;

        public event Action<MetaDataStorageIdleBoostOpportunity.Type> BoostHasEnded;

        public event Action MultiplierHasStarted;

        public event Action MultiplierHasEnded;

        public event Action<double> SpeedBoostHasStarted;

        public event Action SpeedBoostHasEnded;

        /// <summary>
        /// Raised with the new zero-based level after Level has been incremented.
        /// </summary>
        public event Action<int> PlayerHasLevelledUp;

        /// <summary>
        /// Raised once for each world whose unlock level equals the level just reached.
        /// </summary>
        public event Action<int> WorldHasBecomeAvailable;

        /// <summary>
        /// Raised with the ornament's id and world pair and its new level.
        /// </summary>
        public event Action<Tuple<string, int>, int> OrnamentLevelHasChanged;

        /// <summary>
        /// Reward opportunity type
        /// </summary>
        public event Action<MetaDataStorageIdleRewardOpportunity.Type, DeferredCurrencyChange> RewardHasTriggered;

        /// <summary>
        /// Can show Random Reward Opportunity?
        /// </summary>
        [Obsolete("Use " + nameof(CanShowRewardOpportunity) + " instead")]
        protected virtual bool CanShowRandomRewardOpportunity => CanShowRewardOpportunity(MetaDataStorageIdleRewardOpportunity.Type.Random);

        /// <summary>
        /// Can the game show a reward opportunity?
        /// </summary>
        /// <param name="type">Type of the reward opportunity</param>
        /// <returns>Yes, if allowed</returns>
        public virtual bool CanShowRewardOpportunity(MetaDataStorageIdleRewardOpportunity.Type type) => true;

        /// <summary>
        /// Loads the idle UI scene and, when the panel arrives, keeps it and wires it to this
        /// manager through Setup.
        /// </summary>
        private void LoadMainMenu(AssetManager.IHandle parentHandle)
        {
            var operation = new DefaultAsynchronousOperation<MainMenuPanel>(panel =>
            {
                mainMenuPanel = panel;
                mainMenuPanel.Setup(this);
            });
            // The load is tied to parentHandle, so the panel is loaded under the handle passed to
            // OnLoadSceneAssets.
            UiManager.Load("uiscene_idle", operation, parentHandle);
        }

        /// <summary>
        /// Raised by Online when the player was away at least the configured minimum. It carries
        /// the seconds away and an unreleased reward that a listener must release.
        /// </summary>
        public event Action<int, DeferredCurrencyChange> OfflineHasEnded;

        protected override string GameManagerKey => GameManagerKeyPrefix;

        public IdleTemplateInitialiser Initialiser => (IdleTemplateInitialiser)base.Initialiser;

        /// <summary>
        /// Reads the mode of the current experiment from the initialiser, which is cast to the idle
        /// initialiser type.
        /// </summary>
        public Game.GameIdleTemplateInitialiser.ExperimentMode ExperimentMode => Initialiser.CurrentExperiment.mode;

        public MetaDataStorage MetaDataStorage => Initialiser.MetaDataStorage;

        /// <summary>
        /// Acquired in OnRegister; drives multipliers, boosts and reward offers and is polled once
        /// per frame in OnUpdate.
        /// </summary>
        public IdleTemplateOpportunityManager OpportunityManager { get; private set; }

        /// <summary>
        /// Looked up from metadata on every access rather than cached.
        /// </summary>
        public MetaDataStorageIdleGlobals Globals => MetaDataStorage.GetSingleDataStorage<MetaDataStorageIdleGlobals>();

        /// <summary>
        /// Index of the active world. It chooses which currency, deferred currency, upgrade and
        /// ornament keys are read, and changes only through SelectWorld.
        /// </summary>
        public int World { get; private set; }

        /// <summary>
        /// Balance of the active world, cached in a nullable field. The first read loads the saved
        /// value, or the world's initialCurrency when nothing is saved, and SelectWorld clears the
        /// cache so the next read loads the new world.
        /// </summary>
        public double Currency
        {
            get
            {
                if (this.currency == null)
                {
                    this.currency = LoadDouble(GetCurrencyKey(World), GetStartingCurrency(World));
                }
                return this.currency.Value;
            }
            set
            {
                // Writes only when the value really changes or nothing has been cached yet. That
                // avoids a PlayerPrefs write and an event for no-op assignments.
                if (this.currency == null || this.currency.Value != value)
                {
                    // With no cached value the previous amount is reported as the new one. For
                    // example, assigning 50 before any read raises CurrencyHasChanged with (50,
                    // 50).
                    var previous = this.currency == null ? value : this.currency.Value;
                    this.currency = value;
                    SaveDouble(GetCurrencyKey(World), value);
                    CurrencyHasChanged?.Invoke(previous, value);
                }
            }
        }

        /// <summary>
        /// Total XP toward the next level, shared by all worlds. ProcessProduct caps it at the
        /// current level's requirement and LevelUp resets it to 0.
        /// </summary>
        public int Xp
        {
            get => PlayerPrefs.GetInt(GameManagerXpKey, 0);
            set => PlayerPrefs.SetInt(GameManagerXpKey, value);
        }

        /// <summary>
        /// Zero-based player level; the UI shows it plus one. It also indexes LevelUpList and is
        /// compared against world and ornament unlock levels.
        /// </summary>
        public int Level
        {
            get => PlayerPrefs.GetInt(GameManagerLevelKey, 0);
            set => PlayerPrefs.SetInt(GameManagerLevelKey, value);
        }

        /// <summary>
        /// Seconds per production cycle from the global settings. UpdateOfflineEarnings divides
        /// time away by it to count cycles.
        /// </summary>
        public float CycleTime => Globals.cycleTime;

        /// <summary>
        /// Sale value of one product unit. The Product upgrade level for the active world indexes
        /// the value list built in SetupProductLevelData.
        /// </summary>
        public double ProductValue => productValueList[GetUpgradeLevel(IdleUpgrade.Product, World)];

        /// <summary>
        /// World 0 gets no suffix, so its keys match those used without worlds; for example world 2
        /// turns the currency key into the base key followed by "_2".
        /// </summary>
        private string GetKeySuffix(int world) => world == 0 ? "" : $"_{world}";

        private string GetCurrencyKey(int world) => GameManagerCurrencyKey + GetKeySuffix(world);

        private string GetDeferredCurrencyKey(int world) => GameManagerDeferredCurrencyKey + GetKeySuffix(world);

        private double GetStartingCurrency(int world) => GetWorld(world).initialCurrency;

        /// <summary>
        /// Caches one tuple per upgrade and level so that lookups reuse the same instance. Tuple
        /// compares by value, so the cache saves allocations rather than enabling lookups.
        /// </summary>
        private Dictionary<IdleUpgrade, Dictionary<int, Tuple<IdleUpgrade, int>>> tupleMap;

        /// <summary>
        /// Cost of upgrading from each level, keyed by (upgrade, level), where the level is the
        /// entry's index in that upgrade's metadata list.
        /// </summary>
        private Dictionary<Tuple<IdleUpgrade, int>, double> upgradeCostMap;

        /// <summary>
        /// Number shown as the level on an upgrade button, which can differ from the stored
        /// zero-based level.
        /// </summary>
        private Dictionary<Tuple<IdleUpgrade, int>, double> upgradeLevelDisplayMap;

        /// <summary>
        /// Highest reachable level per upgrade, one less than the number of metadata entries for
        /// it.
        /// </summary>
        private Dictionary<IdleUpgrade, int> maximumUpgradeLevelMap;

        /// <summary>
        /// Only upgrades whose metadata entries are rate types get entries here; GetRate treats a
        /// missing entry as unlimited.
        /// </summary>
        private Dictionary<Tuple<IdleUpgrade, int>, double> rateMap;

        /// <summary>
        /// Only upgrades whose metadata entries are capacity types get entries here; GetCapacity
        /// treats a missing entry as unlimited.
        /// </summary>
        private Dictionary<Tuple<IdleUpgrade, int>, int> capacityMap;

        private List<double> productValueList;

        /// <summary>
        /// Ornament metadata keyed by (id, world). The same id can appear in several worlds as
        /// separate ornaments.
        /// </summary>
        private Dictionary<Tuple<string, int>, MetaDataStorageIdleOrnament> ornamentMap;

        private List<MetaDataStorageIdleWorld> cachedWorldList;

        private List<MetaDataStorageIdleLevelUp> cachedLevelUpList;

        /// <summary>
        /// Doubles are kept as strings with the "G17" format so that a save and load return the
        /// same value.
        /// </summary>
        public void SaveDouble(string key, double value) => PlayerPrefs.SetString(key, value.ToString("G17"));

        /// <summary>
        /// Reads a double saved by SaveDouble. When the key is missing the default's own string is
        /// returned and parsed, so the default is used without being written.
        /// </summary>
        public double LoadDouble(string key, double defaultValue)
        {
            var valueAsString = PlayerPrefs.GetString(key, defaultValue.ToString("G17"));
            // A stored string that will not parse is replaced in storage by the default, so later
            // loads stop failing.
            if (double.TryParse(valueAsString, out var value) == false)
            {
                SaveDouble(key, defaultValue);
                return defaultValue;
            }
            
            // NaN and infinity are returned as 0, but the stored string is left as it is.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                value = 0;
            }
            return value;
        }

        /// <summary>
        /// Moves the whole reserve into Currency. SetupScene calls it so that rewards created but
        /// never collected before the app closed are paid out on the next start.
        /// </summary>
        private void ApplyDeferredCurrency()
        {
            // The addition raises CurrencyHasChanged before the reserve is cleared on the next
            // step.
            Currency += DeferredCurrency;
            DeferredCurrency = 0;
        }

        /// <summary>
        /// Earnings held in reserve
        /// </summary>
        public double DeferredCurrency
        {
            // Reserve for the active world, loaded lazily from its own key with a default of 0.
            // Every DeferredCurrencyChange adds its amount here on creation and subtracts it on
            // release.
            get
            {
                if (this.deferredCurrency == null)
                {
                    this.deferredCurrency = LoadDouble(GetDeferredCurrencyKey(World), 0);
                }
                return this.deferredCurrency.Value;
            }
            protected set
            {
                // Same write-only-on-change rule as Currency, but without raising an event.
                if (this.deferredCurrency == null || this.deferredCurrency.Value != value)
                {
                    this.deferredCurrency = value;
                    SaveDouble(GetDeferredCurrencyKey(World), value);
                }
            }
        }

        /// <summary>
        /// Reading with no saved value returns the current time, so on a first start Online
        /// computes a zero duration and grants nothing.
        /// </summary>
        private int OfflineTime
        {
            get => PlayerPrefs.GetInt(GameManagerOfflineTimeKey, EpochSeconds);
            set => PlayerPrefs.SetInt(GameManagerOfflineTimeKey, value);
        }

        /// <summary>
        /// Units per cycle through the input stage: the smaller of its two capacities times its
        /// rate.
        /// </summary>
        public double InputVolume => GetVolume(IdleUpgrade.InputRate, IdleUpgrade.InputCapacity1, IdleUpgrade.InputCapacity2, World);

        public double ProcessingVolume => GetVolume(IdleUpgrade.ProcessingRate, IdleUpgrade.ProcessingCapacity1, 
            IdleUpgrade.ProcessingCapacity2, World);

        public double OutputVolume => GetVolume(IdleUpgrade.OutputRate, IdleUpgrade.OutputCapacity1, IdleUpgrade.OutputCapacity2, World);

        /// <summary>
        /// Production is limited by the slowest stage. For example, input 6, processing 10 and
        /// output 4 give a volume of 4.
        /// </summary>
        public double Volume => Minimum(Minimum(InputVolume, ProcessingVolume), OutputVolume);

        /// <summary>
        /// Index of the last level-up entry, set in SetupLevelUpData; no level-up is offered once
        /// Level reaches it.
        /// </summary>
        public int MaximumLevel { get; private set; }

        /// <summary>
        /// Requires both a higher level to exist and XP at or above the current level's
        /// requirement.
        /// </summary>
        public bool LevelUpAvailable => Level < MaximumLevel && Xp >= LevelUpList[Level].xp;

        private int LevelUpXp => LevelUpList[Level].xp;

        /// <summary>
        /// Fraction from 0 to 1 of the XP needed for the current level; InverseLerp clamps it, so
        /// capped XP shows as exactly 1.
        /// </summary>
        public float LevelUpProgress => Mathf.InverseLerp(0f, LevelUpXp, Xp);

        /// <summary>
        /// Uses the reward configured for the current level when it is positive. Otherwise it pays
        /// levelUpValueTime worth of production: with levelUpValueTime 60, volume 4 and product
        /// value 10 the reward is 2400.
        /// </summary>
        public double LevelUpReward
        {
            get {
                var reward = this.LevelUpList[this.Level].reward;
                return reward > 0.0 ? reward : Globals.levelUpValueTime * Volume * ProductValue;
            }
        }

        private double LevelUpAdvertMultiplier => Globals.levelUpAdvertMultiplier;

        private double OfflineAdvertMultiplier => Globals.offlineAdvertMultiplier;

        /// <summary>
        /// Upgrade types listed for the bottom menu, rebuilt from metadata on every read.
        /// </summary>
        protected List<IdleUpgrade> BottomButtonList =>
            MetaDataStorage.GetDataStorage<MetaDataStorageIdleBottomButton>().ConvertAll(item => item.type);

        protected List<IdleUpgrade> UpgradeButton1List =>
            MetaDataStorage.GetDataStorage<MetaDataStorageIdleSideButton1>().ConvertAll(item => item.type);

        protected List<IdleUpgrade> UpgradeButton2List =>
            MetaDataStorage.GetDataStorage<MetaDataStorageIdleSideButton2>().ConvertAll(item => item.type);

        /// <summary>
        /// (id, world) pairs for every ornament in metadata, in metadata order.
        /// </summary>
        protected List<Tuple<string, int>> OrnamentList =>
            MetaDataStorage.GetDataStorage<MetaDataStorageIdleOrnament>().ConvertAll(item => GetOrnamentTuple(item.id, item.world));

        /// <summary>
        /// Currency earned from products since the last analytics source event; reset by
        /// LogAccumulatedProduct.
        /// </summary>
        private double accumulatedCurrency = 0;

        /// <summary>
        /// World metadata, fetched once and then cached. GetWorld indexes it directly, so a world
        /// index outside the list throws.
        /// </summary>
        protected List<MetaDataStorageIdleWorld> WorldList
        {
            get
            {
                if (cachedWorldList == null)
                {
                    cachedWorldList = MetaDataStorage.GetDataStorage<MetaDataStorageIdleWorld>();
                }
                return cachedWorldList;
            }
        }

        protected int WorldCount => MetaDataStorage.GetDataStorage<MetaDataStorageIdleWorld>().Count;

        /// <summary>
        /// Acquires the opportunity manager and maps its activation and completion callbacks to
        /// this manager's events. It runs before OnInitialise, so both handlers are in place before
        /// any data is set up.
        /// </summary>
        protected override void OnRegister()
        {
            base.OnRegister();
            OpportunityManager = Initialiser.AcquireManager<IdleTemplateOpportunityManager>();
            OpportunityManager.OnOfferActivated += OnOpportunityOfferActivated;
            OpportunityManager.OnComplete += OnOpportunityOfferComplete;
        }

        /// <summary>
        /// Builds the lookup tables, then reassigns the sound and haptic settings to themselves so
        /// that their setters push the stored choices into the audio listener and haptic system.
        /// </summary>
        protected override void OnInitialise()
        {
            base.OnInitialise();
            SetupData();
            SoundEnabled = SoundEnabled;
            HapticEnabled = HapticEnabled;
        }

        /// <summary>
        /// Every advert type except banners may be requested.
        /// </summary>
        protected override bool AllowRequestAdvert(AdType adType) => adType != AdType.Banner;

        /// <summary>
        /// Detaches the activation handler before the base shutdown runs.
        /// </summary>
        protected override void OnShutdown()
        {
            OpportunityManager.OnOfferActivated -= OnOpportunityOfferActivated;
            base.OnShutdown();
        }

        /// <summary>
        /// Rebuilds every lookup table from metadata, which replaces any earlier tables. The
        /// upgrade tables must exist before AddUpgrade fills them, and each AddUpgrade call has to
        /// name a different upgrade because the maps use Add and would throw on a repeat.
        /// </summary>
        private void SetupData()
        {
            tupleMap = new Dictionary<IdleUpgrade, Dictionary<int, Tuple<IdleUpgrade, int>>>();
            upgradeCostMap = new Dictionary<Tuple<IdleUpgrade, int>, double>();
            upgradeLevelDisplayMap = new Dictionary<Tuple<IdleUpgrade, int>, double>();
            maximumUpgradeLevelMap = new Dictionary<IdleUpgrade, int>();
            rateMap = new Dictionary<Tuple<IdleUpgrade, int>, double>();
            capacityMap = new Dictionary<Tuple<IdleUpgrade, int>, int>();

            AddUpgrade<MetaDataStorageIdleInputCapacity1>(IdleUpgrade.InputCapacity1);
            AddUpgrade<MetaDataStorageIdleInputCapacity2>(IdleUpgrade.InputCapacity2);
            AddUpgrade<MetaDataStorageIdleInputRate>(IdleUpgrade.InputRate);
            AddUpgrade<MetaDataStorageIdleOutputCapacity1>(IdleUpgrade.OutputCapacity1);
            AddUpgrade<MetaDataStorageIdleOutputCapacity2>(IdleUpgrade.OutputCapacity2);
            AddUpgrade<MetaDataStorageIdleOutputRate>(IdleUpgrade.OutputRate);
            AddUpgrade<MetaDataStorageIdleProcessingCapacity1>(IdleUpgrade.ProcessingCapacity1);
            AddUpgrade<MetaDataStorageIdleProcessingCapacity2>(IdleUpgrade.ProcessingCapacity2);
            AddUpgrade<MetaDataStorageIdleProcessingRate>(IdleUpgrade.ProcessingRate);
            // Product is listed like the other upgrades, so it gets costs and a maximum level; its
            // sale values are read separately in SetupProductLevelData.
            AddUpgrade<MetaDataStorageIdleProduct>(IdleUpgrade.Product);

            SetupProductLevelData();
            SetupLevelUpData();
            SetupOrnaments();
        }

        /// <summary>
        /// Returns the cached tuple for an upgrade and level, creating and storing it the first
        /// time that pair is asked for.
        /// </summary>
        private Tuple<IdleUpgrade, int> GetUpgradeTuple(IdleUpgrade idleUpgrade, int level)
        {
            if (this.tupleMap.TryGetValue(idleUpgrade, out var levelMap) == false)
            {
                levelMap = new Dictionary<int, Tuple<IdleUpgrade, int>>();
                this.tupleMap.Add(idleUpgrade, levelMap);
            }

            if (levelMap.TryGetValue(level, out var upgradeLevelTuple) == false)
            {
                upgradeLevelTuple = new Tuple<IdleUpgrade, int>(idleUpgrade, level);
                levelMap.Add(level, upgradeLevelTuple);
            }

            return upgradeLevelTuple;
        }

        /// <summary>
        /// Level-up metadata, fetched once and cached. Entry N holds the XP needed and the reward
        /// for going from level N to N+1.
        /// </summary>
        private List<MetaDataStorageIdleLevelUp> LevelUpList
        {
            get
            {
                if (cachedLevelUpList == null)
                {
                    cachedLevelUpList = MetaDataStorage.GetDataStorage<MetaDataStorageIdleLevelUp>();
                }
                return cachedLevelUpList;
            }
        }

        /// <summary>
        /// Builds a new tuple on each call; lookups still match stored keys because Tuple compares
        /// by value.
        /// </summary>
        private Tuple<string, int> GetOrnamentTuple(string id, int world) => new Tuple<string, int>(id, world);

        /// <summary>
        /// Logs currency entering the economy. The double is cast to float for the analytics call,
        /// so very large amounts lose precision in the log.
        /// </summary>
        private void LogCurrencySource(string type, string id, double amount)
        {
            AnalyticsManager.LogResourceEvent(TemplateAnalyticsManager.Flow.Source, type, id, (float)amount, CurrencyKey);
        }

        /// <summary>
        /// Flushes pending product earnings first, so analytics records the income that paid for a
        /// purchase before the spending itself.
        /// </summary>
        private void LogCurrencySink(string type, string id, double cost)
        {
            LogAccumulatedProduct();
            AnalyticsManager.LogResourceEvent(TemplateAnalyticsManager.Flow.Sink, type, id, (float)cost, CurrencyKey);
        }

        /// <summary>
        /// Batches product sales so that analytics gets one source event per flush instead of one
        /// per sale.
        /// </summary>
        private void AccumulateProduct(int count, double amount)
        {
            accumulatedProduct += count;
            accumulatedCurrency += amount;
        }

        /// <summary>
        /// Emits one source event for all batched sales, with the unit count as the item id, then
        /// resets both counters. Nothing is sent while no units are pending.
        /// </summary>
        private void LogAccumulatedProduct()
        {
            if (accumulatedProduct > 0)
            {
                LogCurrencySource("Product", accumulatedProduct.ToString(), accumulatedCurrency);
                accumulatedProduct = 0;
                accumulatedCurrency = 0;
            }
        }

        /// <summary>
        /// Indexes ornament metadata by (id, world); two ornaments with the same id and world would
        /// make Add throw.
        /// </summary>
        private void SetupOrnaments()
        {
            ornamentMap = new Dictionary<Tuple<string, int>, MetaDataStorageIdleOrnament>();

            MetaDataStorage.GetDataStorage<MetaDataStorageIdleOrnament>().ForEach(ornament =>
            {
                ornamentMap.Add(GetOrnamentTuple(ornament.id, ornament.world), ornament);
            });
        }

        private void SetupLevelUpData()
        {
            // The last entry sets the cap, so a list of 5 entries allows levels 0 to 4.
            MaximumLevel = LevelUpList.Count - 1;
        }

        private void SetupProductLevelData()
        {
            var productList = MetaDataStorage.GetDataStorage<MetaDataStorageIdleProduct>();
            // Product values in metadata order; index N is the value per unit at Product upgrade
            // level N.
            productValueList = productList.ConvertAll(item => item.value);
        }

        /// <summary>
        /// Records costs, display values and any rate or capacity for each metadata entry of one
        /// upgrade type, using the list index as the level.
        /// </summary>
        private void AddUpgrade<TUpgrade>(IdleUpgrade idleUpgrade) where TUpgrade : MetaDataStorageIdleUpgrade
        {
            var upgradeList = MetaDataStorage.GetDataStorage<TUpgrade>();
            var count = upgradeList.Count;

            for (var i = 0; i < count; i++)
            {
                var metaDataUpgrade = upgradeList[i];
                var upgradeLevelTuple = GetUpgradeTuple(idleUpgrade, i);

                upgradeCostMap.Add(upgradeLevelTuple, metaDataUpgrade.cost);
                upgradeLevelDisplayMap.Add(upgradeLevelTuple, metaDataUpgrade.display);

                // Check if Rate
                if (metaDataUpgrade is MetaDataStorageIdleRate metaDataRate)
                {
                    rateMap[upgradeLevelTuple] = metaDataRate.multiplier;
                }

                // Check if Capacity
                if (metaDataUpgrade is MetaDataStorageIdleCapacity metaDataCapacity)
                {
                    capacityMap[upgradeLevelTuple] = metaDataCapacity.amount;
                }
            }

            // For example, 10 entries give levels 0 to 9, and CanUpgrade turns false once level 9
            // is stored.
            maximumUpgradeLevelMap.Add(idleUpgrade, count - 1);
        }
        
        /// <summary>
        /// Loads the base scene assets first, then starts the main menu load under the same handle.
        /// </summary>
        public override void OnLoadSceneAssets(AssetManager.IHandle parentHandle)
        {
            base.OnLoadSceneAssets(parentHandle);
            LoadMainMenu(parentHandle);
        }

        /// <summary>
        /// On pause the pending product earnings are logged and the current time is stored as the
        /// start of offline time; on resume the time away is credited.
        /// </summary>
        protected override void OnPause(bool paused)
        {
            base.OnPause(paused);

            if (paused)
            {
                LogAccumulatedProduct();
                OfflineTime = EpochSeconds;
            }
            else
            {
                Online();
            }
        }

        private void Online()
        {
            // Time away is capped at the configured maximum. For example, with a maximum of 7200
            // and 10000 seconds away, only 7200 count.
            var duration = Mathf.Min(EpochSeconds - OfflineTime, Globals.maximumOfflineTime);
            // A clock that reads earlier than the stored time gives a duration of zero or less,
            // and then nothing is granted.
            if (duration > 0)
            {
                // The reward is created as a deferred change, so it already sits in the reserve;
                // analytics logs it as a source at once, whether or not it is collected later.
                var reward = UpdateOfflineEarnings(OfflineTime, duration);
                LogCurrencySource("Offline", duration.ToString(), reward.Amount);

                // Long absences are handed to listeners, and the panel shows the offline reward
                // screen; short ones are paid straight into Currency without a prompt.
                if (duration >= Globals.minimumOfflineTime)
                {
                    OfflineHasEnded?.Invoke(duration, reward);
                }
                else
                {
                    reward.Release();
                }
            }
        }

        /// <summary>
        /// Update account for offline time
        /// </summary>
        /// <param name="offlineTime">Time epoch when the game went offline</param>
        /// <param name="duration">Duration offline</param>
        protected virtual DeferredCurrencyChange UpdateOfflineEarnings(int offlineTime, int duration)
        {
            // CycleTime is a float, so cycles can be fractional. For example, 600 seconds at 2
            // seconds per cycle is 300 cycles; with volume 4 and value 10 the base amount is 12000
            // before the opportunity multiplier.
            var currentCycles = duration / CycleTime;
            var baseAmount = Volume * currentCycles * ProductValue;
            // The opportunity manager gives the multiplier that applied over this offline window.
            var opportunityMultiplier = OpportunityManager.GetOfflineProductMultiplier(offlineTime, duration);
            var amount = baseAmount * opportunityMultiplier;
            // Creating the change adds the amount to the reserve; the caller decides when to
            // release it.
            return new DeferredCurrencyChange(this, amount);
        }

        /// <summary>
        /// Joins the key, the id and, for worlds above 0, the world number with underscores.
        /// </summary>
        private string GetWorldKey(string key, string id, int world) => key + "_" + id + (world > 0 ? $"_{world}" : "");

        private string GetUpgradeLevelKey(IdleUpgrade idleUpgrade, int world) => GetWorldKey(GameManagerKey, idleUpgrade.ToString(), world);

        private string GetOrnamentLevelKey(string id, int world) => GetWorldKey(GameManagerKey, id, world);

        /// <summary>
        /// Looks up an optional localised subtitle for an upgrade. It returns false when the lookup
        /// hands back the key unchanged, which is taken to mean no text exists.
        /// </summary>
        private bool GetUpgradeSubtitle(IdleUpgrade idleUpgrade, out string subtitle)
        {
            var reference = "level_prefix_" + idleUpgrade.ToString().ToLower();
            var prefix = LocalisationHelper.FormatLocalisationKey("idle", reference);
            subtitle = DataManager.ConvertLocalisationText(prefix);
            return subtitle != prefix;
        }

        /// <summary>
        /// A stage holds only as many units as its smaller capacity allows.
        /// </summary>
        private int GetCapacity(IdleUpgrade capacity1IdleUpgrade, IdleUpgrade capacity2IdleUpgrade, int world) => Mathf.Min(GetCapacity(capacity1IdleUpgrade, world), GetCapacity(capacity2IdleUpgrade, world));

        /// <summary>
        /// Capacity at the upgrade's current level in the given world, or int.MaxValue when that
        /// upgrade has no capacity data, so that it never becomes the limit.
        /// </summary>
        private int GetCapacity(IdleUpgrade capacityIdleUpgrade, int world)
        {
            var capacityUpgradeTuple = GetUpgradeTuple(capacityIdleUpgrade, GetUpgradeLevel(capacityIdleUpgrade, world));

            if (capacityMap.TryGetValue(capacityUpgradeTuple, out var capacity))
            {
                return capacity;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Rate multiplier at the upgrade's current level, or double.MaxValue when none is defined,
        /// so that it never becomes the limit.
        /// </summary>
        private double GetRate(IdleUpgrade rateIdleUpgrade, int world)
        {
            var rateUpgradeTuple = GetUpgradeTuple(rateIdleUpgrade, GetUpgradeLevel(rateIdleUpgrade, world));

            if (rateMap.TryGetValue(rateUpgradeTuple, out var rate))
            {
                return rate;
            }

            return double.MaxValue;
        }

        /// <summary>
        /// Volume of one stage: the limiting capacity times the rate. For example, capacities 4 and
        /// 6 with rate 1.5 give 6 units.
        /// </summary>
        private double GetVolume(IdleUpgrade rateIdleUpgrade, IdleUpgrade capacity1IdleUpgrade, IdleUpgrade capacity2IdleUpgrade, int world)
        {
            var rate = GetRate(rateIdleUpgrade, world);
            return GetCapacity(capacity1IdleUpgrade, capacity2IdleUpgrade, world)  * rate;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id and world pair that is not in the metadata.
        /// </summary>
        public MetaDataStorageIdleOrnament GetOrnament(string id, int world) => ornamentMap[GetOrnamentTuple(id, world)];

        public MetaDataStorageIdleWorld GetWorld(int world) => WorldList[world];

        /// <summary>
        /// Returns left unless right is strictly smaller, so equal values return left.
        /// </summary>
        public double Minimum(double left, double right)
        {
            if (right < left)
            {
                return right;
            }
            return left;
        }

        /// <summary>
        /// Plain level-up for the paths where the advert did not complete; the reward stays in the
        /// reserve until the caller releases it.
        /// </summary>
        private DeferredCurrencyChange LevelUpSkipped()
        {
            return LevelUp(LevelUpReward);
        }

        /// <summary>
        /// Plain level-up with an interstitial in front. When the interstitial is shown the
        /// level-up and the completion action run in its completion callback; when it is not shown
        /// they run at once. Either way the reward is released straight into Currency.
        /// </summary>
        private void LevelUp(Action completionAction)
        {
            if (ShowInterstitial(AdvertServedReason.LevelUp, () =>
            {
                // LevelUpReward is read here, before LevelUp increments the level, so the reward
                // belongs to the level being left.
                LevelUp(LevelUpReward).Release();
                completionAction?.Invoke();
            }) == false)
            {
                LevelUp(LevelUpReward).Release();
                completionAction?.Invoke();
            }
        }
        /// <summary>
        /// Level-up with the reward scaled by the advert multiplier, plus an extra source event
        /// that records the bonus.
        /// </summary>
        private DeferredCurrencyChange LevelUpMultiplied(double multiplier)
        {
            var deferredCurrencyChange = LevelUp(LevelUpReward * multiplier);
            LogCurrencySource("LevelUpBonus", "" + multiplier, deferredCurrencyChange.Amount);
            return deferredCurrencyChange;
        }

        /// <summary>
        /// Core level-up, shared by every level-up path. It throws when no level-up is available,
        /// parks the reward in the reserve, moves to the next level, clears XP and announces any
        /// worlds unlocked by the new level. The caller owns the returned change and must release
        /// it.
        /// </summary>
        private DeferredCurrencyChange LevelUp(double levelUpReward)
        {
            if (!LevelUpAvailable)
            {
                throw new InvalidOperationException("Level up is not available");
            }

            // Created before the level changes, so the amount is already held in the reserve even
            // if a listener of the level-up events throws.
            var currencyChange = new DeferredCurrencyChange(this, levelUpReward);
            ++Level;
            Xp = 0;
            AnalyticsManager.LogIdleLevelUp(Level, currencyChange.Amount);
            // Analytics gets the one-based level shown to the player.
            LogCurrencySource("LevelUp", "" + (Level + 1), currencyChange.Amount);
            PlayerHasLevelledUp?.Invoke(Level);

            // Unlock new worlds
            for (var world = 1; world < WorldList.Count; ++world)
            {
                // Matches exact equality, so a world is announced only on the level-up that
                // reaches its unlock level.
                if (WorldList[world].unlockLevel == Level)
                {
                    WorldHasBecomeAvailable?.Invoke(world);
                    AnalyticsManager.LogIdleWorldAvailable(world);
                }
            }
            return currencyChange;
        }

        /// <summary>
        /// Offers a rewarded video for a bigger level-up reward. Completion passes true and a
        /// multiplied reward; cancel, error, or a video that cannot be shown passes false and a
        /// plain reward. In every case the level changes and the callee must release the reward.
        /// </summary>
        private void LevelUpAdvert(Action<bool, DeferredCurrencyChange> onComplete)
        {
            if (!LevelUpAvailable)
            {
                throw new InvalidOperationException("Level up is not available");
            }

            if (ShowVideoReward(AdvertServedReason.LevelUp, () =>
            {
                onComplete?.Invoke(true, LevelUpMultiplied(LevelUpAdvertMultiplier));
            }, () =>
            {
                onComplete?.Invoke(false, LevelUpSkipped());
            }, error =>
            {
                onComplete?.Invoke(false, LevelUpSkipped());
            }, "level_up") == false)
            {
                onComplete?.Invoke(false, LevelUpSkipped());
            }
        }

        /// <summary>
        /// Offers a rewarded video to scale up an offline reward. Only completion does anything: it
        /// adds a change linked to the original that holds the extra amount, so releasing it pays
        /// both. With 1000 earned and a multiplier of 3 the new change holds 2000 and its
        /// LinkedAmount is 3000.
        /// </summary>
        private void OfflineRewardAdvert(DeferredCurrencyChange reward, Action<DeferredCurrencyChange> onSucess)
        {
            ShowVideoReward(AdvertServedReason.Offline, () =>
            {
                var amount = reward.Amount;
                var deferredAmount = amount * Globals.offlineAdvertMultiplier;
                var deferredCurrencyChange = new DeferredCurrencyChange(reward, deferredAmount - amount);
                LogCurrencySource("OfflineBonus", "" + Globals.offlineAdvertMultiplier, deferredCurrencyChange.Amount);
                onSucess?.Invoke(deferredCurrencyChange);
            }, null, null, "offline_earnings");
        }

        /// <summary>
        /// Stored as 1 or 0 with on as the default. Setting it also sets the global audio listener
        /// volume to full or silent.
        /// </summary>
        public virtual bool SoundEnabled
        { 
            get => PlayerPrefs.GetInt(GameManagerSoundEnabledKey, 1) != 0;
            set
            {
                var on = value ? 1 : 0;
                PlayerPrefs.SetInt(GameManagerSoundEnabledKey, on);
                AudioListener.volume = on;
            }
        }

        /// <summary>
        /// The haptic system is always updated, but the choice is saved, flushed and confirmed with
        /// a vibration only when it differs from what is stored. That is why the reassignment in
        /// OnInitialise applies the stored value without vibrating.
        /// </summary>
        public virtual bool HapticEnabled
        {
            get => PlayerPrefs.GetInt(GameManagerHapticKey, 1) != 0;
            set
            {
                HapticFeedback.enabled = value;
                if (HapticEnabled != value)
                {
                    PlayerPrefs.SetInt(GameManagerHapticKey, value ? 1 : 0);
                    PlayerPrefs.Save();
                    HapticFeedback.SelectionVibrate();
                }
            }
        }

        /// <summary>
        /// Debug menu entry that adds the entered amount to the active world's currency.
        /// </summary>
        [DebugManager.Option("Idle Template/Add Money", DebugManager.OptionFlag.HideValue)]
        public double DebugMoney
        {
            set => Currency += value;
        }

        /// <summary>
        /// Shows a rewarded video for an opportunity offer and forwards the callbacks; returns
        /// whatever ShowVideoReward returns.
        /// </summary>
        public bool ShowOpportunityAdvert(Action completeAction, Action cancelledAction = null, Action<string> failedAction = null, string placement = null) =>
            ShowVideoReward(AdvertServedReason.Opportunity, completeAction, cancelledAction, failedAction, placement);

        /// <summary>
        /// Turns an activated opportunity into this manager's own events. Speed boosts raise both
        /// the general boost event and the speed event with the boost multiplier.
        /// </summary>
        private void OnOpportunityOfferActivated(MetaDataStorageIdleOpportunity opportunity)
        {
            switch (opportunity)
            {
                case MetaDataStorageIdleBoostOpportunity boost:
                    BoostHasStarted?.Invoke(boost.type);
                    if (boost.type == MetaDataStorageIdleBoostOpportunity.Type.Speed)
                    {
                        SpeedBoostHasStarted?.Invoke(boost.multiplier);
                    }
                    break;
                case MetaDataStorageIdleMultiplierOpportunity multiplier:
                    MultiplierHasStarted?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Turns a finished opportunity into events. A reward opportunity is paid as production
        /// time: with multiplier 30, volume 4 and product value 10 it creates a deferred change of
        /// 1200 for a listener to release.
        /// </summary>
        private void OnOpportunityOfferComplete(MetaDataStorageIdleOpportunity opportunity)
        {
            switch (opportunity)
            {
                case MetaDataStorageIdleBoostOpportunity boost:
                    BoostHasEnded?.Invoke(boost.type);
                    if (boost.type == MetaDataStorageIdleBoostOpportunity.Type.Speed)
                    {
                        SpeedBoostHasEnded?.Invoke();
                    }
                    break;
                case MetaDataStorageIdleRewardOpportunity reward:
                    var amount = reward.multiplier * Volume * ProductValue;
                    RewardHasTriggered?.Invoke(reward.type, new DeferredCurrencyChange(this, amount));
                    break;
                case MetaDataStorageIdleMultiplierOpportunity multiplier:
                    MultiplierHasEnded?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Buys the next level of an ornament in the given world and throws when currency is short.
        /// The new level is saved before currency is deducted, so handlers of CurrencyHasChanged
        /// already see the new level and cost when they refresh buttons.
        /// </summary>
        protected void UpgradeOrnament(string id, int world)
        {
            var cost = GetOrnamentUpgradeCost(id, world);
            var have = Currency;

            if (cost > have)
            {
                throw new InvalidOperationException("Insufficient currency to upgrade ornament: " + id + ": have: " + have + ": require: " + cost);
            }

            // Stored levels start at 0, so the first purchase stores 1.
            var level = GetOrnamentLevel(id, world) + 1;
            PlayerPrefs.SetInt(GetOrnamentLevelKey(id, world), level);

            Currency -= cost;
            LogCurrencySink(OrnamentKey, id, cost);
            AnalyticsManager.LogIdleUpgrade(OrnamentKey, id, level, cost);
            // The interstitial is requested after the purchase has been saved.
            ShowInterstitial(AdvertServedReason.Ornament);
            OrnamentLevelHasChanged?.Invoke(GetOrnamentTuple(id, world), level);
        }

        /// <summary>
        /// Buys the next level of an upgrade, in the same order as UpgradeOrnament: check the cost,
        /// save the new level, deduct currency, log, request an interstitial, then raise the event.
        /// </summary>
        protected void Upgrade(IdleUpgrade idleUpgrade, int world)
        {
            var cost = GetUpgradeCost(idleUpgrade, world);
            var have = Currency;

            if (cost > have)
            {
                // Nothing is saved or deducted when this throws.
                throw new InvalidOperationException("Insufficient currency to upgrade: " + idleUpgrade + ": have: " + have + ": require: " + cost);
            }

            var level = GetUpgradeLevel(idleUpgrade, world) + 1;
            PlayerPrefs.SetInt(GetUpgradeLevelKey(idleUpgrade, world), level);

            Currency -= cost;
            var id = idleUpgrade.ToString();
            LogCurrencySink(UpgradeKey, id, cost);
            AnalyticsManager.LogIdleUpgrade(UpgradeKey, id, level, cost);
            ShowInterstitial(AdvertServedReason.Upgrade);
            UpgradeHasChangedLevel?.Invoke(idleUpgrade, level);
        }

        /// <summary>
        /// Switches the active world and clears the cached balances so the next reads load the new
        /// world's saved currency and reserve. The index is not checked here; GetWorld throws later
        /// for an index outside the world list.
        /// </summary>
        protected void SelectWorld(int world)
        {
            var previous = World;
            World = world;
            this.currency = null;
            this.deferredCurrency = null;
            WorldHasChanged?.Invoke(previous, World);
            AnalyticsManager.LogIdleSelectWorld(World);
        }

        /// <summary>
        /// Starts per-frame updates, pays out any reserve left from an earlier session, then
        /// credits the time since the last pause.
        /// </summary>
        protected override void SetupScene(SceneManager.IScene scene)
        {
            base.SetupScene(scene);
            RegisterForUpdate(UpdateType.Update);
            ApplyDeferredCurrency();
            Online();
        }

        /// <summary>
        /// Polls the opportunity manager each frame and keeps this manager registered for updates.
        /// </summary>
        public override UpdateState OnUpdate()
        {
            OpportunityManager.Check();
            return UpdateState.Updating;
        }

        /// <summary>
        /// Stored level of an upgrade in a world, 0 when nothing has been bought.
        /// </summary>
        public int GetUpgradeLevel(IdleUpgrade idleUpgrade, int world) => PlayerPrefs.GetInt(GetUpgradeLevelKey(idleUpgrade, world), 0);

        /// <summary>
        /// Cost of moving from the current level to the next, read from the table built by
        /// AddUpgrade.
        /// </summary>
        public double GetUpgradeCost(IdleUpgrade idleUpgrade, int world)
        {
            var currentLevel = GetUpgradeLevel(idleUpgrade, world);
            return upgradeCostMap[GetUpgradeTuple(idleUpgrade, currentLevel)];
        }

        public double GetUpgradeLevelDisplay(IdleUpgrade idleUpgrade, int world)
        {
            var currentLevel = GetUpgradeLevel(idleUpgrade, world);
            return upgradeLevelDisplayMap[GetUpgradeTuple(idleUpgrade, currentLevel)];
        }

        public int GetMaximumUpgradeLevel(IdleUpgrade idleUpgrade)
        {
            return maximumUpgradeLevelMap[idleUpgrade];
        }

        public int GetOrnamentLevel(string id, int world) => PlayerPrefs.GetInt(GetOrnamentLevelKey(id, world), 0);

        /// <summary>
        /// Cost of the next ornament level, read from the ornament's upgradeCost array at the
        /// current level.
        /// </summary>
        public double GetOrnamentUpgradeCost(string id, int world)
        {
            var currentLevel = GetOrnamentLevel(id, world);
            return ornamentMap[GetOrnamentTuple(id, world)].upgradeCost[currentLevel];
        }

        /// <summary>
        /// The last array index is the highest level, so an array of 4 costs allows levels 0 to 3.
        /// </summary>
        public int GetMaximumOrnamentUpgradeLevel(string id, int world) => GetOrnament(id, world).upgradeCost.Length - 1;

        public bool GetOrnamentUnlocked(string id, int world) => Level >= GetOrnamentUnlockLevel(id, world);

        public int GetOrnamentUnlockLevel(string id, int world) => GetOrnament(id, world).unlockLevel;

        /// <summary>
        /// True only below the top level and when the next cost fits the active world's currency. A
        /// lower level is checked first, so the cost array is not read at the top level.
        /// </summary>
        public bool CanUpgradeOrnament(string id, int world) => GetOrnamentLevel(id, world) < GetMaximumOrnamentUpgradeLevel(id, world) && GetOrnamentUpgradeCost(id, world) <= Currency;

        public bool GetWorldUnlocked(int world) => Level >= GetWorldUnlockLevel(world);

        public int GetWorldUnlockLevel(int world) => GetWorld(world).unlockLevel;

        public string GetWorldCurrencyPrefix(int world) => GetWorld(world).currencyPrefix;

        /// <summary>
        /// True when at least one upgrade in the list can be bought.
        /// </summary>
        public bool CanUpgrade(List<IdleUpgrade> idleUpgradeList, int world) => idleUpgradeList.FindIndex(item => CanUpgrade(item, world)) != -1;

        /// <summary>
        /// Same rule as for ornaments: below the maximum level and the next cost is affordable with
        /// the active world's currency.
        /// </summary>
        public bool CanUpgrade(IdleUpgrade idleUpgrade, int world) => GetUpgradeLevel(idleUpgrade, world) < GetMaximumUpgradeLevel(idleUpgrade) && GetUpgradeCost(idleUpgrade, world) <= Currency;

        public int InputRateMultiplierLevel => GetUpgradeLevel(IdleUpgrade.InputRate, World);

        public double InputRateMultiplier => GetRate(IdleUpgrade.InputRate, World);

        public int ProcessingRateMultiplierLevel => GetUpgradeLevel(IdleUpgrade.ProcessingRate, World);

        public double ProcessingRateMultiplier => GetRate(IdleUpgrade.ProcessingRate, World);

        public int OutputRateMultiplierLevel => GetUpgradeLevel(IdleUpgrade.OutputRate, World);

        public double OutputRateMultiplier => GetRate(IdleUpgrade.OutputRate, World);

        public int InputCapacity1Level => GetUpgradeLevel(IdleUpgrade.InputCapacity1, World);

        public int InputCapacity1 => GetCapacity(IdleUpgrade.InputCapacity1, World);

        public int InputCapacity2Level => GetUpgradeLevel(IdleUpgrade.InputCapacity2, World);

        public int InputCapacity2 => GetCapacity(IdleUpgrade.InputCapacity2, World);

        public int ProcessingCapacity1Level => GetUpgradeLevel(IdleUpgrade.ProcessingCapacity1, World);

        public int ProcessingCapacity1 => GetCapacity(IdleUpgrade.ProcessingCapacity1, World);

        public int ProcessingCapacity2Level => GetUpgradeLevel(IdleUpgrade.ProcessingCapacity2, World);

        public int ProcessingCapacity2 => GetCapacity(IdleUpgrade.ProcessingCapacity2, World);

        public int OutputCapacity1Level => GetUpgradeLevel(IdleUpgrade.OutputCapacity1, World);

        public int OutputCapacity1 => GetCapacity(IdleUpgrade.OutputCapacity1, World);

        public int OutputCapacity2Level => GetUpgradeLevel(IdleUpgrade.OutputCapacity2, World);

        public int OutputCapacity2 => GetCapacity(IdleUpgrade.OutputCapacity2, World);

        public double SpeedBoostMultiplier => OpportunityManager.SpeedBoostMultiplier;

        /// <summary>
        /// Sells count units. Each unit is worth ProductValue times the opportunity product
        /// multiplier, the total goes into Currency at once, and XP grows by count times the XP
        /// multiplier but never past the current level's requirement.
        /// </summary>
        public void ProcessProduct(int count = 1, object reference = null)
        {
            var value = ProductValue * OpportunityManager.ProductMultiplier;
            var amount = value * count;
            Currency += amount;
            // The XP property writes PlayerPrefs, so this step and the cap below are two writes.
            Xp += count * OpportunityManager.XpMultiplier;
            // For example, with 100 XP needed, 95 held and 10 gained, XP is stored as 100.
            Xp = Mathf.Min(Xp, LevelUpXp);
            // Batched for analytics; the batch is logged on the next purchase or pause.
            AccumulateProduct(count, amount);
            ProductHasProcessed?.Invoke(count, value, reference);
        }

        public void CompleteCycle()
        {
        }

        /// <summary>
        /// Decides whether the settings panel offers a sound toggle; subclasses override it to
        /// return true.
        /// </summary>
        protected virtual bool SupportsSound => false;

        /// <summary>
        /// Bit flags naming the menus that the top-right selector can show; SetState is called with
        /// each one that applies.
        /// </summary>
        [Flags]
        public enum MenuLayout
        {
            UpgradeMenu1 = 1 << 0,
            UpgradeMenu2 = 1 << 1,
            Ornaments = 1 << 2,
            Worlds = 1 << 3
        }

        /// <summary>
        /// States of the panel's menu selector; setting None closes whatever menu or popup is open.
        /// </summary>
        public enum MenuState
        {
            None,
            UpgradeMenu1,
            UpgradeMenu2,
            Settings,
            OfflineRewards1,
            OfflineRewards2,
            LevelUp1,
            LevelUp2,
            Ornaments,
            Worlds,
            Reward
        }

        /// <summary>
        /// Bit flags naming the entries the settings menu can show.
        /// </summary>
        [Flags]
        public enum SettingsLayout
        {
            Haptic = 1 << 0,
            Sound = 1 << 1,
            RestorePurchase = 1 << 2,
            Gdpr = 1 << 3,
            Privacy = 1 << 4
        }

        /// <summary>
        /// Main HUD and menus of the idle game. After construction Setup must be called once to
        /// bind it to a manager; from then on it refreshes labels, buttons and popups from the
        /// manager's events and sends player presses back to the manager.
        /// </summary>
        protected class MainMenuPanel : UiManager.Panel, IDebugLogType
        {
            private IdleTemplateGameManager gameManager;

            public readonly UiDataPanelIdleMainMenu PanelData;

            /// <summary>
            /// Upgrade buttons keyed by upgrade type; each type can have only one button across all
            /// three upgrade lists because Add throws on a repeat.
            /// </summary>
            private Dictionary<IdleUpgrade, IdleUpgradeButton> upgradeButtonMap = new Dictionary<IdleUpgrade, IdleUpgradeButton>();

            /// <summary>
            /// Ornament buttons keyed by (id, world). Tuple equality by value lets event tuples,
            /// built separately, find the same button.
            /// </summary>
            private Dictionary<Tuple<string, int>, OrnamentButton> ornamentButtonMap = new Dictionary<Tuple<string, int>, OrnamentButton>();

            /// <summary>
            /// World buttons in index order, so position N is world N.
            /// </summary>
            private List<WorldButton> worldButtonList = new List<WorldButton>();

            private IdleTemplateOpportunityManager OpportunityManager => gameManager.OpportunityManager;

            private int ActiveWorld => gameManager.World;

            /// <summary>
            /// Takes the main menu panel data from the UI data at construction, before Setup runs.
            /// </summary>
            public MainMenuPanel(SceneManager.IScene uiScene, UiDataStorage uiData) : base(uiScene, uiData)
            {
                PanelData = GetPanelData<UiDataPanelIdleMainMenu>();
            }

            /// <summary>
            /// Binds the panel to a manager and runs the startup sequence: show the first values,
            /// build settings, create all upgrade, ornament and world buttons, choose which
            /// top-right menus appear, wire the buttons, subscribe to the manager and opportunity
            /// events, then apply the current currency so that button enabled states are right from
            /// the start.
            /// </summary>
            public void Setup(IdleTemplateGameManager idleGameManager)
            {
                this.gameManager = idleGameManager;
                
                PanelData.bannerSelector.CurrentBooleanState = this.gameManager.HasAdvert(AdType.Banner);

                PanelData.currencyText.SetNumber(gameManager.Currency);
                
                SetupSettings();

                PanelData.levelUpButton.pressedAction += OnLevelUpPressed;
                // Any product sale refreshes the level label, the level-up button and the XP bar.
                gameManager.ProductHasProcessed += (_1, _2, _3) => UpdateLevelUp();
                
                UpdateLevelUp();
                UpdateCurrencyPrefix(gameManager.World);
                UpdateProductValue();

                gameManager.BottomButtonList.ForEach(item => SetupIdleUpgradeButton(PanelData.bottomMenuList, item));
                gameManager.UpgradeButton1List.ForEach(item => SetupIdleUpgradeButton(PanelData.sideMenu1List, item));
                gameManager.UpgradeButton2List.ForEach(item => SetupIdleUpgradeButton(PanelData.sideMenu2List, item));

                gameManager.OrnamentList.ForEach(item => SetupOrnamentButton(PanelData.ornamentMenuList, item));
                // Creates a world button for every world in metadata, including world 0.
                for (var i = 0; i < gameManager.WorldCount; i++)
                {
                    worldButtonList.Add(SetupWorldButton(PanelData.worldMenuList, i));
                }

                // Each menu with content is added to the top-right layout; the worlds menu appears
                // only when more than one world exists.
                if (gameManager.UpgradeButton1List.Count > 0)
                {
                    PanelData.topRightSelector.SetState(MenuLayout.UpgradeMenu1);
                }
                if (gameManager.UpgradeButton2List.Count > 0)
                {
                    PanelData.topRightSelector.SetState(MenuLayout.UpgradeMenu2);
                }
                if(gameManager.OrnamentList.Count > 0)
                {
                    PanelData.topRightSelector.SetState(MenuLayout.Ornaments);
                }
                if(gameManager.WorldCount > 1)
                {
                    PanelData.topRightSelector.SetState(MenuLayout.Worlds);
                }

                PanelData.upgradeMenu1Button.pressedAction += () => PanelData.menuStateSelector.CurrentState = MenuState.UpgradeMenu1;
                PanelData.upgradeMenu2Button.pressedAction += () => PanelData.menuStateSelector.CurrentState = MenuState.UpgradeMenu2;
                PanelData.ornamentsMenuButton.pressedAction += () => PanelData.menuStateSelector.CurrentState = MenuState.Ornaments;
                PanelData.worldsMenuButton.pressedAction += () => PanelData.menuStateSelector.CurrentState = MenuState.Worlds;
                PanelData.settingsButton.pressedAction += () => PanelData.menuStateSelector.CurrentState = MenuState.Settings;
                PanelData.closeMenuButton.pressedAction += () => PanelData.menuStateSelector.CurrentState = MenuState.None;

                PanelData.multiplierAdvertButton.pressedAction += OnMultiplierOpportunityPressed;
                PanelData.boostAdvertButton.pressedAction += OnBoostOpportunityPressed;
                PanelData.bounceAdvertButton.pressedAction += OnRewardOpportunityPressed;

                // Sets both ends of the count animation to the current balance so the first change
                // counts from it.
                PanelData.currencyText.SetCountValues(gameManager.Currency, gameManager.Currency);

                gameManager.UpgradeHasChangedLevel += OnLevelChange;
                gameManager.CurrencyHasChanged += OnCurrencyChange;
                gameManager.PlayerHasLevelledUp += OnLevelUp;
                gameManager.OrnamentLevelHasChanged += OnOrnamentLevelChange;
                gameManager.OfflineHasEnded += OnOnline;
                gameManager.WorldHasChanged += OnWorldChanged;
                gameManager.BoostHasStarted += OnBoost;
                gameManager.BoostHasEnded += OnBoostEnded;
                gameManager.RewardHasTriggered += OnReward;

                // A multiplier already accepted before this panel existed gets its timer shown
                // right away.
                if (OpportunityManager.MultiplierAccepted)
                {
                    ShowMultiplierTimer();
                }

                // Toggles the setting and mirrors the stored result on its selector.
                PanelData.soundButton.pressedAction += () =>
                {
                    gameManager.SoundEnabled = !gameManager.SoundEnabled;
                    PanelData.soundEnabledSelector.CurrentBooleanState = gameManager.SoundEnabled;
                };

                PanelData.hapticButton.pressedAction += () =>
                {
                    gameManager.HapticEnabled = !gameManager.HapticEnabled;
                    PanelData.hapticEnabledSelector.CurrentBooleanState = gameManager.HapticEnabled;
                };

                OpportunityManager.OnOffer += OnOpportunityOffer;
                OpportunityManager.OnOfferRevoked += OnOpportunityOfferRevoked;
                OpportunityManager.OnOfferActivated += OnOpportunityOfferActivated;
                OpportunityManager.OnComplete += OnOpportunityComplete;
                OpportunityManager.OnOfferProgress += OnOpportunityProgress;

                // Called with equal old and new values so that upgrade and ornament buttons take
                // their enabled states before any real change.
                OnCurrencyChange(gameManager.Currency, gameManager.Currency);
            }

            /// <summary>
            /// Chooses which settings entries appear: haptic and privacy always, sound only when
            /// the manager supports it. The privacy button opens the privacy policy in an in-app
            /// web view.
            /// </summary>
            private void SetupSettings()
            {
                var settingSelector = PanelData.settingSelector;
                settingSelector.SetState(SettingsLayout.Haptic);

                if(gameManager.SupportsSound)
                {
                    settingSelector.SetState(SettingsLayout.Sound);
                }

                settingSelector.SetState(SettingsLayout.Privacy);
                PanelData.privacyButton.pressedAction += () =>
                {
                    WebView.OpenWebView(
                        "https://privacy.example/privacy-policy.pdf",
                        "Privacy Policy",
                        "Close",
                        true,
                        true,
                        WebView.Orientation.Unspecified
                        );
                };

                PanelData.soundEnabledSelector.CurrentBooleanState = gameManager.SoundEnabled;
                PanelData.hapticEnabledSelector.CurrentBooleanState = gameManager.HapticEnabled;
            }

            private void ShowGdpr()
            {
                gameManager.ShowGdprSettings();
                PanelData.menuStateSelector.CurrentState = MenuState.None;
            }

            /// <summary>
            /// Replaces the currency prefix text with the world's prefix from metadata.
            /// </summary>
            private void UpdateCurrencyPrefix(int world)
            {
                PanelData.currencyPrefixString.Override(gameManager.GetWorldCurrencyPrefix(world));
            }

            private void UpdateProductValue()
            {
                PanelData.productValueText.SetNumber(gameManager.ProductValue);
            }

            private void UpdateLevelUp()
            {
                // Level is zero-based, so level 0 shows as 1.
                PanelData.levelText.SetNumber(gameManager.Level + 1);
                PanelData.levelUpSelector.CurrentBooleanState = gameManager.LevelUpAvailable;
                PanelData.levelUpProgress.Progress = gameManager.LevelUpProgress;
            }

            /// <summary>
            /// Starts the particle effect, then runs the action after the configured delay through
            /// DelayedActionBlocked.
            /// </summary>
            private void DisplayEffect(UiDataStorageNodeParticlePrefab particlePrefab, UiDataStorageNodeFloatValue delay, Action action)
            {
                particlePrefab.Trigger();
                DelayedActionBlocked(delay.AssignedValue, action);
            }

            /// <summary>
            /// Picks the animation for XP and income boosts; any other boost type returns false and
            /// gets no animation.
            /// </summary>
            private bool GetBoostAnimate(MetaDataStorageIdleBoostOpportunity.Type type, out UiDataStorageNodeAnimate animate)
            {
                switch (type)
                {
                    case MetaDataStorageIdleBoostOpportunity.Type.XP:
                        animate = PanelData.xpBoostAnimation;
                        return true;
                    case MetaDataStorageIdleBoostOpportunity.Type.Income:
                        animate = PanelData.moneyBoostAnimation;
                        return true;
                }

                animate = null;
                return false;
            }

            /// <summary>
            /// Resets the boost animation to its start before playing it forward, so it replays
            /// from the beginning each time.
            /// </summary>
            private void OnBoost(MetaDataStorageIdleBoostOpportunity.Type type)
            {
                if (GetBoostAnimate(type, out var animate))
                {
                    animate.AnimateState = UiDataStorageNodeAnimate.State.Start;
                    animate.AnimateState = UiDataStorageNodeAnimate.State.Forward;
                }
            }

            private void OnBoostEnded(MetaDataStorageIdleBoostOpportunity.Type type)
            {
                if (GetBoostAnimate(type, out var animate))
                {
                    animate.AnimateState = UiDataStorageNodeAnimate.State.Backward;
                }
            }

            /// <summary>
            /// Opens the level-up popup and binds its buttons through local functions that remove
            /// themselves when done. Collect levels up with a possible interstitial and then plays
            /// the effect before closing; the advert button closes the first popup and asks the
            /// manager for a rewarded level-up.
            /// </summary>
            private void OnLevelUpPressed()
            {
                // Closes the popup and removes every handler this press added, so a later press
                // does not stack handlers.
                void finish()
                {
                    PanelData.menuStateSelector.CurrentState = MenuState.None;
                    PanelData.levelUp.collectButton.pressedAction -= onCollect;
                    PanelData.levelUp.multiplierButton.pressedAction -= onAdvert;
                    gameManager.OnVideoRewardAvailable -= onAdAvailable;
                }
                
                void onCollect()
                {
                    gameManager.LevelUp(() => DisplayEffect(PanelData.levelUp.collectEffect, PanelData.levelUp.collectEffectDelay, finish));
                }
                
                // Closes the first popup before the video starts. A completed advert reopens the
                // second popup with the multiplied reward; any other outcome releases the plain
                // reward straight away.
                void onAdvert()
                {
                    finish();
                    gameManager.LevelUpAdvert((success, reward) =>
                    {
                        // Detaches itself, pays the reward, and closes the popup after the collect
                        // effect.
                        void rewardCallback()
                        {
                            PanelData.levelUp.collectButton.pressedAction -= rewardCallback;
                            reward.Release();
                            DisplayEffect(PanelData.levelUp.collectEffect, PanelData.levelUp.collectEffectDelay, () => PanelData.menuStateSelector.CurrentState = MenuState.None);
                        }

                        if (success)
                        {
                            PanelData.menuStateSelector.CurrentState = MenuState.LevelUp2;
                            // LinkedAmount includes any chained changes; a level-up reward has no
                            // link, so this equals its amount.
                            PanelData.levelUp.rewardText.SetNumber(reward.LinkedAmount);
                            PanelData.levelUp.collectButton.pressedAction += rewardCallback;
                        }
                        else
                        {
                            reward.Release();
                        }
                    });
                }
                
                // Re-checks advert availability whenever it changes while the popup is open.
                void onAdAvailable(bool available)
                {
                    PanelData.levelUp.multiplierButton.pressEnabled.Value = gameManager.CanShowVideoReward;
                }

                PanelData.levelUp.collectButton.pressedAction += onCollect;
                PanelData.levelUp.multiplierButton.pressedAction += onAdvert;
                // Shows the reward for the current level before it is claimed.
                PanelData.levelUp.rewardText.SetNumber(gameManager.LevelUpReward);
                PanelData.levelMultiplierText.SetNumber(gameManager.LevelUpAdvertMultiplier);

                PanelData.menuStateSelector.CurrentState = MenuState.LevelUp1;
                PanelData.levelUp.multiplierButton.pressEnabled.Value = gameManager.CanShowVideoReward;

                gameManager.OnVideoRewardAvailable += onAdAvailable;
            }

            /// <summary>
            /// Hides the multiplier offer only when the opportunity manager accepts it.
            /// </summary>
            private void OnMultiplierOpportunityPressed()
            {
                if (OpportunityManager.AcceptMultiplier())
                {
                    PanelData.multiplierAdvertLayoutElement.expanded.Value = false;
                }
            }

            private void OnBoostOpportunityPressed()
            {
                if (OpportunityManager.AcceptBoost())
                {
                    PanelData.boostAdvertLayoutElement.expanded.Value = false;
                }
            }

            /// <summary>
            /// Shows or hides the random reward advert and enables or disables pressing it
            /// together.
            /// </summary>
            private void EnableRandomAdvert(bool enabled = true)
            {
                PanelData.bounceAdvertSelector.CurrentBooleanState = enabled;
                PanelData.bounceAdvertButton.pressEnabled.Value = enabled;
            }

            /// <summary>
            /// Accepting a random reward hides its button; the payout comes later through the
            /// RewardHasTriggered event.
            /// </summary>
            private void OnRewardOpportunityPressed()
            {
                if (OpportunityManager.AcceptReward(MetaDataStorageIdleRewardOpportunity.Type.Random))
                {
                    EnableRandomAdvert(false);
                }
            }

            private void OnOpportunityProgress(MetaDataStorageIdleOpportunity opportunity, float progress)
            {
                switch (opportunity)
                {
                    case MetaDataStorageIdleBoostOpportunity boostOpportunity:
                        PanelData.boostProgress.Progress = progress;
                        break;
                }
            }

            private void OnOpportunityComplete(MetaDataStorageIdleOpportunity opportunity)
            {
                switch (opportunity)
                {
                    case MetaDataStorageIdleMultiplierOpportunity multiplierOpportunity:
                        PanelData.multiplierTimerLayoutElement.expanded.Value = false;
                        break;
                }
            }

            /// <summary>
            /// Opens the reward popup for a finished reward opportunity. The change stays in the
            /// reserve until collect is pressed, and the collect handler removes itself before
            /// releasing.
            /// </summary>
            private void OnReward(MetaDataStorageIdleRewardOpportunity.Type type, DeferredCurrencyChange currencyChange)
            {
                void onCollect()
                {
                    PanelData.reward.collectButton.pressedAction -= onCollect;
                    currencyChange.Release();
                    DisplayEffect(PanelData.reward.collectEffect, PanelData.reward.collectEffectDelay, () => PanelData.menuStateSelector.CurrentState = MenuState.None);
                }

                PanelData.menuStateSelector.CurrentState = MenuState.Reward;
                PanelData.reward.collectButton.pressedAction += onCollect;
                PanelData.reward.rewardText.SetNumber(currencyChange.Amount);

            }

            /// <summary>
            /// Shows the running multiplier's timer with its end time and value.
            /// </summary>
            private void ShowMultiplierTimer()
            {
                PanelData.multiplierTimerLayoutElement.expanded.Value = true;
                PanelData.multiplierTimer.EndTime = OpportunityManager.MultiplierEndTime;
                PanelData.multiplierAdvertTimerRewardText.SetNumber(OpportunityManager.MultiplierValue);
            }

            private void ShowMultiplierOffer(MetaDataStorageIdleOpportunity opportunity)
            {
                PanelData.multiplierAdvertLayoutElement.expanded.Value = true;
                PanelData.multiplierAdvertRewardText.SetNumber(opportunity.multiplier);
                PanelData.multiplierAdvertDuration.Duration = opportunity.duration;
            }

            /// <summary>
            /// Resets the progress bar before showing a new boost offer and picks the layout
            /// matching the boost type.
            /// </summary>
            private void ShowBoostOffer(MetaDataStorageIdleBoostOpportunity boostOpportunity)
            {
                PanelData.boostProgress.Progress = 0;
                PanelData.boostAdvertLayoutElement.expanded.Value = true;
                PanelData.boostAdvertSelector.CurrentState = boostOpportunity.type;
                PanelData.boostMultiplierText.SetNumber(boostOpportunity.multiplier);
            }

            private void ShowRandomRewardOffer(MetaDataStorageIdleRewardOpportunity rewardOpportunity)
            {
                EnableRandomAdvert();
            }

            private void OnOpportunityOfferActivated(MetaDataStorageIdleOpportunity opportunity)
            {
                switch (opportunity)
                {
                    case MetaDataStorageIdleMultiplierOpportunity multiplierOpportunity:
                        ShowMultiplierTimer();
                        break;
                    case MetaDataStorageIdleBoostOpportunity boostOpportunity:
                        // An activated boost starts its progress bar at zero.
                        PanelData.boostProgress.progressValue.Value = 0;
                        break;
                }
            }

            private void OnOpportunityOfferRevoked(MetaDataStorageIdleOpportunity opportunity)
            {
                switch (opportunity)
                {
                    case MetaDataStorageIdleMultiplierOpportunity multiplierOpportunity:
                        PanelData.multiplierAdvertLayoutElement.expanded.Value = false;
                        break;
                    case MetaDataStorageIdleBoostOpportunity boostOpportunity:
                        PanelData.boostAdvertLayoutElement.expanded.Value = false;
                        break;
                    // Only random reward offers drive the random advert button; other reward types
                    // fall through.
                    case MetaDataStorageIdleRewardOpportunity randomRewardOpportunity when randomRewardOpportunity.type == MetaDataStorageIdleRewardOpportunity.Type.Random:
                        EnableRandomAdvert(false);
                        break;
                }
            }

            private void OnOpportunityOffer(MetaDataStorageIdleOpportunity opportunity)
            {
                switch (opportunity)
                {
                    case MetaDataStorageIdleMultiplierOpportunity multiplierOpportunity:
                        ShowMultiplierOffer(opportunity);
                        break;
                    case MetaDataStorageIdleBoostOpportunity boostOpportunity:
                        ShowBoostOffer(boostOpportunity);
                        break;
                    case MetaDataStorageIdleRewardOpportunity randomRewardOpportunity when randomRewardOpportunity.type == MetaDataStorageIdleRewardOpportunity.Type.Random:
                        ShowRandomRewardOffer(randomRewardOpportunity);
                        break;
                }
            }

            /// <summary>
            /// Refreshes the button of the changed upgrade, and the product value label when the
            /// Product upgrade changed.
            /// </summary>
            private void OnLevelChange(IdleUpgrade upgrade, int level)
            {
                if(upgradeButtonMap.TryGetValue(upgrade, out var button))
                {
                    button.Update(level);
                }

                if(upgrade == IdleUpgrade.Product)
                {
                    UpdateProductValue();
                }
            }

            /// <summary>
            /// Animates the balance from what is currently shown to the new amount, then refreshes
            /// the menu-1 indicator and every button's enabled state against the new balance.
            /// </summary>
            private void OnCurrencyChange(double previousCurrency, double currency)
            {
                PanelData.currencyText.SetCountValues(PanelData.currencyText.RawCurrentValue, currency);
                PanelData.currencyText.animateCountDataStorage.AnimateState = UiDataStorageNodeAnimate.State.Start;
                PanelData.currencyText.animateCountDataStorage.AnimateState = UiDataStorageNodeAnimate.State.Forward;

                PanelData.upgradeMenu1ActiveSelector.CurrentBooleanState = gameManager.CanUpgrade(gameManager.UpgradeButton1List, ActiveWorld);

                foreach (var upgradeType in upgradeButtonMap.Keys)
                {
                    upgradeButtonMap[upgradeType].Enabled = gameManager.CanUpgrade(upgradeType, ActiveWorld);
                }

                UpdateOrnamentButtons();
            }

            /// <summary>
            /// Shows the offline reward popup. Collect plays the effect and releases the reward;
            /// the advert button starts the rewarded video and closes the popup right away, and
            /// only a completed video leads to OnOnlineAdvert.
            /// </summary>
            private void OnOnline(int duration, DeferredCurrencyChange reward)
            {
                // Removes this popup's handlers and closes it, so the handlers do not pile up over
                // repeated offline returns.
                void advertActions()
                {
                    PanelData.offlineReward.multiplierButton.pressedAction -= onAdvert;
                    PanelData.offlineReward.collectButton.pressedAction -= rewardCallback;
                    PanelData.menuStateSelector.CurrentState = MenuState.None;
                    gameManager.OnVideoRewardAvailable -= onAdAvailable;
                }

                void rewardCallback()
                {
                    DisplayEffect(PanelData.offlineReward.collectEffect, PanelData.offlineReward.collectEffectDelay, advertActions);
                    reward.Release();
                }

                void onAdvert()
                {
                    gameManager.OfflineRewardAdvert(reward, OnOnlineAdvert);
                    advertActions();
                }

                void onAdAvailable(bool available)
                {
                    PanelData.offlineReward.multiplierButton.pressEnabled.Value = gameManager.CanShowVideoReward;
                }

                PanelData.menuStateSelector.CurrentState = MenuState.OfflineRewards1;
                PanelData.offlineReward.rewardText.SetNumber(reward.LinkedAmount);
                PanelData.offlineReward.multiplierButton.pressedAction += onAdvert;
                PanelData.offlineReward.collectButton.pressedAction += rewardCallback;
                PanelData.offlineReward.multiplierButton.pressEnabled.Value = gameManager.CanShowVideoReward;
                PanelData.offlineMultiplierText.SetNumber(gameManager.OfflineAdvertMultiplier);
                gameManager.OnVideoRewardAvailable += onAdAvailable;
            }

            /// <summary>
            /// Shows the second offline popup with the combined total, and releases the linked
            /// change, which also releases the original reward, when collect is pressed.
            /// </summary>
            private void OnOnlineAdvert(DeferredCurrencyChange reward)
            {
                void rewardCallback()
                {
                    PanelData.offlineReward.collectButton.pressedAction -= rewardCallback;
                    DisplayEffect(PanelData.offlineReward.collectEffect, PanelData.offlineReward.collectEffectDelay, () => PanelData.menuStateSelector.CurrentState = MenuState.None);
                    reward.Release();
                }

                PanelData.menuStateSelector.CurrentState = MenuState.OfflineRewards2;
                PanelData.offlineReward.rewardText.SetNumber(reward.LinkedAmount);
                PanelData.offlineReward.collectButton.pressedAction += rewardCallback;
            }

            /// <summary>
            /// Refreshes every upgrade button for the active world, then the ornament and world
            /// buttons.
            /// </summary>
            private void UpdateButtons()
            {
                foreach (var button in upgradeButtonMap.Values)
                {
                    button.Update(gameManager.GetUpgradeLevel(button.Upgrade, ActiveWorld));
                }

                UpdateUnlockableButtons();
            }

            private void UpdateOrnamentButtons()
            {
                foreach (var button in ornamentButtonMap.Values)
                {
                    button.Update();
                }
            }

            private void UpdateUnlockableButtons()
            {
                UpdateOrnamentButtons();
                foreach (var button in worldButtonList)
                {
                    button.Update();
                }
            }

            /// <summary>
            /// A new level can unlock ornaments and worlds, so those buttons are refreshed with the
            /// level display.
            /// </summary>
            private void OnLevelUp(int level)
            {
                UpdateLevelUp();
                UpdateUnlockableButtons();
            }

            /// <summary>
            /// Sets both ends of the count to the new balance and jumps the animation to its end,
            /// so a world switch shows the new balance without counting.
            /// </summary>
            private void ResetCurrency(double currency)
            {
                PanelData.currencyText.SetCountValues(currency, currency);
                PanelData.currencyText.animateCountDataStorage.AnimateState = UiDataStorageNodeAnimate.State.End;
                PanelData.currencyText.animateCountDataStorage.AnimateState = UiDataStorageNodeAnimate.State.Forward;
            }

            /// <summary>
            /// After a world switch the prefix, every button, the product value and the balance are
            /// reloaded from the new world.
            /// </summary>
            private void OnWorldChanged(int previousWorld, int world)
            {
                UpdateCurrencyPrefix(world);
                UpdateButtons();
                UpdateProductValue();
                ResetCurrency(gameManager.Currency);
            }

            private void OnOrnamentLevelChange(Tuple<string, int> ornament, int level)
            {
                if (ornamentButtonMap.TryGetValue(ornament, out var button))
                {
                    button.Update();
                }
            }
            

            /// <summary>
            /// Sends the upgrade press to the manager for the active world. The button is enabled
            /// only when CanUpgrade is true, but Upgrade still throws if currency falls short.
            /// </summary>
            private void ButtonPressed(UiDataStorageNodeButton uiButton, Button<IdleUpgrade> button)
            {
                gameManager.Upgrade(button.Upgrade, ActiveWorld);
            }

            /// <summary>
            /// Switches to the pressed world and closes the menu.
            /// </summary>
            private void ButtonPressed(UiDataStorageNodeButton uiButton, WorldButton button)
            {
                var world = button.World;
                gameManager.SelectWorld(world);
                PanelData.menuStateSelector.CurrentState = MenuState.None;
            }


            /// <summary>
            /// Closes the menu after the configured delay and buys the ornament when the menu state
            /// change completes; the completion handler removes itself so it runs once.
            /// </summary>
            private void ButtonPressed(UiDataStorageNodeButton uiButton, OrnamentButton button)
            {
                var id = button.Upgrade.Item1;

                void finish(string state)
                {
                    gameManager.UpgradeOrnament(id, ActiveWorld);
                    PanelData.menuStateSelector.stateCompleteAction -= finish;
                }

                PanelData.menuStateSelector.stateCompleteAction += finish;
                DelayedActionBlocked(PanelData.ornamentUpgradeEffectDelay.AssignedValue, () => PanelData.menuStateSelector.CurrentState = MenuState.None);
            }

            /// <summary>
            /// Creates a button for an upgrade in the given list, titles it from localisation,
            /// registers it by type and shows its current level.
            /// </summary>
            private void SetupIdleUpgradeButton(UiDataStorageNodeList list, IdleUpgrade upgrade)
            {
                var name = upgrade.ToString();
                var sprite = PanelData.GetUpgradeSprite(upgrade);

                var button = SetupButton<IdleUpgradeButton, IdleUpgrade>(list, upgrade, name, sprite);
                button.Title.text.Value = LocalisationHelper.FormatLocalisationKey("idle", upgrade.ToString());
                upgradeButtonMap.Add(upgrade, button);

                button.UiButton.pressedAction += () => ButtonPressed(button.UiButton, button);
                button.Update(gameManager.GetUpgradeLevel(upgrade, ActiveWorld));
            }

            /// <summary>
            /// Creates and registers the button for one ornament in one world; buttons for other
            /// worlds exist but are hidden by Update.
            /// </summary>
            private void SetupOrnamentButton(UiDataStorageNodeList list, Tuple<string, int> ornament)
            {
                var id = ornament.Item1;
                var world = ornament.Item2;

                var sprite = PanelData.GetOrnamentSprite(id);

                var button = SetupButton<OrnamentButton, Tuple<string, int>>(list, ornament, id, sprite);
                button.Title.text.Value = LocalisationHelper.FormatLocalisationKey("ornaments", id);
                ornamentButtonMap.Add(gameManager.GetOrnamentTuple(id, world), button);

                button.UiButton.pressedAction += () => ButtonPressed(button.UiButton, button);
                button.Update();
            }

            private WorldButton SetupWorldButton(UiDataStorageNodeList list, int world)
            {
                var worldAsString = world.ToString();
                var sprite = PanelData.GetWorldSprite(world);

                var button = SetupButton<WorldButton, int>(list, world, worldAsString, sprite);
                // World titles are one-based in localisation keys, so world 0 uses "world_1".
                button.Title.text.Value = LocalisationHelper.FormatLocalisationKey("worlds", "world_" + (world + 1));

                button.UiButton.pressedAction += () => ButtonPressed(button.UiButton, button);
                button.Update();
                return button;
            }

            /// <summary>
            /// Clones a list cell for the button, creates the button type by reflection, and sets
            /// its icon when a sprite is assigned. Every button type needs a public constructor
            /// taking the panel, the upgrade value and the cell.
            /// </summary>
            private TButton SetupButton<TButton, TUpgrade>(UiDataStorageNodeList list, TUpgrade upgrade, string id, UiDataStorageNodeSpriteValue sprite)
                where TButton : Button<TUpgrade>
            {
                var cell = Manager.CloneListElement<UiDataStorageNodeCell>(this, list, id, false);
                var image = cell.FindNode(PanelData.menuButtonIcon);

                var button = (TButton)Activator.CreateInstance(typeof(TButton), this, upgrade, cell);

                if(sprite != null && sprite.Assigned == true)
                {
                    image.sprite.Value = sprite.AssignedValue;
                }

                return button;
            }

            /// <summary>
            /// Shared wrapper over one cloned menu cell that finds its UI nodes by the panel's node
            /// references and gives simple setters for them.
            /// </summary>
            private abstract class Button
            {
                public readonly MainMenuPanel Panel;

                public readonly UiDataStorageNodeCell Cell;

                public readonly UiDataStorageNodeButton UiButton;

                public readonly UiDataStorageNodeText Title;

                public readonly UiDataStorageNodeText Subtitle;

                public readonly UiDataStorageNodeNumberText Level;

                public readonly UiDataStorageNodeNumberText Cost;

                public readonly UiDataStorageNodeSelectorIdleUnlock Selector;

                public readonly UiDataStorageNodeNumberText UnlockLevel;

                public readonly UiDataStorageNodeEnable Enable;

                public readonly UiDataStorageNodeParticlePrefab PressEffect;

                public Button(MainMenuPanel panel, UiDataStorageNodeCell cell)
                {
                    var panelData = panel.PanelData;

                    Panel = panel;
                    Cell = cell;
                    UiButton = cell.FindNode(panelData.menuButton);
                    Title = cell.FindNode(panelData.menuButtonTitle);
                    Subtitle = cell.FindNode(panelData.menuButtonSubtitle);
                    Level = cell.FindNode(panelData.menuButtonLevel);
                    Cost = cell.FindNode(panelData.menuButtonCost);
                    Selector = cell.FindNode(panelData.menuButtonSelector);
                    UnlockLevel = cell.FindNode(panelData.menuButtonUnlockLevel);
                    Enable = cell.FindNode(panelData.menuButtonEnable);
                    PressEffect = cell.FindNode(panelData.menuButtonPressEffect);
                    // The press effect is optional; when the cell has one it fires on every press.
                    if (PressEffect != null)
                    {
                        UiButton.pressedAction += PressEffect.Trigger;
                    }
                }

                public int ActiveWorld => Panel.ActiveWorld;

                public string SubtitleString { set => Subtitle.text.Value = value; }

                public void ClearSubtitleString()
                {
                    Subtitle.text.Unset();
                }

                public double CurrentLevel { set => Level.SetNumber(value); }

                public double UpgradeCost { set => Cost.SetNumber(value); }

                /// <summary>
                /// At the top level the cost text bypasses its number formatting.
                /// </summary>
                public bool Maximum { set => Cost.bypassFormatting = value; }

                public bool Visible { set => Enable.enabledSelf.Value = value; }

                public bool Enabled { set => UiButton.pressEnabled.Value = value; }

                protected IdleTemplateGameManager GameManager => Panel.gameManager;
            }

            /// <summary>
            /// Adds the value the button stands for: an upgrade type, an ornament (id, world) pair
            /// or a world index.
            /// </summary>
            private abstract class Button<TUpgrade> : Button
            {
                public readonly TUpgrade Upgrade;

                public Button(MainMenuPanel panel, TUpgrade upgrade, UiDataStorageNodeCell cell) : base (panel, cell)
                {
                    Upgrade = upgrade;
                }
            }

            private class IdleUpgradeButton : Button<IdleUpgrade>
            {
                public IdleUpgradeButton(MainMenuPanel panel, IdleUpgrade upgrade, UiDataStorageNodeCell cell) : base(panel, upgrade, cell)
                {
                }

                /// <summary>
                /// Refreshes the subtitle, level, cost, top-level flag and enabled state from the
                /// manager for the active world. Upgrade buttons are always shown as unlocked.
                /// </summary>
                public void Update(int level)
                {
                    if (GameManager.GetUpgradeSubtitle(Upgrade, out var subtitleString))
                    {
                        SubtitleString = subtitleString;
                    }
                    else
                    {
                        ClearSubtitleString();
                    }

                    CurrentLevel = GameManager.GetUpgradeLevelDisplay(Upgrade, ActiveWorld);
                    UpgradeCost = GameManager.GetUpgradeCost(Upgrade, ActiveWorld);
                    Maximum = GameManager.GetUpgradeLevel(Upgrade, ActiveWorld) == GameManager.GetMaximumUpgradeLevel(Upgrade);
                    Enabled = GameManager.CanUpgrade(Upgrade, ActiveWorld);
                    Selector.CurrentState = UiDataStorageNodeSelectorIdleUnlock.State.Unlocked;
                }
            }

            private class OrnamentButton : Button<Tuple<string, int>>
            {
                public OrnamentButton(MainMenuPanel panel, Tuple<string, int> upgrade, UiDataStorageNodeCell cell) : base(panel, upgrade, cell)
                {
                }

                public string Id => Upgrade.Item1;

                public int World => Upgrade.Item2;

                /// <summary>
                /// Ornament buttons for other worlds are hidden and skip the rest of the refresh.
                /// Unlocked ornaments show cost and buy state; locked ones show the one-based level
                /// that unlocks them.
                /// </summary>
                public void Update()
                {
                    var visible = World == ActiveWorld;

                    Visible = visible;

                    if (visible)
                    {
                        CurrentLevel = GameManager.GetOrnamentLevel(Id, World) + 1;

                        if (GameManager.GetOrnamentUnlocked(Id, World))
                        {
                            UpgradeCost = GameManager.GetOrnamentUpgradeCost(Id, World);
                            Maximum = GameManager.GetOrnamentLevel(Id, ActiveWorld) == GameManager.GetMaximumOrnamentUpgradeLevel(Id, World);
                            Enabled = GameManager.CanUpgradeOrnament(Id, World);
                            Selector.CurrentState = UiDataStorageNodeSelectorIdleUnlock.State.Unlocked;
                        }
                        else
                        {
                            UnlockLevel.SetNumber(GameManager.GetOrnamentUnlockLevel(Id, World) + 1);
                            Selector.CurrentState = UiDataStorageNodeSelectorIdleUnlock.State.Locked;
                        }
                    }
                }
            }

            private class WorldButton : Button<int>
            {
                public WorldButton(MainMenuPanel panel, int upgrade, UiDataStorageNodeCell cell) : base(panel, upgrade, cell)
                {
                }

                public int World => Upgrade;

                /// <summary>
                /// An unlocked world can be pressed unless it is already active; a locked world
                /// shows its one-based unlock level.
                /// </summary>
                public void Update()
                {
                    if (GameManager.GetWorldUnlocked(World))
                    {
                        Selector.CurrentState = UiDataStorageNodeSelectorIdleUnlock.State.Unlocked;
                        UiButton.pressEnabled.Value = ActiveWorld != World;
                    }
                    else
                    {
                        UnlockLevel.SetNumber(GameManager.GetWorldUnlockLevel(World) + 1);
                        Selector.CurrentState = UiDataStorageNodeSelectorIdleUnlock.State.Locked;
                    }
                }
            }
        }

        /// <summary>
        /// Currency earned but not yet collected. Creating one adds its amount to the manager's
        /// reserve; Release moves that amount into Currency. A change can link to an earlier one so
        /// that both are paid together.
        /// </summary>
        public class DeferredCurrencyChange
        {
            private readonly IdleTemplateGameManager Manager;

            private DeferredCurrencyChange Link;

            public double Amount { get; private set; }

            /// <summary>
            /// Sums the amounts along the chain. With a base of 1000 and a linked bonus of 2000 it
            /// returns 3000.
            /// </summary>
            public double LinkedAmount => Link == null ? Amount : Amount + Link.LinkedAmount;

            public DeferredCurrencyChange(IdleTemplateGameManager manager, double amount)
            {
                Manager = manager;
                Amount = amount;
                Manager.DeferredCurrency += Amount;
            }

            /// <summary>
            /// Takes its manager from the linked change and adds only its own amount to the
            /// reserve; the linked amount is already there.
            /// </summary>
            public DeferredCurrencyChange(DeferredCurrencyChange link, double amount)
            {
                Link = link;
                Manager = Link.Manager;
                Amount = amount;
                Manager.DeferredCurrency += Amount;
            }

            /// <summary>
            /// Pays its own amount and then the linked one. Amount is zeroed first, so a second
            /// Release pays nothing.
            /// </summary>
            public void Release()
            {
                Manager.DeferredCurrency -= Amount;
                Manager.Currency += Amount;
                Amount = 0;

                if (Link != null)
                {
                    Link.Release();
                }
            }
        }

        /// <summary>
        /// Nullable so that null means not yet loaded. SelectWorld resets both caches to force a
        /// reload from the new world's keys.
        /// </summary>
        private double? currency = null;

        private double? deferredCurrency = null;

        /// <summary>
        /// Units sold since the last analytics flush; LogAccumulatedProduct sends it as the item id
        /// and resets it.
        /// </summary>
        private int accumulatedProduct;

        protected IdleTemplateGameManager()
        {
        }
    }
}
