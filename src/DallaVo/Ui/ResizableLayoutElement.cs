namespace DallaVo.Ui
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Grows its object's layout element to the expanded height, or shrinks it to nothing, over
    /// time by the delta time it is given.
    /// </summary>
    public class ResizableLayoutElement : MonoBehaviour
    {
        #region public
        /// <summary>The preferred height when expanded.</summary>
        public float expandedHeight = 100;

        /// <summary>Game seconds for a full expand or contract.</summary>
        public float duration = 0.25f;

        /// <summary>Whether the element is expanded or expanding.</summary>
        public bool Expanded => this.expanded;

        /// <summary>
        /// Starts growing to the expanded height.
        /// </summary>
        public void Expand()
        {
            this.expanded = true;
        }

        /// <summary>
        /// Starts shrinking to nothing.
        /// </summary>
        public void Contract()
        {
            this.expanded = false;
        }

        /// <summary>
        /// Sets where the frame's delta time comes from; null for the engine's.
        /// </summary>
        public void SetDeltaTimeFunction(Func<float> deltaTimeFunction)
        {
            this.deltaTimeFunction = deltaTimeFunction;
        }
        #endregion
        #region private
        [SerializeField]
        private bool expanded;

        private Func<float> deltaTimeFunction;

        private LayoutElement layoutElement;

        private void Awake()
        {
            this.layoutElement = this.GetComponent<LayoutElement>();
        }

        private void Update()
        {
            var deltaTime = this.deltaTimeFunction != null ? this.deltaTimeFunction() : Time.deltaTime;
            var target = this.expanded ? this.expandedHeight : 0;
            var step = this.expandedHeight * deltaTime / this.duration;
            this.layoutElement.preferredHeight = Mathf.MoveTowards(this.layoutElement.preferredHeight, target, step);
        }
        #endregion
    }
}
