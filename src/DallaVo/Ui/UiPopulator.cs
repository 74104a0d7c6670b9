namespace DallaVo.Ui
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using DallaVo.Data;
    using UnityEngine;

    /// <summary>
    /// Shows a data node on its object. It sets up when enabled with its node present, refreshes
    /// whenever an observed value changes and shuts down when disabled.
    /// </summary>
    public abstract class UiPopulator : MonoBehaviour
    {
        #region public
        /// <summary>The node shown.</summary>
        public abstract UiDataStorageNode Node { get; }

        /// <summary>
        /// Takes the node to show.
        /// </summary>
        public abstract void Register(UiDataStorageNode node);
        #endregion
        #region private
        private bool isSetup;

        /// <summary>
        /// Whether the populator observes every stored value of its node; a populator that
        /// watches only chosen values turns this off and registers them itself.
        /// </summary>
        protected virtual bool useObservers => true;

        /// <summary>
        /// Prepares to show the node; false when there is nothing to show.
        /// </summary>
        protected abstract bool Setup();

        /// <summary>
        /// Undoes the setup.
        /// </summary>
        protected virtual void Shutdown()
        {
        }

        /// <summary>
        /// Brings the object in line with the data.
        /// </summary>
        protected abstract void Refresh();

        /// <summary>
        /// Starts observing; with <see cref="useObservers"/>, every stored value of the node.
        /// </summary>
        protected virtual void RegisterObservers()
        {
            foreach (var value in this.NodeValues())
            {
                this.RegisterForObservation(value);
            }
        }

        /// <summary>
        /// Stops observing what <see cref="RegisterObservers"/> observed.
        /// </summary>
        protected virtual void UnregisterObservers()
        {
            foreach (var value in this.NodeValues())
            {
                this.UnregisterForObservation(value);
            }
        }

        /// <summary>
        /// Refreshes whenever the value changes.
        /// </summary>
        protected void RegisterForObservation(IObservedValue value)
        {
            value.Changed += this.Refresh;
        }

        /// <summary>
        /// Stops refreshing when the value changes.
        /// </summary>
        protected void UnregisterForObservation(IObservedValue value)
        {
            value.Changed -= this.Refresh;
        }

        protected virtual void OnEnable()
        {
            if (this.Node != null && this.Setup())
            {
                this.isSetup = true;
                this.RegisterObservers();
                this.Refresh();
            }
        }

        protected virtual void OnDisable()
        {
            if (this.isSetup)
            {
                this.isSetup = false;
                this.UnregisterObservers();
                this.Shutdown();
            }
        }

        private IEnumerable<IObservedValue> NodeValues()
        {
            if (!this.useObservers)
            {
                return Enumerable.Empty<IObservedValue>();
            }

            return this.Node.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Select(field => field.GetValue(this.Node))
                .OfType<IObservedValue>();
        }
        #endregion
    }
}
