/*
 * Describes the activation flags and timing intervals a plugin configuration exposes, with Save to
 * persist them; IInputPlugin.GetConfig returns it.
 */
using System;

namespace Valvavel.Server.Configuration
{
    public interface IPluginBaseConfiguration
    {
        bool AutoActivateScreens { get; set; }
        TimeSpan CheckEventsInterval { get; set; }
        TimeSpan DurationBeforeStopCheckingEvents { get; set; }
        TimeSpan DurationBeforeTriggerOffline { get; set; }
        bool IsActive { get; set; }
        TimeSpan RetryOnErrorInterval { get; set; }
        TimeSpan WaitForReadyPlaylistTimeout { get; set; }
        void Save();
    }
}
