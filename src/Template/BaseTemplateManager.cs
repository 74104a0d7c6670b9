using UnityEngine;

namespace Template
{
    /// <summary>
    /// A manager of the template: created and registered by the initialiser's AcquireManager, then
    /// initialised; shut down when it is destroyed.
    /// </summary>
    public abstract class BaseTemplateManager : MonoBehaviour
    {
        /// <summary>
        /// The initialiser that registered this manager.
        /// </summary>
        public BaseTemplateInitialiser Initialiser { get; private set; }

        internal void Register(BaseTemplateInitialiser initialiser)
        {
            Initialiser = initialiser;
            OnRegister();
        }

        internal void Initialise()
        {
            OnInitialise();
        }

        /// <summary>
        /// Called once the manager is registered: acquire and subscribe to other managers here.
        /// </summary>
        protected virtual void OnRegister()
        {
        }

        /// <summary>
        /// Called after every manager acquired so far has registered.
        /// </summary>
        protected virtual void OnInitialise()
        {
        }

        /// <summary>
        /// Called when the manager is destroyed.
        /// </summary>
        protected virtual void OnShutdown()
        {
        }

        private void OnDestroy()
        {
            OnShutdown();
        }
    }
}
