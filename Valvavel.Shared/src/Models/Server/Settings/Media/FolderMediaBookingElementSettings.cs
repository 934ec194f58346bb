using System;
using Newtonsoft.Json;
using Valvavel.Shared.Enums;

namespace Valvavel.Shared.Models.Server.Settings.Media
{
    /// <summary>
    /// Settings for valvavel outputs like channels, layers, screens, bookings, mediaelements, etc...
    /// </summary>
    public sealed class FolderMediaBookingElementSettings : MediaBookingElementSettings
    {
        /// <summary>
        /// Order of medias in a folder
        /// </summary>
        [JsonIgnore]
        public MergeType MergeType
        {
            // Reading adds the "MergeType" setting with the default "Standard" when it is missing.
            get
            {
                // IsDefined is case sensitive and also accepts numeric strings that match a
                // defined value, for example "0".
                if (Enum.IsDefined(typeof(MergeType), Settings.GetValue("MergeType", "", nameof(MergeType.Standard), nameof(MergeType))))
                {
                    // The one-argument GetValue uses an empty category, which is the key already
                    // checked above.
                    return (MergeType)Enum.Parse(typeof(MergeType), Settings.GetValue("MergeType"));
                }
                // An undefined value falls back to Standard and leaves the stored text unchanged.
                return Enums.MergeType.Standard;
            }
            set
            {
                // Stored as the enum name, for example "Shuffle", so the getter can parse it
                // again.
                Settings.SetValue("MergeType", value.ToString(), "", nameof(MergeType));
            }
        }

        /// <summary>
        /// If we set a max limit of items on the folder
        /// 0=infinite
        /// </summary>
        [JsonIgnore]
        public int Take
        {
            get
            {
                // int.Parse throws on a stored value that is empty or not a number.
                return int.Parse(Settings.GetValue("Take", "", "0", "int"));
            }
            // Stored with the invariant-style ToString, so a negative number keeps its minus sign.
            set => Settings.SetValue("Take", value.ToString(), "", "int");
        }

        /// <summary>
        /// If we should alternate between 50% shuffle and 50% standard when merge is shuffle
        /// </summary>
        [JsonIgnore]
        public bool Alternate
        {
            // A value other than "True" or "False" (any case) throws FormatException.
            get
            {
                // bool.ToString writes "False" or "True", and bool.Parse reads both ignoring case.
                return bool.Parse(Settings.GetValue("Alternate", "", false.ToString(), "bool"));
            }
            set => Settings.SetValue("Alternate", value.ToString(), "", "bool");
        }

        /// <summary>
        /// If we should fetch all media in folder or sub directories as well
        /// </summary>
        [JsonIgnore]
        public bool SubFolders
        {
            // Throws on an empty or invalid stored value, unlike FullScreen, which catches the
            // error.
            get => bool.Parse(Settings.GetValue("SubFolders", "", false.ToString(), "bool"));
            set => Settings.SetValue("SubFolders", value.ToString(), "", "bool");
        }

        /// <summary>
        /// Duration type of items, such as auto(10s or default) or standard (0)
        /// </summary>
        [JsonIgnore]
        public DurationType DurationType
        {
            // Defaults to Auto and adds the setting when it is missing.
            get
            {
                if (Enum.IsDefined(typeof(DurationType), Settings.GetValue("DurationType", "", nameof(DurationType.Auto), nameof(DurationType))))
                {
                    return (DurationType)Enum.Parse(typeof(DurationType), Settings.GetValue("DurationType"));
                }
                return DurationType.Auto;
            }
            set
            {
                Settings.SetValue("DurationType", value.ToString(), "", nameof(DurationType));
            }
        }

        /// <summary>
        /// Each setter runs SetValue, so every key is present as soon as the object is built and
        /// appears in Serialized.
        /// </summary>
        public FolderMediaBookingElementSettings()
        {
            // Requires Settings to be set already, which the base constructor does before this
            // body runs.
            MergeType = Enums.MergeType.Standard;
            DurationType = Enums.DurationType.Auto;
            Take = 0;
            Alternate = false;
            SubFolders = false;
        }
    }
}
