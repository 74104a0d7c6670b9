using DallaVo.Ui;
using UnityEngine;

namespace Template
{
    /// <summary>
    /// A game manager with a UI and analytics: it acquires the analytics manager and creates the
    /// UI manager that loads its UI scenes.
    /// </summary>
    public abstract class BasicTemplateGameManager : BaseTemplateGameManager
    {
        /// <summary>
        /// Loads the UI scenes into panels.
        /// </summary>
        protected UiManager UiManager { get; private set; }

        /// <summary>
        /// Logs the game's analytics events.
        /// </summary>
        protected TemplateAnalyticsManager AnalyticsManager { get; private set; }

        protected override void OnRegister()
        {
            base.OnRegister();
            AnalyticsManager = Initialiser.AcquireManager<TemplateAnalyticsManager>();
        }

        protected override void OnInitialise()
        {
            base.OnInitialise();
            UiManager = new GameObject("UiManager").AddComponent<UiManager>();
        }
    }
}
