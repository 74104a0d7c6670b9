/*
 * Subclasses IdleTemplateInitialiser and adds only an ExperimentMode enum with the single value
 * None.
 */
using Template;

namespace Game
{
    public class GameIdleTemplateInitialiser : IdleTemplateInitialiser
    {
        public enum ExperimentMode
        {
            None
        }
    }
}
