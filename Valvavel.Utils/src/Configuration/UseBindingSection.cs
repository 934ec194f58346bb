/*
 * Obsolete key-value configuration section that holds endpoint binding names, each read with a
 * fallback name. Because Obsolete is given true, any code that references this class fails to
 * compile. Getters go through ConfigBaseSection.GetValue, and setters go through SetValue, which
 * updates an existing setting or adds a new one.
 */
using System;

namespace Valvavel.Utils.Configuration
{
	[Obsolete("Not used anymore", true)]
    public class UseBindingSection : ConfigBaseSection
    {
        public UseBindingSection() : base()
        {
        }

        public String FileBinding
        {
            // GetValue adds a setting holding the fallback name when the key is absent, so reading
            // a binding also writes it into the section.
            get { return this.GetValue("FileBinding", "SS7FileEndpointConf"); }
            set { this.SetValue("FileBinding", value); }
        }


        public String CoreServiceBinding
        {
            get { return this.GetValue("CoreServiceBinding", "SS7CoreEndpointConf"); }
            set { this.SetValue("CoreServiceBinding", value); }
        }

        public String PlayerBinding
        {
            get { return this.GetValue("PlayerBinding", "SS7PlayerEndpointConf"); }
            set { this.SetValue("PlayerBinding", value); }
        }

        public String PublisherBinding
        {
            get { return this.GetValue("PublisherBinding", "SS7PlayerEndpointConf"); }
            set { this.SetValue("PublisherBinding", value); }
        }

        public String PublisherAdminBinding
        {
            get { return this.GetValue("PublisherAdminBinding", "SS7PlayerEndpointConf"); }
            set { this.SetValue("PublisherAdminBinding", value); }
        }

        public String AutomationBinding
        {
            get { return this.GetValue("AutomationBinding", "SS7AutomationEndpointConf"); }
            set { this.SetValue("AutomationBinding", value); }
        }

        public String StatusBinding
        {
            get { return this.GetValue("StatusBinding", "SS7StatusEndpointConf"); }
            set { this.SetValue("StatusBinding", value); }
        }

        public String MediaServerBinding
        {
            get { return this.GetValue("MediaServerBinding", "SS7MediaServerEndpointConf"); }
            set { this.SetValue("MediaServerBinding", value); }
        }


        public override String SectionName
        {
            get
            {
                // This yields the class name, UseBindingSection, so the section name follows any
                // rename of the class.
                return typeof(UseBindingSection).Name;
            }
        }
    }
}
