/*
 * Holds the state and defaults shared by package handlers: the working folder and the parsed
 * settings document, which subclasses read directly. One constructor takes a document already
 * parsed. The other loads SettingsFileName from the folder and leaves the document null when that
 * file is absent, so subclasses built that way must allow for null. Members a package type may
 * lack either return a neutral value or throw NotSupportedException until overridden.
 */
using log4net;
using Valvavel.Utils.Zwf.Feed;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Valvavel.Utils.Zwf
{
    public abstract class ZwfBaseHandler : IZwfHandler
    {
        protected static ILog log = LogManager.GetLogger(typeof(ZwfBaseHandler));

        protected DirectoryInfo TempDir;
        protected XmlDocument SettingsDocument;

        /// <summary>
        /// Virtual and read during construction, so an override must not rely on fields set in a
        /// subclass constructor.
        /// </summary>
        public virtual string SettingsFileName => "settings.xml";

        public ZwfBaseHandler(DirectoryInfo tempDir, XmlDocument settingsDocument)
        {
            TempDir = tempDir;
            SettingsDocument = settingsDocument;
        }

        public ZwfBaseHandler(DirectoryInfo tempDir)
        {
            TempDir = tempDir;

            var settingsFile = new FileInfo(Path.Combine(tempDir.FullName, SettingsFileName));
            if (settingsFile.Exists)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(settingsFile.FullName);
                SettingsDocument = xmlDoc;
            }
            else
            {
                SettingsDocument = null;
            }
        }

        public abstract List<IZwfFeed> GetFeeds(FileInfo sxmlFile);

        /// <summary>
        /// Uses content/player/startup when it names an existing file, else the first *.swf in the
        /// folder; returns null when neither exists.
        /// </summary>
        public virtual FileInfo GetStartupFile()
        {
            FileInfo startFile = null;
            XmlNode xmlNode = null;
            if (SettingsDocument != null)
            {
                xmlNode = SettingsDocument.SelectSingleNode("content/player/startup");
            }
            if (xmlNode != null)
            {
                startFile = new FileInfo(Path.Combine(TempDir.FullName, xmlNode.InnerText));
            }

            if (startFile == null || !startFile.Exists)
            {
                FileInfo[] filePath = TempDir.GetFiles("*.swf");
                foreach (var file in filePath)
                {
                    startFile = file;
                    break;
                }
            }

            return startFile;
        }

        public virtual FileInfo GetEditFile()
        {
            throw new System.NotSupportedException();
        }

        public virtual FileInfo CreateSxmlFile()
        {
            return null;
        }

        public virtual void PrepareForStartup(FileInfo sxmlFile)
        {
        }

        public virtual void PrepareForEdit() { }
        public virtual TimeSpan GetDefaultDuration(FileInfo sxmlFile)
        {
            throw new System.NotSupportedException();
        }

        public virtual string GetDefaultTags()
        {
            return null;
        }

        public virtual bool IsUserEditableTime()
        {
            throw new NotSupportedException();
        }

        public virtual bool IsPreviewEnabled()
        {
            return false;
        }

        public virtual bool IsPreloadEnabled()
        {
            return false;
        }

        public DirectoryInfo GetFolder()
        {
            return TempDir;
        }

        public string GetDisplayName()
        {
            return null;
        }

        /// <summary>
        /// Returns the path whether or not the file exists.
        /// </summary>
        public FileInfo GetSettingsFile()
        {
            return new FileInfo(Path.Combine(TempDir.FullName, SettingsFileName));
        }

        public abstract string Version();

        public abstract void ApplyDefaultSettings(FileInfo sxmlFile, BaseSettings settings);
    }
}
