/*
 * Defines a tag filter as three expression strings, for and, or and not. The filter also holds
 * bookings and groups inherited from GroupResource.
 */
using AldeVel.Models.Base;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class TagFilter : GroupResource
    {

        public List<Booking> Bookings { get; set; }
        public string FilterAnd { get; set; }

        public TagFilter() : base()
        {
            Groups = new List<Group>(); 
        }
        /// <summary>
        /// The and, or and not arguments fill FilterAnd, FilterOr and FilterNot. Both constructors
        /// create Groups, but Bookings stays null.
        /// </summary>
        public TagFilter(string and, string or, string not) : base() 
        { 
            FilterAnd = and;
            FilterOr = or;
            FilterNot = not;
            Groups = new List<Group>(); 
        }

        public string FilterOr { get; set; }
        public string FilterNot { get; set; }
    }
}
