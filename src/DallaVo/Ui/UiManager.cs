namespace DallaVo.Ui
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using DallaVo.AssetManagement;
    using DallaVo.Execution;
    using UnityEngine;

    /// <summary>
    /// Loads UI scenes into panels, runs the panels' delayed actions and clones list cells.
    /// </summary>
    public class UiManager : MonoBehaviour
    {
        #region public
        /// <summary>
        /// A loaded UI: the scene and its data storage.
        /// </summary>
        public abstract class Panel
        {
            protected Panel(SceneManager.IScene scene, UiDataStorage data)
            {
                this.data = data;
                this.Manager = data.Manager;
            }

            /// <summary>The manager that loaded the panel.</summary>
            public UiManager Manager { get; }

            /// <summary>
            /// The panel's data storage as its own type.
            /// </summary>
            protected T GetPanelData<T>() where T : UiDataStorage
            {
                return (T)this.data;
            }

            /// <summary>
            /// Runs the action after the delay in game seconds; buttons cannot be pressed
            /// meanwhile.
            /// </summary>
            protected void DelayedActionBlocked(float delay, Action action)
            {
                this.Manager.delayedActions.Add(new DelayedAction { delay = delay, action = action });
            }

            private readonly UiDataStorage data;
        }

        /// <summary>The game seconds of this frame.</summary>
        public float DeltaTime => Time.deltaTime;

        /// <summary>Whether a blocked delayed action is waiting.</summary>
        public bool Blocked => this.delayedActions.Count > 0;

        /// <summary>
        /// Loads the UI scene, makes the panel from it (through its constructor taking the scene
        /// and the storage) and completes the operation with the panel.
        /// </summary>
        public void Load<TPanel>(string sceneName, DefaultAsynchronousOperation<TPanel> operation, AssetManager.IHandle parentHandle)
            where TPanel : Panel
        {
            var scene = SceneManager.Load(sceneName);
            UiDataStorage data = null;
            foreach (var root in scene.RootObjects)
            {
                data = data ?? root.GetComponentInChildren<UiDataStorage>();
            }

            var panel = (TPanel)Activator.CreateInstance(typeof(TPanel), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { scene, data }, null);
            operation.Complete(panel);
        }

        /// <summary>
        /// Adds a copy of the list's cell template under the id, at the end of the list or, with
        /// insertFirst, at its start.
        /// </summary>
        public T CloneListElement<T>(Panel panel, UiDataStorageNodeList list, string id, bool insertFirst) where T : UiDataStorageNodeCell
        {
            var cell = (T)list.cell.Copy(this);
            cell.id = id;
            list.cells.Insert(insertFirst ? 0 : list.cells.Count, cell);

            return cell;
        }
        #endregion
        #region private
        private class DelayedAction
        {
            public float delay;

            public Action action;
        }

        private readonly List<DelayedAction> delayedActions = new List<DelayedAction>();

        private void Update()
        {
            foreach (var delayed in this.delayedActions.ToArray())
            {
                delayed.delay -= this.DeltaTime;
                if (delayed.delay <= 0)
                {
                    this.delayedActions.Remove(delayed);
                    delayed.action();
                }
            }
        }
        #endregion
    }
}
