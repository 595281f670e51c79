using BepInEx.Logging;

namespace Ragnaroll.Core
{
    /// <summary>Façade minimale autour du logger du plugin (journal BepInEx).</summary>
    internal static class Log
    {
        private static ManualLogSource _source;

        internal static void Init(ManualLogSource source) => _source = source;

        /// <summary>
        /// Before Init, messages are dropped silently.
        /// </summary>
        internal static void Info(object message) => _source?.LogInfo(message);
        internal static void Warning(object message) => _source?.LogWarning(message);
        internal static void Error(object message) => _source?.LogError(message);

        /// <summary>Suivi réservé au diagnostic ; silencieux sans l’option correspondante.</summary>
        internal static void Debug(object message)
        {
            // Only an explicit false mutes debug output. With no config entry, messages still go
            // through.
            if (ModConfig.VerboseLogging is { Value: false }) return;
            _source?.LogInfo(message);
        }
    }
}
