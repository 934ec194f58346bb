/*
 * Handles first-generation packages whose editable data lives in an XML file named by
 * content/publisher/edit. CreateSxmlFile produces valvavel.sxml in the folder by XSLT from that
 * XML, by loading it directly, or from a minimal default. PrepareForStartup later writes the slide
 * parameters of an sxml file back into that same XML by XPath. Duration and feeds are read from
 * the sxml file rather than from settings.xml, so those calls need the sxml file.
 */
using Valvavel.Utils.Zwf.Feed;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Valvavel.Utils.Zwf
{
    public class Zwf1Handler : ZwfBaseHandler
    {
        /// <summary>
        /// Resolved in the constructor from the publisher edit node; stays null when there is no
        /// settings document or no such node.
        /// </summary>
        private FileInfo FlashXmlFile;
        /// <summary>
        /// Minimal sxml written when there is nothing to build from.
        /// </summary>
        private string defaultSXML = "<contentpackage version=\"1.1\" userEditableTime=\"true\"></contentpackage>";

        /// <summary>
        /// Resolving the edit path can throw InvalidDataException, so a package whose edit path
        /// leaves the folder fails at construction.
        /// </summary>
        public Zwf1Handler(DirectoryInfo tempDir, XmlDocument settingsDocument) : base(tempDir, settingsDocument)
        {
            if (SettingsDocument != null)
            {
                XmlNode xmlNode = SettingsDocument.SelectSingleNode("content/publisher/edit");
                if (xmlNode != null)
                {
                    log.Debug("ZWF: Load: Found following flash edit-xml " + xmlNode.InnerXml + ".");
                    FlashXmlFile = GetPackageFile(xmlNode.InnerXml);
                }
            }
        }

        /// <summary>
        /// Rejects paths that resolve outside the folder; the appended separator stops "w" from
        /// also matching a sibling "w2".
        /// </summary>
        private FileInfo GetPackageFile(string relativePath)
        {
            string basePath = Path.GetFullPath(TempDir.FullName);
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
        /// Loads settings.xml itself through the base constructor, then resolves the edit XML the
        /// same way as the other constructor.
        /// </summary>
        public Zwf1Handler(DirectoryInfo tempDir) : base(tempDir)
        {
            if (SettingsDocument != null)
            {
                XmlNode xmlNode = SettingsDocument.SelectSingleNode("content/publisher/edit");
                if (xmlNode != null)
                {
                    log.Debug("ZWF: Load: Found following flash edit-xml " + xmlNode.InnerXml + ".");
                    FlashXmlFile = GetPackageFile(xmlNode.InnerXml);
                }
            }
        }

        public override FileInfo GetEditFile()
        {
            throw new NotSupportedException("This version of ZWF does not have an edit flash");
        }


        /// <summary>
        /// Without a settings document, the first *.sxml in the folder is reused, or else
        /// valvavel.sxml is recreated from the default. With a settings document, an existing
        /// valvavel.sxml is kept as is. Otherwise it is built from the edit XML, transformed by the
        /// content/publisher/transform stylesheet when present. A failed transform or load is only
        /// logged, and the file is still written.
        /// </summary>
        public override FileInfo CreateSxmlFile()
        {
            FileInfo sxmlFile = null;

            if (SettingsDocument == null)
            {
                log.Debug("No selected sxml file. Search the directory for one.");
                FileInfo[] sxmlFiles = this.TempDir.GetFiles("*.sxml");
                if (sxmlFiles != null && sxmlFiles.Length > 0)
                {
                    return sxmlFiles[0];
                }
            }

            // Reached only when the folder held no *.sxml.
            if (SettingsDocument == null)
            {
                log.Debug("This handler got no settings document, wil therefore create a standard sxml file.");
                sxmlFile = new FileInfo(Path.Combine(TempDir.FullName, "valvavel.sxml"));

                // Remove existing
                if (sxmlFile.Exists)
                {
                    sxmlFile.Delete();
                }

                // Creates the empty file and closes its handle at once, so OpenWrite below can
                // open it.
                using (sxmlFile.Create())
                {
                }
                XmlDocument sxmlDoc = new XmlDocument();
                sxmlDoc.LoadXml(defaultSXML);

                ZwfUtils.SaveValvavelXmlFile(sxmlFile.OpenWrite(), sxmlDoc);
                return sxmlFile;
            }

            // Built only once: later calls reuse the saved file, so changes to the edit XML do not
            // reach it while it exists.
            sxmlFile = new FileInfo(Path.Combine(TempDir.FullName, "valvavel.sxml"));
            if (!sxmlFile.Exists)
            {
                XmlNode publisherNode = SettingsDocument.SelectSingleNode("content/publisher/transform");
                FileInfo transformationFile = null;
                if (publisherNode != null && publisherNode.InnerXml != "")
                {
                    transformationFile = GetPackageFile(publisherNode.InnerXml);
                }

                XmlDocument sxmlDoc = new XmlDocument();

                // If there are some transform file and a flash-file
                if (FlashXmlFile != null && FlashXmlFile.Exists)
                {
                    // If there is an transform-file
                    if (transformationFile != null && transformationFile.Exists)
                    {
                        try
                        {
                            using (FileStream flashXmlFS = new FileStream(FlashXmlFile.FullName, FileMode.Open, FileAccess.Read))
                            {
                                XPathDocument xpathDoc = new XPathDocument(flashXmlFS);

                                XslCompiledTransform templateFile = new XslCompiledTransform();

                                templateFile.Load(transformationFile.FullName);

                                StringBuilder tempSB = new StringBuilder();
                                TextWriter tempWriter = new StringWriter(tempSB);

                                // The transform output is collected as a string and then parsed,
                                // so it must be a well-formed XML document.
                                templateFile.Transform(xpathDoc, null, tempWriter);
                                tempWriter.Close();

                                sxmlDoc.LoadXml(tempSB.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            log.Warn("Corrupt ZWF-file failed.");
                            log.Debug("With following exception: " + e);
                        }
                    }
                    // Load the edited file without doing any transformation
                    else
                    {
                        try
                        {
                            sxmlDoc.Load(FlashXmlFile.FullName);
                        }
                        catch (Exception e)
                        {
                            log.Warn("Failed to load the edit-xml file (without using an xslt-file).");
                            log.Debug("With following exception: " + e);
                        }
                    }
                }
                else
                {
                    log.Warn("Failed to load");
                    try
                    {
                        sxmlDoc.LoadXml(defaultSXML);
                    }
                    catch (Exception e)
                    {
                        log.Warn("Failed to load the default sxml-file.");
                        log.Debug("With following exception: " + e);
                    }
                }

                using (FileStream sxmlFileFS = sxmlFile.Create())
                {
                    ZwfUtils.SaveValvavelXmlFile(sxmlFileFS, sxmlDoc);
                }
            }
            // Refresh updates the cached Exists and Length after the file may have been written.
            sxmlFile.Refresh();

            return sxmlFile;
        }

        /// <summary>
        /// Copies each slide parameter of the sxml into the edit XML and saves that XML. Each child
        /// of a slide needs an xpath attribute. A path with an '@' names an element and an
        /// attribute, and the lowercased text goes into that attribute; any other path names a node
        /// whose text is replaced.
        /// </summary>
        public override void PrepareForStartup(FileInfo sxmlFile)
        {
            // default is utf-8
            string encoding = "utf-8";

            if (sxmlFile == null)
            {
                log.Debug("Nothing to prepare since this zwf does not have an sxml file");
                return;
            }

            XmlDocument sxmlDoc = new XmlDocument();

            log.Debug("ZWF: Load: Will load valvavel xml from " + sxmlFile.FullName);

            sxmlDoc.Load(sxmlFile.FullName);


            // The encoding defaults to utf-8 unless the edit XML starts with a declaration, whose
            // encoding is then reused when saving.
            XmlDocument flashXmlDoc = new XmlDocument();

            if (FlashXmlFile != null)
            {
                string flashXmlFileUrl = FlashXmlFile.FullName;

                log.Debug("ZWF: Load: Will load flash xml from " + flashXmlFileUrl);

                flashXmlDoc.Load(flashXmlFileUrl);
            }
            else
            {
                log.Debug("ZWF: Load: No edit-file in this xml. Skipping loading of it.");
            }

            // Get the encoding for the flash xml file from the document
            if (flashXmlDoc.FirstChild != null && flashXmlDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                encoding = ((XmlDeclaration)flashXmlDoc.FirstChild).Encoding;

            // Slides are looked for under a contentpackage root first, then under a bare slides
            // root.
            XmlNodeList list = sxmlDoc.SelectNodes("contentpackage/slides/slide");

            if (list == null || list.Count == 0)
            {
                list = sxmlDoc.SelectNodes("slides/slide");
            }

            if (list != null)
            {
                foreach (XmlNode xn in list)
                {
                    foreach (XmlNode item in xn.ChildNodes)
                    {
                        string xmlPath = item.Attributes["xpath"].Value;

                        if (xmlPath.Contains("@"))
                        {
                            log.Debug("ZWF: Load: This param will update an attribute");
                            // We know that attributes aways should be lower case
                            string[] xpathParts = xmlPath.Split(new char[] { '@' });

                            log.Debug("ZWF: Load: Will select node with name: " + xpathParts[0]);

                            // "data/item@color" splits into "data/item" and "color", so the color
                            // attribute of that element gets the text, and "Red" is stored as
                            // "red". The element and the attribute must already exist.
                            flashXmlDoc.SelectSingleNode(xpathParts[0]).Attributes[xpathParts[1]].Value = item.InnerText.ToLower();

                            log.Debug("ZWF: Load: Updated attribute with xpath \"" + xmlPath + "\" with innertext: \"" + item.InnerText + "\".");
                        }
                        else
                        {
                            log.Debug("ZWF: Load: This param will update a node");
                            // A node path that matches nothing is logged and skipped, and the rest
                            // of the slide still applies.
                            XmlNode currentNode = flashXmlDoc.SelectSingleNode(xmlPath);

                            if (currentNode == null)
                            {
                                log.Debug("ZWF: Load: Could not find node with following xpath:" + xmlPath);
                                continue;
                            }

                            currentNode.InnerText = item.InnerText;
                            log.Debug("ZWF: Load: Updated node with xpath \"" + item.Attributes["xpath"].Value + "\" with innertext: \"" + item.InnerText + "\".");
                        }
                    }
                }
            }

            if (FlashXmlFile != null)
            {
                log.Debug("ZWF: Load: Will now save the result of the changes in the xml-file.");
                try
                {
                    // Writes with the declared encoding; an unknown encoding name or a write error
                    // is logged and rethrown.
                    Encoding encodingObj = Encoding.GetEncoding(encoding);
                    XmlTextWriter xmlWriter = new XmlTextWriter(FlashXmlFile.FullName, encodingObj);
                    flashXmlDoc.WriteContentTo(xmlWriter);
                    xmlWriter.Close();
                }
                catch (Exception)
                {
                    log.Debug("ZWF: Load: Failed to save the xml-file.");
                    throw;
                }
            }
            else
            {
                log.Debug("ZWF: Load: No edit-file in this zwf. Skipping save");
            }
        }

        public override TimeSpan GetDefaultDuration(FileInfo sxmlFile)
        {
            return GetDefaultDurationStatic(sxmlFile);
        }

        /// <summary>
        /// Needs no handler instance. The sxml total is taken as seconds, so 90 gives 1 minute 30.
        /// </summary>
        public static TimeSpan GetDefaultDurationStatic(FileInfo sxmlFile)
        {
            SxmlDocument.ZWFDocument sxmlDoc = new SxmlDocument.ZWFDocument();
            sxmlDoc.Load(sxmlFile);
            return new TimeSpan(0, 0, sxmlDoc.TotalDuration);
        }

        public XmlDocument GetSxmlDocument(FileInfo sxmlFile)
        {
            XmlDocument sxmlDoc = new XmlDocument();
            sxmlDoc.Load(sxmlFile.FullName);
            return sxmlDoc;
        }

        /// <summary>
        /// Reads feeds from contentpackage/feeds/feed in the sxml file; a null or missing file
        /// gives an empty list.
        /// </summary>
        public override List<IZwfFeed> GetFeeds(FileInfo sxmlFile)
        {
            var list = new List<IZwfFeed>();

            if (sxmlFile != null && sxmlFile.Exists)
            {
                var doc = GetSxmlDocument(sxmlFile);

                var feedNodes = doc.SelectNodes("contentpackage/feeds/feed");

                foreach (XmlNode xn in feedNodes)
                {
                    list.Add(new ZwfFeed(xn.Attributes["name"].Value, xn.InnerText, xn.Attributes["filename"].Value));
                }
            }

            return list;
        }

        /// <summary>
        /// Fixed at "1.0" whatever the settings document says.
        /// </summary>
        public override string Version()
        {
            return "1.0";
        }

        /// <summary>
        /// Sets only HasFeeds; Editable is left as the settings already hold it.
        /// </summary>
        public override void ApplyDefaultSettings(FileInfo sxmlFile, BaseSettings settings)
        {
            settings.SetValue("HasFeeds", (GetFeeds(sxmlFile).Count > 0).ToString());

            return;
        }
    }
}
