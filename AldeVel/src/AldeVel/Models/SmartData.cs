/*
 * Holds a raw JSON string as a Patchable entity field. Nothing here parses or checks the string.
 */
using System;
using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class SmartData : Entity
    {
        [Patchable]
        public String JsonData { get; set; }

        public SmartData()
        { }

        public SmartData(String json)
        {
            JsonData = json;
        }
    }
}
