/*
 * Loads an image, corrects its orientation, optionally rotates and resizes it, and then writes it
 * to a target file in the requested format. GetEncoder picks the encoder from that format, and the
 * source file's times set the output's creation time. Any failure is logged as a warning and
 * returned as null instead of an exception.
 */
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using AldeVel.Models.Common;

namespace Valvavel.Utils.Conversion
{
    public class ImageConversion
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ImageConversion));

        public static FileInfo ConvertImage(FileInfo orgFile, FileInfo outFile, IImageFormat newFormat,
            int maxWidth, int maxHeight, int quality, int rotation, FitModes fitMode)
        {
            try
            {
                using (Image<Rgba32> image = Image.Load<Rgba32>(orgFile.FullName, out IImageFormat IImageFormat))
                {
                    //fix orientation
                    image.Mutate(x => x.AutoOrient());
                    //rotate
                    if (rotation != 0)
                        image.Mutate(x => x.Rotate(rotation));
                    //resize
                    Size size = image.Size();
                    // Zero means no limit on that side and uses the size measured after
                    // orientation and rotation; for example, 4000x3000 with maxWidth 800 and
                    // maxHeight 0 gives an 800x3000 box.
                    if (maxWidth == 0) maxWidth = size.Width;
                    if (maxHeight == 0) maxHeight = size.Height;
                    // FitModes.Max crops to fill the box, None keeps the aspect ratio inside it,
                    // and any other mode stretches; for an 800x3000 box these give 800x3000,
                    // 800x600 and 800x3000.
                    var resizeOptions = new ResizeOptions
                    {
                        Mode = fitMode == FitModes.Max ? ResizeMode.Crop :
                            fitMode == FitModes.None ? ResizeMode.Max : ResizeMode.Stretch,
                        Size = new Size(maxWidth, maxHeight),
                    };
                    image.Mutate(x => x.Resize(resizeOptions));

                    //save
                    IImageEncoder encoder = GetEncoder(newFormat, quality);
                    using (FileStream stream = outFile.Create())
                    {
                        image.Save(stream, encoder);
                    }
                    //update file time
                    outFile.Refresh();
                    outFile.CreationTime = orgFile.CreationTime;
                    // The output's creation time becomes the later of the source's creation time
                    // and last write time.
                    if (orgFile.LastWriteTime > orgFile.CreationTime) outFile.CreationTime = orgFile.LastWriteTime;

                    return outFile;
                }
            }
            catch (Exception e)
            {
                log.Warn($"Failed to convert file \"{orgFile}\"", e);
                return null;
            }
        }

        private static IImageEncoder GetEncoder(IImageFormat format, int quality)
        {
            if (format == JpegFormat.Instance)
            {
                return new JpegEncoder()
                {
                    Quality = quality
                };
            }

            if (format == PngFormat.Instance)
            {
                return new PngEncoder();
            }

            if (format == GifFormat.Instance)
            {
                return new GifEncoder();
            }

            // Any other format falls back to JPEG with the given quality, whatever the output
            // file's extension is.
            return new JpegEncoder()
            {
                Quality = quality,
            };
        }
    }
}
