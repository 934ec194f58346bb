/*
 * Booking effect settings whose constructor switches the effect to Clip once the base defaults are
 * in place.
 */
namespace AldeVel.Models.Settings
{
    public class ClipEffectSettings : BookingEffectSettings
    {
        public ClipEffectSettings() 
        {
            BookingEffect = BookingEffects.Clip;
        }
    }
}
