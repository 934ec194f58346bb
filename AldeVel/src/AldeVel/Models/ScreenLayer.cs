/*
 * Places one Layer on one Screen and adds per-placement render and effect properties, a layer
 * profile, direct text, and normal and touch triggers with their actions.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Common;

namespace AldeVel.Models
{
    public class ScreenLayer : Resource
    {
        [Changable]
        public Layer Layer { get; set; }
        [Changable]
        public Screen Screen { get; set; }

        [Updatable]
        public RenderProperties RenderProperties { get; set; }

        [Updatable]
        public EffectProperties EffectProperties { get; set; }

        [Changable]
        public LayerProfile LayerProfile { get; set; }

        public string DirectText { get; set; }

        [Changable]
        public Trigger Trigger { get; set; }

        [Changable]
        public Trigger TouchTrigger { get; set; }

        public TriggerActions TriggerAction { get; set; }

        public TriggerActions TouchTriggerAction { get; set; }

        public bool ShowEmptyLayer { get; set; }
        public ScreenLayer()
        {
        }

        /// <summary>
        /// Sets only the id and the two links; render, effect, profile and trigger data stay unset
        /// until assigned.
        /// </summary>
        public ScreenLayer(int id, Layer layer, Screen screen)
        {
            this.Id = id;
            this.Screen = screen;
            this.Layer = layer;
        }
    }
}
