/*
 * Serves a widget package unpacked into a folder. It reads settings.xml, through the base class,
 * for the startup, edit and template pages, the duration, tags and feeds. It also fills "$$key$$"
 * placeholders from a key/value store. The store is loaded from smartdata.txt in the constructor
 * and changed by AddSmartValue, which rewrites that file, or by AddDefaultValue, which stays in
 * memory. The values are applied both to feed URLs and to page text. BuildPlayFile and
 * BuildEditingFile read a template or edit page, substitute the values and write the result over
 * the startup page, so values must be added before those calls.
 */
using log4net;
using Valvavel.Utils.Zwf.Feed;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Valvavel.Utils.Zwf
{
    public class WgtHandler : ZwfBaseHandler, IWgtHandler
    {
        #region Fields
        /// <summary>
        /// Placeholder values keyed by name without the $$ markers; a key "city" fills every
        /// "$$city$$" in page text and feed URLs.
        /// </summary>
        private Dictionary<string,string> SmartValues = new Dictionary<string, string>();
        #endregion

        #region Constructors
        public WgtHandler(DirectoryInfo tempDir) : base(tempDir)
        {
            // Reloads values saved by AddSmartValue, so substitutions carry over to a new handler
            // on the same folder.
            FileInfo f = new FileInfo(Path.Combine(TempDir.FullName, "smartdata.txt"));
            if (f.Exists)
            {
                string[] fileLines = File.ReadAllLines(f.FullName);
                // Each line splits at its first '=' only, so values may hold '=': "q=a=b" gives
                // key "q" and value "a=b", and "q=" gives value "" because the empty part is
                // dropped.
                SmartValues = fileLines.Select(l => l.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)).Distinct().ToDictionary(a => a[0], a => (a.Length > 1 ? a[1] : ""));
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Resolves the player page: index.html unless content/player/startup names another file.
        /// With fallback off, the path is returned whether or not the file exists, which lets
        /// AddSmartDataToFile use it as a write target. With fallback on and the file missing, the
        /// publisher templateFile is tried, then the first *.html in the folder in file-system
        /// listing order. If none of these exists, the missing path is returned.
        /// </summary>
        public FileInfo GetStartupFile(bool fallback)
        {
            FileInfo startFile = new FileInfo(Path.Combine(TempDir.FullName, "index.html"));
            XmlNode xmlNode = null;
            if (SettingsDocument != null)
            {
                xmlNode = SettingsDocument.SelectSingleNode("content/player/startup");
            }
            if (xmlNode != null)
            {
                startFile = GetPackageFile(xmlNode.InnerXml);
            }

            if (fallback && !startFile.Exists)
            {
                if (SettingsDocument != null)
                {
                    xmlNode = SettingsDocument.SelectSingleNode("content/publisher/edit");
                    if (xmlNode != null && xmlNode.Attributes["templateFile"] != null)
                    {
                        FileInfo editFile = GetPackageFile(xmlNode.Attributes["templateFile"].Value);
                        if (editFile.Exists)
                        {
                            return editFile;
                        }
                    }
                }

                FileInfo[] filePath = TempDir.GetFiles("*.html");
                foreach (var file in filePath)
                {
                    startFile = file;
                    break;
                }
            }


            return startFile;
        }

        /// <summary>
        /// Turns the fallback search on for callers of the base signature.
        /// </summary>
        public override FileInfo GetStartupFile()
        {
            return GetStartupFile(true);
        }

        /// <summary>
        /// Uses edit.html unless content/publisher/edit names another file. Throws
        /// NotSupportedException rather than returning null when the file is missing, and
        /// ApplyDefaultSettings relies on this to set Editable.
        /// </summary>
        public override FileInfo GetEditFile()
        {
            FileInfo editFile = new FileInfo(Path.Combine(TempDir.FullName, "edit.html"));
            XmlNode xmlNode = null;
            if (SettingsDocument != null)
            {
                xmlNode = SettingsDocument.SelectSingleNode("content/publisher/edit");
            }
            if (xmlNode != null)
            {
                editFile = GetPackageFile(xmlNode.InnerXml);
            }



            if (!editFile.Exists)
            {
                throw new NotSupportedException("Could not find any edit file in this widget");
            }
            return editFile;
        }

        /// <summary>
        /// Template that BuildPlayFile fills in: the templateFile attribute of the publisher edit
        /// node, else edit.html. Existence is not checked here, so a missing file fails later in
        /// File.ReadAllText.
        /// </summary>
        public FileInfo GetReplaceFile()
        {
            FileInfo replaceFile = new FileInfo(Path.Combine(TempDir.FullName, "edit.html"));
            XmlNode xmlNode = null;
            if (SettingsDocument != null)
            {
                xmlNode = SettingsDocument.SelectSingleNode("content/publisher/edit");
            }
            if (xmlNode != null && xmlNode.Attributes["templateFile"] != null)
            {
                replaceFile = GetPackageFile(xmlNode.Attributes["templateFile"].Value);
            }

            return replaceFile;
        }

        /// <summary>
        /// Maps a package-relative path to a file and rejects paths that resolve outside the
        /// folder; for example, "../x.html" throws InvalidDataException.
        /// </summary>
        private FileInfo GetPackageFile(string relativePath)
        {
            string basePath = Path.GetFullPath(TempDir.FullName);
            // The trailing separator keeps the prefix test from matching a sibling folder such as
            // "w2" when the base is "w".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Widget file path is outside the widget folder: " + relativePath);
            }
            return new FileInfo(fullPath);
        }

        /// <summary>
        /// The duration node holds milliseconds: a tick is 100 ns, so tmp * 10 * 1000 turns "30000"
        /// into 30 seconds. A missing settings document or node gives five minutes, as does
        /// unparsable text. The sxml file is not used.
        /// </summary>
        public override TimeSpan GetDefaultDuration(FileInfo sxmlFile)
        {
            TimeSpan defaultSlideLength = new TimeSpan(0, 5, 0);

            if (SettingsDocument != null)
            {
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
            }
            return defaultSlideLength;
        }

        /// <summary>
        /// Returns null when there is no settings document or tags node, and the raw node text
        /// otherwise.
        /// </summary>
        public override string GetDefaultTags()
        {
            string defaultTags = null;
            if (SettingsDocument != null)
            {
                XmlNode n = SettingsDocument.SelectSingleNode("content/properties/tags");
                if (n != null)
                {
                    defaultTags = n.InnerText;
                }
                else
                {
                    log.Debug("Failed to find the node content/properties/tags");
                }
            }
            return defaultTags;
        }

        /// <summary>
        /// False unless the node text parses as a boolean true, such as "true" or "True".
        /// </summary>
        public override bool IsUserEditableTime()
        {

            if (SettingsDocument != null)
            {
                XmlNode n = SettingsDocument.SelectSingleNode("content/time/userEditableTime");
                if (n != null)
                {
                    bool tmp = false;
                    bool.TryParse(n.InnerText, out tmp);
                    return tmp;
                }
            }



            return false;
        }

        /// <summary>
        /// Writes the play page from the template with the current smart values; the sxml file is
        /// not used.
        /// </summary>
        public override void PrepareForStartup(FileInfo sxmlFile)
        {
            BuildPlayFile();
        }



        /// <summary>
        /// Feeds come from content/feeds/feed and podcasts from content/podcasts/podcast, and each
        /// node needs name and filename attributes. Podcast URLs are trimmed and get no refresh
        /// interval. Placeholders in URLs are replaced with the smart values present at call time.
        /// </summary>
        public override List<IZwfFeed> GetFeeds(FileInfo sxmlFile)
        {

            List<IZwfFeed> list = new List<IZwfFeed>();

            if (SettingsDocument != null)
            {

                XmlNodeList feedNodes = SettingsDocument.SelectNodes("content/feeds/feed");
                if (feedNodes != null)
                {
                    foreach (XmlNode xn in feedNodes)
                    {
                        var feed = new ZwfFeed(xn.Attributes["name"].Value, xn.InnerText, xn.Attributes["filename"].Value);
                        feed.RefreshInterval = TryParseRefreshInterval(xn);
                        ReplaceSmartDataInFeed(feed);
                        list.Add(feed);
                    }
                }

                feedNodes = SettingsDocument.SelectNodes("content/podcasts/podcast");
                if (feedNodes != null)
                {
                    foreach (XmlNode xn in feedNodes)
                    {
                        var feed = new ZwfFeed(xn.Attributes["name"].Value, xn.InnerText.Trim(), xn.Attributes["filename"].Value, FeedTypes.Podcast);
                        ReplaceSmartDataInFeed(feed);
                        list.Add(feed);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Uses the same $$key$$ token form as AddSmartDataToFile; a token with no matching key
        /// stays in the URL unchanged.
        /// </summary>
        private void ReplaceSmartDataInFeed(ZwfFeed feed)
        {
            // Replace parameters in URL
            foreach (var param in SmartValues)
            {
                feed.Url = feed.Url.Replace($"$${param.Key }$$", param.Value);
            }
        }

        /// <summary>
        /// Reads refreshinterval in TimeSpan.Parse format, so "00:05:00" is five minutes; a missing
        /// or unparsable attribute gives a zero interval.
        /// </summary>
        private TimeSpan TryParseRefreshInterval(XmlNode node)
        {
            try
            {
                if (node.Attributes["refreshinterval"] != null)
                {
                    return TimeSpan.Parse(node.Attributes["refreshinterval"].Value);
                }
            }
            catch (Exception)
            {
            }

            return new TimeSpan();
        }

        public override bool IsPreviewEnabled()
        {
            return false;
        }

        public override bool IsPreloadEnabled()
        {
            return false;
        }

        /// <summary>
        /// A missing settings document, content node or version attribute ends in an exception that
        /// maps to "1.0".
        /// </summary>
        public override string Version()
        {
            try
            {
                return SettingsDocument.SelectSingleNode("content").Attributes["version"].Value;
            }
            catch (Exception)
            {
                return "1.0";
            }
        }

        /// <summary>
        /// Replaces any earlier value for the key, then rewrites smartdata.txt with one key=value
        /// line for every value in the store, including ones added by AddDefaultValue.
        /// </summary>
        public void AddSmartValue(string key, string value)
        {
            if (SmartValues.ContainsKey(key))
            {
                SmartValues.Remove(key);
            }
            SmartValues.Add(key, value);

            FileInfo f = new FileInfo(Path.Combine(TempDir.FullName, "smartdata.txt"));
            var fileLines = SmartValues.Select(kvp => kvp.Key + "=" + kvp.Value).ToArray();
            File.WriteAllLines(f.FullName, fileLines);
        }

        /// <summary>
        /// Adds the value only when the key is absent and does not write smartdata.txt, so a value
        /// already stored is kept over the default.
        /// </summary>
        public void AddDefaultValue(string key, string value)
        {
            if (!SmartValues.ContainsKey(key))
            {
                SmartValues.Add(key, value);
            }
        }

        /// <summary>
        /// Fills the template page and writes it over the startup page.
        /// </summary>
        public void BuildPlayFile()
        {
            AddSmartDataToFile(GetReplaceFile().FullName);
        }

        /// <summary>
        /// Fills the edit page instead; throws if there is no edit file.
        /// </summary>
        public void BuildEditingFile()
        {
            AddSmartDataToFile(GetEditFile().FullName);
        }

        /// <summary>
        /// Reads fileName but writes the result to the startup page in UTF-8, not back to fileName.
        /// Example: with city=Oslo, the text "Hi $$city$$" becomes "Hi Oslo".
        /// </summary>
        public void AddSmartDataToFile(string fileName)
        {
            string fileContent = File.ReadAllText(fileName);
            foreach (string key in SmartValues.Keys)
            {
                fileContent = fileContent.Replace($"$${key}$$", SmartValues[key]);
            }
            File.WriteAllText(GetStartupFile(false).FullName, fileContent, Encoding.UTF8);
        }

        /// <summary>
        /// Editable is "True" when GetEditFile finds a file and "False" when it throws. Each
        /// settings param needs name, value and category attributes; a param lacking one is logged
        /// and skipped while the others still apply. HasFeeds passes null because this class reads
        /// feeds from the settings document, not from an sxml file.
        /// </summary>
        public override void ApplyDefaultSettings(FileInfo sxmlFile, BaseSettings settings)
        {

            try
            {
                settings.SetValue("Editable", (GetEditFile() != null).ToString());
            }
            catch (Exception)
            {
                settings.SetValue("Editable", false.ToString());
            }

            if (SettingsDocument != null)
            {
                XmlNodeList list = SettingsDocument.SelectNodes("content/properties/settings/param");
                foreach (XmlNode node in list)
                {
                    try
                    {
                        settings.SetValue(node.Attributes["name"].Value, node.Attributes["value"].Value,
                            node.Attributes["category"].Value);
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Faild to parse default settings for \"" + TempDir.FullName + "\" with error: " + ex);
                    }
                }
            }

            settings.SetValue("HasFeeds", (GetFeeds(null).Count > 0).ToString());


            return;
        }
        #endregion

        public DirectoryInfo GetFolder()
        {
            return TempDir;
        }

        /// <summary>
        /// Each entry has the form filename=url and is split at the first '='. The filename is
        /// trimmed but the url is not, so "news.xml = a=1" gives "news.xml" and " a=1". A feed with
        /// that filename attribute is tried first, then a podcast. The document is saved to the
        /// settings file once, after every entry is applied, and the settings document and a
        /// matching node must exist.
        /// </summary>
        public void SaveFeeds(string[] feedsData)
        {
            // Get node, change feed url, save xml file
            foreach (var item in feedsData)
            {
                string attribName = item.Substring(0, item.IndexOf("=")).Trim();
                string url = item.Substring(item.IndexOf("=") + 1, item.Length - item.IndexOf("=") - 1);

                var node = SettingsDocument.SelectSingleNode($"/content/feeds/feed[@filename='{attribName}']");
                if (node == null)
                {
                    node = SettingsDocument.SelectSingleNode($"/content/podcasts/podcast[@filename='{attribName}']");
                }
                node.InnerText = url;
            }
            var settingsFile = new FileInfo(Path.Combine(TempDir.FullName, SettingsFileName));
            SettingsDocument.Save(settingsFile.FullName);
        }
    }
}
