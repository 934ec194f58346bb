/*
 * Records a named screenshot tied to a player, with its creation time.
 */
using AldeVel.Models.Base;
using System;

namespace AldeVel.Models
{
    public class Screenshot : Entity
    {
        public Player Player { get; set; }

        public string Name { get; set; }

        public DateTimeOffset CreateDate { get; set; }

        #region constructor

        public Screenshot() : base()
        {
        }

        public Screenshot(int id)
        {
            Id = id;
        }

        #endregion constructor
    }
}
