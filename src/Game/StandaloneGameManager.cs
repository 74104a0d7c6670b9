using Template;

namespace Game
{
    /// <summary>
    /// The plainest game manager: the template's life cycle with nothing of its own.
    /// </summary>
    public sealed class StandaloneGameManager : BaseTemplateGameManager
    {
        protected override string GameManagerKey => "StandaloneGameManager";
    }
}
