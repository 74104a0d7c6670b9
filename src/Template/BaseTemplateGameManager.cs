using System;
using DallaVo.AssetManagement;
using DallaVo.Execution;
using DallaVo.Utilities.Adverts;
using Services;
using UnityEngine;

namespace Template
{
    /// <summary>
    /// The game manager's life cycle: at its first frame it loads its scene's assets and sets up
    /// the scene; then it updates while registered for updates, pauses with the application and
    /// shows adverts through the advert network.
    /// </summary>
    public abstract class BaseTemplateGameManager : BaseTemplateManager
    {
        /// <summary>
        /// Why an advert is shown.
        /// </summary>
        public enum AdvertServedReason
        {
            LevelUp,
            Offline,
            Upgrade,
            Ornament,
            Opportunity
        }

        /// <summary>
        /// The wall clock in whole seconds since the Unix epoch.
        /// </summary>
        public static int EpochSeconds => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Raised with CanShowVideoReward when the advert network starts or stops serving.
        /// </summary>
        public event Action<bool> OnVideoRewardAvailable;

        /// <summary>
        /// Whether a rewarded video can be shown now.
        /// </summary>
        public bool CanShowVideoReward => HasAdvert(AdType.RewardedVideo);

        /// <summary>
        /// Whether an advert of the type is allowed and ready.
        /// </summary>
        public bool HasAdvert(AdType adType) => AllowRequestAdvert(adType) && AdvertNetwork.Serving;

        /// <summary>
        /// Shows an interstitial; the action runs when it closes. False when none could be shown.
        /// </summary>
        public bool ShowInterstitial(AdvertServedReason reason, Action closedAction = null)
        {
            if (HasAdvert(AdType.Interstitial) == false)
            {
                return false;
            }
            AdvertNetwork.Show(AdType.Interstitial.ToString(), reason.ToString(), () => closedAction?.Invoke());
            return true;
        }

        /// <summary>
        /// Shows a rewarded video; completeAction runs when it was watched. False when none could
        /// be shown. The network stand-in neither cancels nor fails a video.
        /// </summary>
        public bool ShowVideoReward(AdvertServedReason reason, Action completeAction, Action cancelledAction, Action<string> failedAction, string placement)
        {
            if (CanShowVideoReward == false)
            {
                return false;
            }
            AdvertNetwork.Show(AdType.RewardedVideo.ToString(), placement ?? reason.ToString(), () => completeAction?.Invoke());
            return true;
        }

        /// <summary>
        /// Opens the advert network's privacy consent form.
        /// </summary>
        public void ShowGdprSettings() => AdvertNetwork.ShowConsentForm();

        /// <summary>
        /// Loads the assets of the scene under the handle.
        /// </summary>
        public virtual void OnLoadSceneAssets(AssetManager.IHandle parentHandle)
        {
        }

        /// <summary>
        /// Called every frame while registered for updates; Done ends the updates.
        /// </summary>
        public virtual UpdateState OnUpdate() => UpdateState.Done;

        /// <summary>
        /// The prefix of the keys under which this game manager saves.
        /// </summary>
        protected abstract string GameManagerKey { get; }

        /// <summary>
        /// Whether adverts of the type may be requested.
        /// </summary>
        protected virtual bool AllowRequestAdvert(AdType adType) => true;

        /// <summary>
        /// Called once the scene's assets are loaded.
        /// </summary>
        protected virtual void SetupScene(SceneManager.IScene scene)
        {
            Debug.Log(GameManagerKey + ": scene " + scene.Name + " set up");
        }

        /// <summary>
        /// Makes OnUpdate run in the given phase of every frame.
        /// </summary>
        protected void RegisterForUpdate(UpdateType updateType)
        {
            registeredUpdate = updateType;
        }

        /// <summary>
        /// Called when the application pauses (true) or resumes (false), and as a pause when it quits.
        /// </summary>
        protected virtual void OnPause(bool paused)
        {
        }

        protected override void OnRegister()
        {
            base.OnRegister();
            AdvertNetwork.ServingChanged += OnAdvertServingChanged;
        }

        protected override void OnShutdown()
        {
            AdvertNetwork.ServingChanged -= OnAdvertServingChanged;
            base.OnShutdown();
        }

        protected virtual void Update()
        {
            if (registeredUpdate == UpdateType.Update && OnUpdate() == UpdateState.Done)
            {
                registeredUpdate = null;
            }
        }

        private UpdateType? registeredUpdate;

        private void Start()
        {
            OnLoadSceneAssets(AssetManager.CreateHandle());
            SetupScene(new InitialiserScene(Initialiser.gameObject));
        }

        private void OnApplicationPause(bool paused)
        {
            OnPause(paused);
        }

        /// <summary>
        /// A device pauses an application before it ends it; quitting is taken as that pause, so
        /// the next start measures the time away from here.
        /// </summary>
        private void OnApplicationQuit()
        {
            OnPause(true);
        }

        private void OnAdvertServingChanged(bool serving)
        {
            OnVideoRewardAvailable?.Invoke(CanShowVideoReward);
        }

        /// <summary>
        /// The scene that the initialiser started, named after its object.
        /// </summary>
        private class InitialiserScene : SceneManager.IScene
        {
            private readonly GameObject root;

            public InitialiserScene(GameObject root)
            {
                this.root = root;
            }

            public string Name => root.name;

            public GameObject[] RootObjects => new[] { root };
        }
    }
}
