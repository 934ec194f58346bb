/*
 * Internal contract for reading a loaded XmlDocument: each method takes the document and returns
 * its fixed duration, slides, feeds or editable-time flag.
 */
using System.Collections.Generic;
using System.Xml;

namespace Valvavel.Utils.Zwf.SxmlDocument.Loader
{
    interface IZWFLoader
    {
        int GetFixedDuration(System.Xml.XmlDocument valvavelXmlDoc);
        List<ZWFSlide> LoadSlides(System.Xml.XmlDocument valvavelXmlDoc);
        List<ZWFFeed> LoadFeeds(System.Xml.XmlDocument valvavelXmlDoc);
        bool getUserEditableTime(System.Xml.XmlDocument valvavelXmlDoc);
    }
}
