using System;
using DallaVo.DataManagement;

namespace Template
{
    /// <summary>
    /// Starts the idle game: reads the balance data, then acquires the idle game manager.
    /// </summary>
    public class IdleTemplateInitialiser : BaseTemplateInitialiser
    {
        /// <summary>
        /// An experiment: the mode that the game runs in.
        /// </summary>
        [Serializable]
        public class Experiment
        {
            public Game.GameIdleTemplateInitialiser.ExperimentMode mode;
        }

        /// <summary>
        /// The experiment that this player is in.
        /// </summary>
        public Experiment CurrentExperiment = new Experiment();

        /// <summary>
        /// The balance data (Data/IdleBalance.json).
        /// </summary>
        public MetaDataStorage MetaDataStorage { get; private set; }

        /// <summary>
        /// The idle game manager, acquired at start-up.
        /// </summary>
        public Game.IdleGameManager GameManager { get; private set; }

        protected override void OnInitialise()
        {
            base.OnInitialise();

            MetaDataStorage = new MetaDataStorage("IdleBalance");
            GameManager = AcquireManager<Game.IdleGameManager>();
        }
    }
}
