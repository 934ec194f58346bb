/*
 * Visual effect settings stored as an entity. Sizes, colours and opacity are kept as strings, each
 * paired with an enable flag. The parameterless constructor fills defaults with every effect off,
 * and the full constructor copies the given values.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models.Common
{
    public class EffectProperties : Entity
    {
        public string CornerRadiusSize { get; set; }

        public string BorderWidth { get; set; }

        public string BorderColor { get; set; }

        public string DropShadowSize { get; set; }

        public string DropShadowColor { get; set; }

        public string BlurSize { get; set; }

        public string OpacityValue { get; set; }

        public bool RoundedCornerEnable { get; set; }

        public bool BorderEnable { get; set; }

        /// <summary>
        /// BorderOuter has no constructor parameter, so both constructors leave it false.
        /// </summary>
        public bool BorderOuter { get; set; }

        public bool DropShadowEnable { get; set; }

        public bool BlurEnable { get; set; }

        public bool OpacityEnable { get; set; }

        public EffectProperties()
        {
            // Values are filled even while disabled, so setting BorderEnable alone later yields
            // width "10" in colour "000000".
            CornerRadiusSize = "50";
            BorderWidth = "10";
            BorderColor = "000000";
            DropShadowSize = "10";
            DropShadowColor = "000000";
            BlurSize = "10";
            OpacityValue = "1";
            RoundedCornerEnable = false;
            BorderEnable = false;
            BorderOuter = false;
            DropShadowEnable = false;
            BlurEnable = false;
            OpacityEnable = false;
        }

        /// <summary>
        /// No validation takes place: null or malformed strings are stored exactly as passed.
        /// </summary>
        public EffectProperties(string cornerRadiusSize, string borderWidth, string borderColor, string dropShadowSize, string dropShadowColor, string blurSize, string opacityValue,
            bool roundedCornerEnable, bool borderEnable, bool dropShadowEnable, bool blurEnable, bool opacityEnable)
        {
            CornerRadiusSize = cornerRadiusSize;
            BorderWidth = borderWidth;
            BorderColor = borderColor;
            DropShadowSize = dropShadowSize;
            DropShadowColor = dropShadowColor;
            BlurSize = blurSize;
            OpacityValue = opacityValue;
            RoundedCornerEnable = roundedCornerEnable;
            BorderEnable = borderEnable;
            DropShadowEnable = dropShadowEnable;
            BlurEnable = blurEnable;
            OpacityEnable = opacityEnable;
        }
    }
}
