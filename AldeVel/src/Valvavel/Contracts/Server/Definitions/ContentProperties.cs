/*
 * Holds the settings for how content is sized, rotated, fitted, refreshed and converted, and turns
 * them into a compact text key. ToString(bool) builds a size part from the dimensions, scale,
 * rotation, max size and fit mode. It puts that in front of an optional part made of a hash of up
 * to three user-data values from UrlReplace and flags for thumbnail, unpack and image conversion.
 * Clone copies every setting, so a copy can be changed without touching the source instance.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using AldeVel.Models.Common;

namespace Valvavel.Contracts.Server.Definitions
{
    public class ContentProperties
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Rotation { get; set; }
        public int MaxSize { get; set; }
        public FitModes FitMode { get; set; }
        public TimeSpan RefreshInterval { get; set; }
        public bool ConvertToImage { get; set; }
        public bool UnpackOnServer { get; set; }
        public bool AllowRepeat { get; set; }
        public bool IsThubmnail { get; set; }

        /// <summary>
        /// Starts at 9999 for every constructor, since no constructor sets it.
        /// </summary>
        private int _maxNumRepeats = 9999;
        public string ImageExtension = ".png";
        public ImageFormatType ImageFormat = ImageFormatType.Png;
        public Single Scale { get; set; }
        public int MaxNumRepeats
        {
            get { return _maxNumRepeats; }
            set { _maxNumRepeats = value; }
        }

        public bool UnsubscribeAfterDownload { get; set; }
        public Dictionary<string, string> UrlReplace { get; set; }

        /// <summary>
        /// Leaves Scale at 0, so ToString uses Width and Height unscaled.
        /// </summary>
        public ContentProperties()
        {
            AllowRepeat = true;
        }

        /// <summary>
        /// Uses Int32.MaxValue as MaxSize and a one-minute refresh interval. ToString leaves out
        /// the "s" part for that MaxSize.
        /// </summary>
        public ContentProperties(int width, int height, int rotation, Dictionary<string, string> UrlReplace, FitModes fitMode, Single scale)
            : this(width, height, rotation, Int32.MaxValue, new TimeSpan(0, 1, 0), fitMode, scale)
        {
            this.UrlReplace = UrlReplace;
        }

        public ContentProperties(int width, int height, int rotation, int maxSize, TimeSpan refreshInterval, FitModes fitMode, Single scale)
        {
            Width = width;
            Height = height;
            Rotation = rotation;
            MaxSize = maxSize;
            RefreshInterval = refreshInterval;
            FitMode = fitMode;
            Scale = scale;
            AllowRepeat = true;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// The input is read as UTF-8, and MD5 gives 16 bytes for any input.
        /// </summary>
        private static byte[] GetHash(string inputString)
        {
            HashAlgorithm algorithm = MD5.Create();
            return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so the result always has 32 characters.
        /// </summary>
        public static string GetHashString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        /// <summary>
        /// Example: UserData1 "a", UserData2 "unknown" and UserData3 "b" join to "_a_b" before
        /// hashing. The hash is taken even when no value was added.
        /// </summary>
        public string ToString(bool includeUserData)
        {
            string emptySuffix = "";
            try
            {
                if (includeUserData)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // A key missing from UrlReplace, or no UrlReplace at all, counts as no
                        // value.
                        string s = null;
                        UrlReplace?.TryGetValue("{UserData" + (i + 1) + "}", out s);
                        if (s != "unknown" && !string.IsNullOrEmpty(s))
                        {
                            emptySuffix += "_" + s;
                        }
                    }
                    // Replaces the joined values with their hash, so the flags added after it stay
                    // readable at the end of the key.
                    emptySuffix = GetHashString(emptySuffix);
                }
                if (IsThubmnail) emptySuffix += "_thumb";
                if (UnpackOnServer) emptySuffix += "_unpack";
                if (ConvertToImage) emptySuffix += "_toimg";
            }
            catch { }

            string suffix = Width + "x" + Height;
            // Example: Width 100, Height 50 and Scale 1.5 give "150x75". Math.Round rounds halves
            // to even here, so 2.5 becomes 2.
            if (Scale > 0f)
            {
                suffix = (int)Math.Round((Width * Scale))
                         + "x" + (int)Math.Round(Height * Scale);
            }
            // Only positive rotations appear; 0 or a negative value adds nothing.
            if (Rotation > 0) suffix += "r" + Rotation;
            // A MaxSize of 0, a negative value or Int32.MaxValue adds nothing.
            if (MaxSize > 0 && MaxSize < Int32.MaxValue) suffix += "s" + MaxSize;
            // Stretch adds nothing; any other mode adds "m" and the enum member's name.
            if (FitMode != FitModes.Stretch) suffix += "m" + FitMode;

            // The size part always comes first, for example "150x75r90s2048", followed by the hash
            // and flags when present.
            return suffix + emptySuffix;
        }

        /// <summary>
        /// Creates a deep copy of this object
        /// </summary>
        /// <returns>The copy</returns>
        public ContentProperties Clone()
        {
            // Every setting is copied. UrlReplace gets its own dictionary, so changes to the
            // copy's entries do not reach this instance.
            return new ContentProperties(Width, Height, Rotation,
                MaxSize, RefreshInterval, FitMode, Scale)
            {
                ConvertToImage = ConvertToImage,
                UnpackOnServer = UnpackOnServer,
                AllowRepeat = AllowRepeat,
                IsThubmnail = IsThubmnail,
                MaxNumRepeats = MaxNumRepeats,
                UnsubscribeAfterDownload = UnsubscribeAfterDownload,
                ImageExtension = ImageExtension,
                ImageFormat = ImageFormat,
                UrlReplace = UrlReplace == null ? null : new Dictionary<string, string>(UrlReplace)
            };
        }
    }
}
