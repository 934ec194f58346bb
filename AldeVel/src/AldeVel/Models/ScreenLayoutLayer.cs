/*
 * Defines one layer slot inside a ScreenLayout. It has the same layer, render, effect, profile,
 * text and trigger fields as ScreenLayer, plus a default channel and a free-form Properties
 * dictionary.
 */
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class ScreenLayoutLayer : Entity
    {
        #region Properties

        public Layer Layer { get; set; }

        public RenderProperties RenderProperties { get; set; }

        public EffectProperties EffectProperties { get; set; }

        public LayerProfile LayerProfile { get; set; }

        public string DirectText { get; set; }

        public Trigger Trigger { get; set; }

        public Trigger TouchTrigger { get; set; }

        public TriggerActions TriggerAction { get; set; }

        public TriggerActions TouchTriggerAction { get; set; }

        public bool ShowEmptyLayer { get; set; }

        public ScreenLayout ScreenLayout { get; set; }
        public Layer DefaultChannel { get; set; }

        /// <summary>
        /// Neither constructor creates Properties, so it is null until assigned.
        /// </summary>
        public IDictionary<string, object> Properties { get; set; }
        #endregion Properties

        #region Constructors
        public ScreenLayoutLayer()
        {
        }

        /// <summary>
        /// The parameters share the property names, so this. is needed on the left side; without
        /// it, each line would assign a parameter to itself. EffectProperties, DirectText,
        /// TouchTrigger and TouchTriggerAction are not set here.
        /// </summary>
        public ScreenLayoutLayer(int id, Layer Layer, RenderProperties RenderProperties, LayerProfile LayerProfile, Trigger Trigger, TriggerActions TriggerAction, ScreenLayout ScreenLayout, Layer defaultChannel)
        {
            Id = id;
            this.Layer = Layer;
            this.RenderProperties = RenderProperties;
            this.LayerProfile = LayerProfile;
            this.Trigger = Trigger;
            this.TriggerAction = TriggerAction;
            this.ScreenLayout = ScreenLayout;
            DefaultChannel = defaultChannel;
        }
        #endregion End of Constructors
    }
}
