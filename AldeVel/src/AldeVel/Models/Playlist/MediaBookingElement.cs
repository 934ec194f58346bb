/*
 * One entry in a media booking: a media item, how long it plays, an inactive flag and an optional
 * BaseSettings bag. FullScreen, Mute and RefreshInterval are typed views over named string values
 * in that bag. They are excluded from JSON and data-contract serialization, so only Settings
 * itself carries them. When Settings is null, the getters return false or a zero TimeSpan and the
 * setters store nothing.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Playlist
{
    public class MediaBookingElement : Resource
    {
        #region gets /sets

        [Patchable]
        public TimeSpan Duration { get; set; }

        [Changable]
        public Media Media { get; set; }

        public BaseSettings Settings { get; set; }

        public bool IsInactive { get; set; }


        #endregion

        public MediaBookingElement()
        {
            
        }

        /// <summary>
        /// settings defaults to null. In that case the typed properties below cannot record any
        /// value.
        /// </summary>
        public MediaBookingElement(int id, Media mediaItem, TimeSpan duration, BaseSettings settings = null, bool isInactive = false)
        {
            Id = id;
            Media = mediaItem;
            Duration = duration;
            Settings = settings;

            IsInactive = isInactive;
        }

        #region fields

        [IgnoreDataMember]
        [JsonIgnore]
        public bool FullScreen 
        {
            get
            {
                bool retVal = false;
                if (Settings != null)
                {
                    // TryParse sets retVal to false on failure, so a stored value that is not a
                    // boolean reads as false.
                    bool.TryParse(Settings.GetValue("FullScreen"), out retVal);
                }
                return retVal;
            }
            set
            {
                if (Settings != null)
                {
                    // bool.ToString writes "True" or "False", which bool.TryParse reads back
                    // regardless of case.
                    Settings.SetValue("FullScreen", value.ToString(), "", "bool");
                }
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool Mute
        {
            get
            {
                bool retVal = false;
                if (Settings != null)
                {
                    bool.TryParse(Settings.GetValue("Mute"), out retVal);
                }
                return retVal;
            }
            set
            {
                if (Settings != null)
                {
                    Settings.SetValue("Mute", value.ToString(), "", "bool");
                }
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                // A fresh TimeSpan is zero. TryParse also yields zero when the stored text does
                // not parse.
                var retVal = new TimeSpan();
                if (Settings != null)
                {
                    TimeSpan.TryParse(Settings.GetValue("RefreshInterval"), out retVal);
                }
                return retVal;
            }
            set
            {
                if (Settings != null)
                {
                    // TimeSpan.ToString uses the constant format, for example five minutes becomes
                    // "00:05:00", which TimeSpan.TryParse reads back.
                    Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan");
                }
            }
        }
        #endregion
    }
}
