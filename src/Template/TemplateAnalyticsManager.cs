using Services;

namespace Template
{
    /// <summary>
    /// Logs the template's analytics events to the analytics service.
    /// </summary>
    public class TemplateAnalyticsManager : BaseTemplateManager
    {
        /// <summary>
        /// Whether a resource came in (Source) or was spent (Sink).
        /// </summary>
        public enum Flow
        {
            Source,
            Sink
        }

        /// <summary>
        /// An amount of a currency that came in or was spent, by type and id.
        /// </summary>
        public void LogResourceEvent(Flow flow, string type, string id, float amount, string currency) =>
            AnalyticsService.LogEvent("resource", flow, type, id, amount, currency);

        /// <summary>
        /// The idle game's level (zero-based) reached, with its reward.
        /// </summary>
        public void LogIdleLevelUp(int level, double reward) => AnalyticsService.LogEvent("idle_level_up", level, reward);

        /// <summary>
        /// A world became available.
        /// </summary>
        public void LogIdleWorldAvailable(int world) => AnalyticsService.LogEvent("idle_world_available", world);

        /// <summary>
        /// An upgrade or ornament bought: its kind, id, new level and cost.
        /// </summary>
        public void LogIdleUpgrade(string type, string id, int level, double cost) => AnalyticsService.LogEvent("idle_upgrade", type, id, level, cost);

        /// <summary>
        /// A world chosen.
        /// </summary>
        public void LogIdleSelectWorld(int world) => AnalyticsService.LogEvent("idle_select_world", world);
    }
}
