/*
 * Unpacks a widget archive into a working folder and picks the handler class for it. Extraction
 * runs when forced or when the folder holds fewer than three files; otherwise the files already
 * there are reused. The archive extension and the folder contents then decide the handler.
 * Packages ending in .wgt and .wgtx get a handler chosen by whether config.xml is present, and
 * other packages are routed by the version attribute of settings.xml.
 */
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Valvavel.Utils.Zwf
{
    public class WidgetFactory
    {
        protected static ILog log = LogManager.GetLogger(typeof(WidgetFactory));

        public static IZwfHandler CreateWidgetHandler(FileInfo zwfFile, DirectoryInfo tempDir)
        {
            return CreateWidgetHandler(zwfFile, tempDir, false);
        }
        public static IZwfHandler CreateWidgetHandler(FileInfo zwfFile, DirectoryInfo tempDir, bool forceReplace)
        {
            // DirectoryInfo caches Exists, so it is refreshed before the check.
            tempDir.Refresh();

            if (!tempDir.Exists)
            {
                WidgetFactory.log.Debug("Widget temp dir does now exist when creating widget handler, will create it now...");
                tempDir.Create();
            }

            // Fewer than three files is taken as not yet extracted; forceReplace extracts over an
            // earlier extraction.
            if (forceReplace || tempDir.GetFiles().Count() < 3)
            {
                // Two attempts in all: the first failure waits three seconds and retries, and the
                // second waits again and rethrows.
                int retryMax = 2;
                while (true)
                {
                    try
                    {
                        FastZip fz = new FastZip() { CreateEmptyDirectories = true };
                        // The leading '-' filters keep entries ending in .config, .dll or .exe
                        // from being extracted.
                        fz.ExtractZip(zwfFile.FullName, tempDir.FullName, @"-\.config$;-\.dll$;-\.exe$");
                        break;
                    }
                    catch (Exception e)
                    {
                        WidgetFactory.log.Debug(e);
                        retryMax--;
                        Thread.Sleep(3000);

                        if (retryMax <= 0)
                            throw;
                    }
                }
                WidgetFactory.log.Debug("Files extracted.");
            }
            else
            {
                WidgetFactory.log.Debug("Files already extracted.");
            }

            // widgetbuilder instance
            if (zwfFile.Extension.ToLower() == ".wgt" || zwfFile.Extension.ToLower() == ".wgtx")
            {
                // The extension test above ignores case, so "X.WGT" matches; a config.xml in the
                // folder selects Wgt3Handler.
                if (new FileInfo(Path.Combine(tempDir.FullName, "config.xml")).Exists)
                {
                    return new Wgt3Handler(tempDir);
                }
                return new WgtHandler(tempDir);
            }

            // Zwf handling
            FileInfo settingsFile = new FileInfo(Path.Combine(tempDir.FullName, ZwfConstants.SettingsFileName));
            if (settingsFile.Exists)
            {
                WidgetFactory.log.Debug("Found settings.xml. Read settings");
                XmlDocument settingsDocument = new XmlDocument();
                settingsDocument.Load(settingsFile.FullName);
                XmlNode contentNode = settingsDocument.SelectSingleNode("content");
                if (contentNode != null)
                {
                    string version = "1.0";
                    if (contentNode.Attributes["version"] != null)
                    {
                        version = contentNode.Attributes["version"].Value;
                    }

                    WidgetFactory.log.Debug("Got version: " + version);
                    // Any version starting with "2.", such as "2.1", gets Zwf2Handler; a missing
                    // attribute counts as "1.0".
                    if (version.StartsWith("2."))
                    {
                        return new Zwf2Handler(tempDir, settingsDocument);
                    }
                    return new Zwf1Handler(tempDir, settingsDocument);
                }
                WidgetFactory.log.Warn("Could not find the content node in the zwf");
                // A settings file without a content root gives no handler, so null is returned
                // here.
                return null;
            }
            WidgetFactory.log.Warn("Could not find settings file in the zwf");
            // no settingsDoc, just specify the tempDir
            return new Zwf1Handler(tempDir, null);
        }
    }
}
