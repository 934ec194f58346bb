/*
 * Handles second-generation packages described by settings.xml; most methods read the settings
 * document passed in, so it must not be null. No sxml file is needed: PrepareForStartup does
 * nothing. Feeds, duration, tags and the preview and preload switches all come from settings
 * nodes.
 */
using Valvavel.Utils.Zwf.Feed;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Valvavel.Utils.Zwf
{
    public class Zwf2Handler : ZwfBaseHandler
    {
        public Zwf2Handler(DirectoryInfo tempDir, XmlDocument settingsDocument) : base(tempDir, settingsDocument)
        {
        }


        /// <summary>
        /// Without a publisher edit node this returns null, which ApplyDefaultSettings reports as
        /// not editable. When the named file is missing, the first *.swf in the folder is used
        /// instead; if there is none, the missing path is returned.
        /// </summary>
        public override FileInfo GetEditFile()
        {
            FileInfo editFile = null;
            XmlNode xmlNode = SettingsDocument.SelectSingleNode("content/publisher/edit");
            if (xmlNode != null)
            {
                editFile = new FileInfo(Path.Combine(TempDir.FullName, xmlNode.InnerXml));
            }
            if (editFile != null && !editFile.Exists)
            {
                FileInfo[] f = TempDir.GetFiles("*.swf");
                foreach (var d in f)
                {
                    editFile = d;
                    break;
                }
            }

            return editFile;
        }


        /// <summary>
        /// The node holds milliseconds, so "5000" gives 5 seconds; a missing node or unparsable
        /// text keeps five minutes.
        /// </summary>
        public override TimeSpan GetDefaultDuration(FileInfo sxmlFile)
        {
            TimeSpan defaultSlideLength = new TimeSpan(0, 5, 0);

            XmlNode n = SettingsDocument.SelectSingleNode("content/time/duration");
            if (n != null)
            {
                long tmp = 0;
                if (!long.TryParse(n.InnerText, out tmp))
                {
                    log.Warn("Failed to parse time from zwf-node");
                    return defaultSlideLength;
                }
                defaultSlideLength = new TimeSpan(tmp * 10 * 1000);
            }
            else
            {
                log.Warn("Failed to find the node content/time/duration");
            }

            return defaultSlideLength;
        }

        public override string GetDefaultTags()
        {
            string defaultTags = null;
            XmlNode n = SettingsDocument.SelectSingleNode("content/properties/tags");
            if (n != null)
            {
                defaultTags = n.InnerText;
            }
            else
            {
                log.Debug("Failed to find the node content/properties/tags");
            }

            return defaultTags;
        }

        /// <summary>
        /// False unless the node text parses as true.
        /// </summary>
        public override bool IsUserEditableTime()
        {

            XmlNode n = SettingsDocument.SelectSingleNode("content/time/userEditableTime");
            if (n != null)
            {
                bool tmp = false;
                bool.TryParse(n.InnerText, out tmp);
                return tmp;
            }

            return false;
        }

        public override void PrepareForStartup(FileInfo sxmlFile)
        {
            // do nothing - no edit flash nor distribution xml file
        }

        /// <summary>
        /// Feeds come from content/feeds/feed only; there is no podcast list and no refresh
        /// interval here.
        /// </summary>
        public override List<IZwfFeed> GetFeeds(FileInfo sxmlFile)
        {
            var list = new List<IZwfFeed>();

            XmlNodeList feedNodes = SettingsDocument.SelectNodes("content/feeds/feed");
            foreach (XmlNode xn in feedNodes)
            {
                list.Add(new ZwfFeed(xn.Attributes["name"].Value, xn.InnerText, xn.Attributes["filename"].Value));
            }

            return list;
        }

        /// <summary>
        /// Preview defaults to on when the node or its enabled attribute is absent, but unparsable
        /// text counts as off.
        /// </summary>
        public override bool IsPreviewEnabled()
        {
            XmlNode n = SettingsDocument.SelectSingleNode("content/publisher/preview");
            if (n != null && n.Attributes["enabled"] != null)
            {
                bool enabled = false;
                bool.TryParse(n.Attributes["enabled"].Value, out enabled);
                return enabled;
            }

            return true;
        }

        /// <summary>
        /// Preload defaults to off when the node or attribute is absent or the text does not parse.
        /// </summary>
        public override bool IsPreloadEnabled()
        {
            XmlNode n = SettingsDocument.SelectSingleNode("content/player/preload");
            if (n != null && n.Attributes["enabled"] != null)
            {
                bool enabled = false;
                bool.TryParse(n.Attributes["enabled"].Value, out enabled);
                return enabled;
            }

            return false;
        }

        /// <summary>
        /// Returns "2.0" even when the version attribute is, say, "2.3".
        /// </summary>
        public override string Version()
        {
            return "2.0";
        }

        public override void ApplyDefaultSettings(FileInfo sxmlFile, BaseSettings settings)
        {
            settings.SetValue("Editable", (GetEditFile() != null).ToString());
            settings.SetValue("HasFeeds", (GetFeeds(sxmlFile).Count > 0).ToString());
        }
    }
}
