/*
 * A feed item as a Resource: status, a schedule flag, the parent feed, a date, optional start and
 * end times, attached media and private labels. Every constructor creates an empty PrivateLabels
 * list, so the list is non-null after construction.
 */
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using System;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Feeds
{
    public class FeedEntry : Resource, ILabelResource
    {
        public FeedEntryStatus Status { get; set; }

        public bool Schedule { get; set; }

        public Feed Feed { get; set; }

        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// Null unless set later; only the full constructor fills it.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; }

        public DateTimeOffset? EndTime { get; set; }

        public Media Media { get; set; }

        public List<string> PrivateLabels { get; set; }

        public FeedEntry()
        {
            PrivateLabels = new List<string>();
        }

        public FeedEntry(int id)
        {
            Id = id;
            PrivateLabels = new List<string>();
        }

        /// <summary>
        /// Takes non-nullable start and end values, so entries built here always have both times
        /// set.
        /// </summary>
        public FeedEntry(int id, string name, string description, DateTimeOffset date, DateTimeOffset startTime,
            DateTimeOffset endTime, FeedEntryStatus status, bool schedule)
        {
            Id = id;
            Name = name;
            Description = description;
            Date = date;
            StartTime = startTime;
            EndTime = endTime;
            Status = status;
            Schedule = schedule;
            PrivateLabels = new List<string>();
        }
    }
}
