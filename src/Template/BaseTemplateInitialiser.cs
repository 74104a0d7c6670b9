using System.Collections.Generic;
using UnityEngine;

namespace Template
{
    /// <summary>
    /// The component of the first scene that starts the template: it initialises once, on Awake,
    /// and hands out its managers, one of each type.
    /// </summary>
    public abstract class BaseTemplateInitialiser : MonoBehaviour
    {
        private readonly List<BaseTemplateManager> managers = new List<BaseTemplateManager>();

        /// <summary>
        /// The one manager of type T: the first call creates it on an object of its own and
        /// registers it; it is initialised with the others.
        /// </summary>
        public T AcquireManager<T>() where T : BaseTemplateManager
        {
            var manager = (T)managers.Find(item => item is T);
            if (manager == null)
            {
                manager = new GameObject(typeof(T).Name).AddComponent<T>();
                managers.Add(manager);
                manager.Register(this);
            }
            return manager;
        }

        /// <summary>
        /// Acquire the managers here; they are initialised after it, in the order acquired.
        /// </summary>
        protected virtual void OnInitialise()
        {
        }

        private void Awake()
        {
            OnInitialise();
            // Managers acquired while others initialise join the end of the list and are reached too.
            for (var i = 0; i < managers.Count; i++)
            {
                managers[i].Initialise();
            }
        }
    }
}
