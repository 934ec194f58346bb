/*
 * Player kinds used by PlayerModel and PlayerVersionModel, numbered 0 to 15 without gaps; Unknown
 * is 0, so an unset PlayerType reads as Unknown.
 */
namespace Valvavel.Shared.Enums
{
    public enum PlayerTypes
    {
        /// <summary>
        /// No such player type is available
        /// </summary>
        Unknown = 0,
        WinPlayer = 1,
        Smil = 2,
        Samsung = 3,
        NetX = 4,
        Rss = 5,
        Android = 6,
        Sony = 7,
        Philips = 8,
        GenericHtml5 = 9,
        Valvavel3DPlayer = 10,
        WebPlayer = 11,
        LG = 12,
        SharedScreen = 13,
        ChromeOS = 14,
        BrightSign = 15
    }
}
