/*
 * Subclasses TemplateInitialiser and adds only an ExperimentMode enum with the single value None.
 */
using Template;

namespace Game
{
    public class GameTemplateInitialiser : TemplateInitialiser
    {
        public enum ExperimentMode
        {
            None
        }
    }
}
