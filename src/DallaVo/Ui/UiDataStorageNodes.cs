namespace DallaVo.Ui
{
    using System;
    using System.Globalization;
    using DallaVo.Data;
    using UnityEngine;

    /// <summary>
    /// A button: its action runs when it is pressed while press is enabled.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeButton : UiDataStorageNode
    {
        /// <summary>Runs on each press.</summary>
        public Action pressedAction;

        /// <summary>Whether the button can be pressed.</summary>
        public DataValue<bool> pressEnabled = new DataValue<bool>(true);

        /// <summary>
        /// Presses the button: its action runs when press is enabled and no blocked delayed
        /// action is waiting on the manager.
        /// </summary>
        public void Press()
        {
            if (this.pressEnabled.Value && !this.Manager.Blocked)
            {
                this.pressedAction?.Invoke();
            }
        }
    }

    /// <summary>
    /// A text.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeText : UiDataStorageNode
    {
        /// <summary>The text shown.</summary>
        public DataValue<string> text = new DataValue<string>();
    }

    /// <summary>
    /// A string that replaces the one the view holds.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeStringOverride : UiDataStorageNode
    {
        /// <summary>The replacing string.</summary>
        public DataValue<string> text = new DataValue<string>();

        /// <summary>
        /// Replaces the view's string.
        /// </summary>
        public void Override(string value)
        {
            this.text.Value = value;
        }
    }

    /// <summary>
    /// A number shown as text; it can count from one value to another with its animation.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeNumberText : UiDataStorageNode
    {
        #region public
        /// <summary>Shows the number as it is, without digit grouping.</summary>
        public bool bypassFormatting;

        /// <summary>Drives the count from the first count value to the second.</summary>
        public UiDataStorageNodeAnimate animateCountDataStorage = new UiDataStorageNodeAnimate();

        /// <summary>
        /// The number, counted from the first value to the second as the animation runs.
        /// </summary>
        public double RawCurrentValue => this.countFrom + (this.countTo - this.countFrom) * this.animateCountDataStorage.Progress;

        /// <summary>The number as the text shows it.</summary>
        public string Text => this.bypassFormatting
            ? this.RawCurrentValue.ToString(CultureInfo.InvariantCulture)
            : this.RawCurrentValue.ToString("#,0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Shows the number at once.
        /// </summary>
        public void SetNumber(double number)
        {
            this.SetCountValues(number, number);
        }

        /// <summary>
        /// Sets the values that the count runs between.
        /// </summary>
        public void SetCountValues(double from, double to)
        {
            this.countFrom = from;
            this.countTo = to;
        }

        #endregion
        #region private
        [SerializeField]
        private double countFrom;

        [SerializeField]
        private double countTo;
        #endregion
    }

    /// <summary>
    /// An animation run by state: at its start, playing forward or backward, or at its end.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeAnimate : UiDataStorageNode
    {
        #region public
        /// <summary>
        /// The animation's states.
        /// </summary>
        public enum State
        {
            Start,
            Forward,
            Backward,
            End
        }

        /// <summary>Game seconds from start to end.</summary>
        public float duration = 0.5f;

        /// <summary>
        /// The state; playing forward or backward runs from the moment it is set.
        /// </summary>
        public State AnimateState
        {
            get => this.state;
            set
            {
                this.state = value;
                this.stateTime = Time.time;
            }
        }

        /// <summary>
        /// How far the animation is, 0 at its start to 1 at its end.
        /// </summary>
        public float Progress
        {
            get
            {
                var played = this.duration > 0 ? Mathf.Clamp01((Time.time - this.stateTime) / this.duration) : 1;
                switch (this.state)
                {
                    case State.Forward:
                        return played;
                    case State.Backward:
                        return 1 - played;
                    case State.End:
                        return 1;
                    default:
                        return 0;
                }
            }
        }

        #endregion
        #region private
        [SerializeField]
        private State state;

        [NonSerialized]
        private float stateTime;
        #endregion
    }

    /// <summary>
    /// A progress bar.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeProgress : UiDataStorageNode
    {
        /// <summary>The progress, 0 to 1.</summary>
        public DataValue<float> progressValue = new DataValue<float>();

        /// <summary>The progress, 0 to 1.</summary>
        public float Progress
        {
            get => this.progressValue.Value;
            set => this.progressValue.Value = value;
        }
    }

    /// <summary>
    /// A layout element that expands and contracts.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeResizableLayoutElement : UiDataStorageNode
    {
        /// <summary>Whether the element is expanded.</summary>
        public DataValue<bool> expanded = new DataValue<bool>();
    }

    /// <summary>
    /// A particle effect that plays each time it is triggered.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeParticlePrefab : UiDataStorageNode
    {
        /// <summary>How many times the effect was triggered.</summary>
        public DataValue<int> triggered = new DataValue<int>();

        /// <summary>
        /// Plays the effect once more.
        /// </summary>
        public void Trigger()
        {
            this.triggered.Value = this.triggered.Value + 1;
        }
    }

    /// <summary>
    /// A value set in the inspector.
    /// </summary>
    [Serializable]
    public abstract class UiDataStorageNodeValue<T> : UiDataStorageNode
    {
        /// <summary>The value.</summary>
        public DataValue<T> value = new DataValue<T>();

        /// <summary>Whether a value was assigned.</summary>
        public bool Assigned => this.value.Assigned;

        /// <summary>The value assigned, or the type's default.</summary>
        public T AssignedValue => this.value.Value;
    }

    /// <summary>
    /// A number set in the inspector.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeFloatValue : UiDataStorageNodeValue<float>
    {
    }

    /// <summary>
    /// A sprite set in the inspector.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeSpriteValue : UiDataStorageNodeValue<Sprite>
    {
    }

    /// <summary>
    /// An image.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeImage : UiDataStorageNode
    {
        /// <summary>The sprite shown.</summary>
        public DataValue<Sprite> sprite = new DataValue<Sprite>();
    }

    /// <summary>
    /// Shows or hides its object.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeEnable : UiDataStorageNode
    {
        /// <summary>Whether the object itself is active.</summary>
        public DataValue<bool> enabledSelf = new DataValue<bool>();
    }

    /// <summary>
    /// A countdown to a moment.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeTimer : UiDataStorageNode
    {
        /// <summary>The end, in seconds since the Unix epoch.</summary>
        public DataValue<long> endTime = new DataValue<long>();

        /// <summary>The end, in seconds since the Unix epoch.</summary>
        public long EndTime
        {
            get => this.endTime.Value;
            set => this.endTime.Value = value;
        }
    }

    /// <summary>
    /// A length of time.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeDuration : UiDataStorageNode
    {
        /// <summary>The length in seconds.</summary>
        public DataValue<float> duration = new DataValue<float>();

        /// <summary>The length in seconds.</summary>
        public float Duration
        {
            get => this.duration.Value;
            set => this.duration.Value = value;
        }
    }

    /// <summary>
    /// A prefab to show.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodePrefab : UiDataStorageNode
    {
        /// <summary>The prefab.</summary>
        public DataValue<GameObject> prefab = new DataValue<GameObject>();
    }
}
