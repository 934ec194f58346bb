/*
 * Kinds of media that a media item can have.
 */
namespace Valvavel.Shared.Enums
{
    public enum MediaTypes
    {
        Image = 1,
        Video = 2,
        Url = 3,
        Rss = 4,
        PowerPoint = 5,
        Pdf = 6,
        Excel = 7,
        Flash = 8,
        Definition = 9,
        Sound = 10,
        Word = 11,
        ContentPackage = 12,
        Unknown = 13,
        VideoStream = 14,
        Msi = 15,
        Pkg = 16,
        Folder = 17,
        Channel = 18,
        HtmlWidget = 19,
        PowerPointTemplate = 20,
        Apk = 21,
        Msd = 22,
        Epk = 23,
        Bem = 24,
        Font = 25,
        WgtxTemplate = 26,
        Json = 27,
        Xml = 28,
        SmartMedia = 29,
        SmartTemplate = 30,
        GoogleDoc = 31,
        GoogleSheet = 32,
        GoogleSlides = 33,
        /// <summary>
        /// Values 1 to 33 run without gaps, and ImportZip and Internal sit apart at 99 and 100. No
        /// member has 0, so an unset field holds a value with no name.
        /// </summary>
        ImportZip = 99,
        Internal = 100
    }
}
