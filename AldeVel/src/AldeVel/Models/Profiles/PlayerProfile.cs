/*
 * Binds a set of players to a profile that carries shared settings, with the common fields coming
 * from BaseProfile.
 */
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;

namespace AldeVel.Models.Profiles
{
    public class PlayerProfile : BaseProfile
    {
        #region Properties

        public List<Player> Players { get; set; }


        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty Players list, so callers can add players without a null check.
        /// </summary>
        public PlayerProfile()
            : base()
        {
            Players = new List<Player>();
        }

        /// <summary>
        /// Stores the caller's list reference as it is, so a null Players argument leaves the
        /// property null.
        /// </summary>
        public PlayerProfile(Int32 id, String name, String Description, Base.ResourceTypes ItemType, List<Player> Players, bool Default, BaseSettings settings)
            : base(id, name, Description, ItemType, Default, settings)
        {
            this.Players = Players;
        }

        #endregion
    }
}
