/*
 * Placement and look of a rendered element, stored as an entity: position and size as strings,
 * background colour, integer opacity, stacking order, rotation, fit mode, aspect ratio, CSS class
 * and scale. The constructors chain from eight to nine to twelve arguments. Each shorter one fills
 * rotation 0, then FitModes.Meet, an empty class and scale 1. A copy constructor duplicates
 * another instance, and ToString renders a multi-line text dump.
 */
using AldeVel.Models.Base;
using System;

namespace AldeVel.Models.Common
{
    public class RenderProperties : Entity
    {
        public string PositionX { get; set; }

        public string PositionY { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }

        public string Background { get; set; }

        public int Opacity { get; set; }

        public int ZIndex { get; set; }

        public int Rotation { get; set; }
        
        public FitModes Fit { get; set; }

        public float Ratio { get; set; }

        public string CssClass { get; set; }

        public float Scale { get; set; }

        /// <summary>
        /// Defaults: position "0","0", full size as "100%", opacity 100 and scale 1. Fit and Ratio
        /// are not set, so they keep the enum's zero value and 0.
        /// </summary>
        public RenderProperties()
        {
            PositionX = "0";
            PositionY = "0";
            Width = "100%";
            Height = "100%";
            Background = "FFFFFF";
            Opacity = 100;
            ZIndex = 0;
            Rotation = 0;
            CssClass = "";
            Scale = 1;
        }

        /// <summary>
        /// Example: ratio 1.5 passed here passes through two chained constructors and ends with
        /// rotation 0, Fit Meet, CssClass "" and Scale 1.
        /// </summary>
        public RenderProperties(string positionX, string positionY, string width, string height, string background,
            int opacity, int zindex, float ratio) : this(positionX, positionY, width, height, background, opacity, zindex, ratio, 0)
        {
        }

        public RenderProperties(string positionX, string positionY, string width, string height, string background,
            int opacity, int zindex, float ratio, int rotation) : this(positionX, positionY, width, height, background, opacity, zindex, ratio, rotation, FitModes.Meet, "", 1)
        {
        }

        public RenderProperties(string positionX, string positionY, string width, string height, string background, int opacity, int zindex, 
            float ratio, int rotation, FitModes fit, string cssClass, float scale)
        {
            PositionX = positionX;
            PositionY = positionY;
            Width = width;
            Height = height;
            Background = background;
            Opacity = opacity;
            ZIndex = zindex;
            Rotation = rotation;
            Fit = fit;
            Ratio = ratio;
            CssClass = cssClass;
            Scale = scale;
        }

        /// <summary>
        /// Copies every property. All of them are strings, numbers or an enum, so the copy shares
        /// nothing mutable with the source. Id is not copied and stays 0. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public RenderProperties(RenderProperties renderProperties)
        {

            // This constructor is meant to be a deep copy of the passed in object

            PositionX = renderProperties.PositionX;
            PositionY = renderProperties.PositionY;
            Width = renderProperties.Width;
            Height = renderProperties.Height;
            Background = renderProperties.Background;
            Opacity = renderProperties.Opacity;
            ZIndex = renderProperties.ZIndex;
            Rotation = renderProperties.Rotation;
            Fit = renderProperties.Fit;
            Ratio = renderProperties.Ratio;
            CssClass = renderProperties.CssClass;
            Scale = renderProperties.Scale;
            
        }

        /// <summary>
        /// Ratio and Id are left out of the text. Every line, including the last, ends with
        /// Environment.NewLine.
        /// </summary>
        public override string ToString()
        {
            string propString = "RenderProperties " + Environment.NewLine;
            propString += "- PositionX: " + PositionX + Environment.NewLine;
            propString += "- PositionY: " + PositionY + Environment.NewLine;
            propString += "- Width: " + Width + Environment.NewLine;
            propString += "- Height: " + Height + Environment.NewLine;
            propString += "- Background: " + Background + Environment.NewLine;
            propString += "- Opacity: " + Opacity + Environment.NewLine;
            propString += "- ZIndex: " + ZIndex + Environment.NewLine;
            propString += "- Rotation: " + Rotation + Environment.NewLine;
            propString += "- Fit: " + Fit.ToString() + Environment.NewLine;
            propString += "- CssClass: " + CssClass + Environment.NewLine;
            propString += "- Scale: " + Scale + Environment.NewLine;
            return propString;
        }
    }
}
