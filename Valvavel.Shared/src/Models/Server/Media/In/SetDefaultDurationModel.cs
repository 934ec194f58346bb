using System;

namespace Valvavel.Shared.Models.Server.Media.In
{
    /// <summary>
    /// Set the default duration of media item
    /// VERB: POST
    /// ROUTE: /api/media/{:identifier}/durations
    /// </summary>
    public class SetDefaultDurationModel
    {
        /// <summary>
        /// TimeSpan is serialized as "hh:mm:ss" text by Json.NET, for example 00:00:10 for ten
        /// seconds.
        /// </summary>
        public TimeSpan Duration { get; set; }
    }
}
