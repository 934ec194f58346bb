/*
 * Holds the size, orientation and processing options requested for one piece of content and turns
 * them into a string key that names that variant. ToString(bool) joins the scaled dimensions,
 * rotation, size cap and fit mode. It then appends an optional MD5 hash of user data values and
 * the thumbnail, unpack and image-conversion suffixes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using AldeVel.Models.Common;

namespace QuataVel.Server.Definitions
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
        public float Scale { get; set; }

        /// <summary>
        /// Default of 9999 when nothing sets it.
        /// </summary>
        private int _maxNumRepeats = 9999;

        public int MaxNumRepeats
        {
            get { return _maxNumRepeats; }
            set { _maxNumRepeats = value; }
        }

        public bool UnsubscribeAfterDownload { get; set; }

        public string ImageExtension = ".png";

        public ContentProperties()
        {
            AllowRepeat = true;
        }

        /// <summary>
        /// Chains to the full constructor with MaxSize int.MaxValue, which ToString leaves out of
        /// the key, and a one-minute refresh interval.
        /// </summary>
        public ContentProperties(int width, int height, int rotation, Dictionary<string, string> UrlReplace, FitModes fitMode, float scale)
          : this(width, height, rotation, int.MaxValue, new TimeSpan(0, 1, 0), fitMode, scale)
        {
            this.UrlReplace = UrlReplace;
        }

        public ContentProperties(int width, int height, int rotation, int maxSize, TimeSpan refreshInterval, FitModes fitMode, float scale)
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

        public Dictionary<string, string> UrlReplace { get; set; }

        /// <summary>
        /// Leaves out user data, so two requests that differ only in user data values get the same
        /// key.
        /// </summary>
        public override string ToString() {
            return ToString(false);
        }
        static byte[] GetHash(string inputString)
        {
            using (MD5 md5 = MD5.Create())
                return md5.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }
        /// <summary>
        /// Each of the 16 MD5 bytes becomes two uppercase hex digits, giving 32 characters.
        /// </summary>
        public static string GetHashString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
        /// <summary>
        /// The key names one cached variant of the content. A user data key missing from
        /// UrlReplace, or no UrlReplace at all, counts as no value.
        /// </summary>
        public string ToString(bool includeUserData)
        {
            string userDataString = "";
            // Any exception while building suffixes is swallowed, leaving the suffix as far as it
            // got, and a key is still returned.
            try
            {
                if (includeUserData)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Reads keys {UserData1} to {UserData3}.
                        string tmpUserData = null;
                        UrlReplace?.TryGetValue($"{{UserData{i + 1}}}", out tmpUserData);
                        // "unknown" and empty values count as absent; values A, unknown and B give
                        // "_A_B" before hashing.
                        if (tmpUserData != "unknown" && !string.IsNullOrEmpty(tmpUserData))
                            userDataString += "_" + tmpUserData;
                    }
                    // Hashed even when empty, so includeUserData adds 32 hex characters right
                    // after the dimension part, with no separator.
                    userDataString = GetHashString(userDataString);
                }
                if (IsThubmnail)
                {
                    userDataString += "_thumb";
                }
                if (UnpackOnServer)
                {
                    userDataString += "_unpack";
                }
                if (ConvertToImage)
                {
                    userDataString += "_toimg";
                }
            }
            catch { }

            string content = $"{Width}x{Height}";

            if (Scale > 0)
            {
                // Math.Round rounds halves to even, so Width 5 at Scale 0.5 gives 2.5, which
                // becomes 2. A Scale of zero or less keeps the raw size.
                content = $"{(int)Math.Round(Width * Scale)}x{(int)Math.Round(Height * Scale)}";
            }

            if (Rotation > 0)
            {
                content = $"{content}r{Rotation}";
            }

            // Zero and int.MaxValue both mean no cap and add nothing.
            if (MaxSize > 0 && MaxSize < int.MaxValue)
            {
                content = $"{content}s{MaxSize}";
            }

            if (FitMode != FitModes.Stretch)
            {
                content = $"{content}m{FitMode}";
            }

            // Example: 800x600, rotation 90, MaxSize 1024, Stretch, thumbnail and no user data
            // give "800x600r90s1024_thumb".
            return $"{content}{userDataString}";
        }
    }
}
