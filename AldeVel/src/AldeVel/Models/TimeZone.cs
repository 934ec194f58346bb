/*
 * Stores a time zone code with its display and standard names. Inside this namespace the name
 * TimeZone refers to this class, not System.TimeZone.
 */
using System;

namespace AldeVel.Models
{
    public class TimeZone : Base.Entity
    {
        public String TimeZoneCode { get; set; }
        public string DisplayName { get; set; }
        public string StandardName { get; set; }

        public TimeZone() : base()
        { 
        }
        public TimeZone(String timeZoneCode, String displayName, String standardName) : base()
        {
            TimeZoneCode = timeZoneCode;
            DisplayName = displayName;
            StandardName = standardName;
        }
    }
}
