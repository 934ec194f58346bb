/*
 * Describes one service software version with its version text, an active flag and the media
 * attached to it.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using System;
using Entity = AldeVel.Models.Base.Entity;

namespace AldeVel.Models
{
    public class ServiceVersion : AldeVel.Models.Base.Resource
    {
        public bool IsActive { get; set; }

        public ServiceVersion() : base()
        {
           
        }
        public string Version { get; set; }
        public Media Media { get; set; }
    }
}
