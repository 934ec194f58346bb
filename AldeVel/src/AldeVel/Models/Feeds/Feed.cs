/*
 * Holds a feed of entries with its RSS and podcast addresses, update time, settings, data source,
 * logo and type. Every constructor starts Data as an empty list, so code that adds entries never
 * meets a null collection. Id, Name and Description are assigned here but are inherited from
 * GroupResource.
 */
using System;
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Feeds
{
    public class Feed : GroupResource
    {
        public System.Collections.Generic.List<FeedEntry> Data { get; set; }

        public String RssUrl { get; set; }
        public String PodcastUrl { get; set; }

        public DateTimeOffset Updated { get; set; }

        [Updatable]
        public BaseSettings Settings { get; set; }

        public DataSource DataSource { get; set; }
        public Media LogoImage { get; set; }

        public String FeedType { get; set; }
        /// <summary>
        /// Set separately from Data, so it can differ from Data.Count.
        /// </summary>
        public int FeedEntriesCount { get; set; }

        public Feed()
        {
            Data = new List<FeedEntry>();
        }

        public Feed(int id)
        {
            Id = id;
            Data = new List<FeedEntry>();
        }

        public Feed(int id, string name, string description, DateTimeOffset updated, string rssUrl, string podcastUrl)
        {
            Id = id;
            Name = name;
            Description = description;
            Updated = updated;
            Data = new List<FeedEntry>();

            RssUrl = rssUrl;
            PodcastUrl = podcastUrl;
        }
    }
}
