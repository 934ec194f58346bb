/*
 * Contract for a player object: a string Identifier and an int Id, Start and Stop, a settable
 * LastSeen time, an IsActive method, event intake and a package returned as a Stream.
 */
namespace Valvavel.Contracts.Server
{
    using AldeVel.Models.Events;
    using System;
    using System.IO;

    public interface IPlayer
    {
        string Identifier { get; }

        int Id { get; }

        void Start();

        void Stop(bool cleanup);

        DateTime LastSeen { get; set; }

        void AddNewEvent(PlayerEvent playerEvent);

        bool IsActive();

        Stream GetPlayerPackage();

        void CheckPlaylistReady();
    }
}
