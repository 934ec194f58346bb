/*
 * Image formats as int enum values, from Jpeg at 0 to Unknown at 6.
 */
namespace Valvavel.Contracts.Server.Definitions;

public enum ImageFormatType : int
{
    Jpeg,
    Png,
    Gif,
    Bmp,
    Tiff,
    Webp,
    Unknown
}
