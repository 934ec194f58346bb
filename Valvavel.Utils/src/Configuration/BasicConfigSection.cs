using System;
using System.Configuration;
using System.Linq;

namespace Valvavel.Utils.Configuration
{
    /// <summary>
    /// Help class for creating simple key-value configuration sections that basically can hold any amount of setting
    /// and is easily accessible.
    /// 
    /// For this to function properly, configSections in many ways need to be defined in the app.config
    /// </summary>
	[Obsolete("Not used anymore", true)]
    public class BasicConfigSection : ConfigBaseSection
    {
        /// <summary>
        /// Obsolete with error set to true makes any reference to this class a compile error.
        /// Unless the name constructor runs, the section name stays BasicSection.
        /// </summary>
        private String sectionName = "BasicSection";

        public BasicConfigSection(String name)
        {
            this.sectionName = name;
        }

        /// <summary>
        /// Private, so outside code has to supply a section name.
        /// </summary>
        private BasicConfigSection()
        {
        }


		/// <summary>
		/// Access to the configuration by index name. If a configuration of that name doesn't exist
		/// a new configuration is created on that name. On get if no configuration of that name exists, an empty 
		/// string is returned.
		/// </summary>
		/// <param name="name">The namr of the configuration value</param>
		/// <returns>A String</returns>
		public String this[String name]
        {
			// Reading a missing name adds it with an empty value, so a read also changes the
			// section.
			get { return GetValue(name); }
			set { SetValue(name, value); }
        }



        /// <summary>
        /// Every XML section must have an associated name, and this method is implemented in the child class
        /// this way there do not needs to be repetitive information being put in the base class.
        /// </summary>
        public override String SectionName
        {
            get
            {
                return this.sectionName;
            }
        }

    }



	/// <summary>
	/// Model for how one single setting is defined in the config XML file.
	/// Common to all objects is the key name and the value ascociated with it
	/// </summary>
	[Obsolete("Not used anymore", true)]
    public class SettingElement : ConfigurationElement
    {


        private static ConfigurationPropertyCollection s_properties;
        private static ConfigurationProperty s_propName;
        private static ConfigurationProperty s_propValue;

        /// <summary>
        /// Name is required and value is optional, and neither has a default. These properties are
        /// built once and shared by every SettingElement.
        /// </summary>
        static SettingElement()
        {
            // Must be initalized STATICLY (inside the static constructor) in order to function properly
            s_propName = new ConfigurationProperty("name", typeof(String), null, ConfigurationPropertyOptions.IsRequired);
            s_propValue = new ConfigurationProperty("value", typeof(String), null, ConfigurationPropertyOptions.None);
            
            s_properties = new ConfigurationPropertyCollection();
            s_properties.Add(s_propName);
            s_properties.Add(s_propValue);
        }

		/// <summary>
		/// Constructor
		/// </summary>
		public SettingElement() : base()
		{
		}


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public SettingElement(String name, String value) : base()
        {
            // The collection keys elements by Name, so Name must be set before the element is
            // added.
            this.Name = name;
            this.Value = value;
        }


		/// <summary>
		/// Get or set the name of the value in the XML configuration file
		/// </summary>
		public String Name {

            get { return (String)this[s_propName]; }
            set { this[s_propName] = value; }
        }

		/// <summary>
		/// Get or set the value stored in the XML configuration file
		/// </summary>
		public String Value {

            get { return (String)this[s_propValue]; }
            set { this[s_propValue] = value; }
        }


		/// <summary>
		/// Gets the configurable attributes that object contain.
		/// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                // Returns the shared static collection, so every element has exactly the two
                // attributes name and value.
                return s_properties;
            }
        }
    }



	/// <summary>
	/// Easy access to the configuration options, necessary to allow connection to database and logger.
	/// One should always try to make this behaviour controlled through CONTROL and not localized to one file.
	/// </summary>
	[Obsolete("Not used anymore", true)]
    public class SettingElementCollection : ConfigurationElementCollection
    {
        public SettingElementCollection() : base()
        {
        }


        public override ConfigurationElementCollectionType CollectionType
        {
            // BasicMap means no add, remove or clear tags: each setting is written as a plain
            // element.
            get
            {
                // BasicMap is necessary to be used for all configuration files of the same type, so we can stack files
                return ConfigurationElementCollectionType.BasicMap;
            }
        }


		/// <summary>
		/// Get the name of the xml element that holds the collection
		/// </summary>
        protected override String ElementName
        {
            get
            {
                // Each child is written as a setting element, e.g. <setting name="Host"
                // value="x"/>.
                return "setting";
            }
        }

        protected override System.Configuration.ConfigurationPropertyCollection Properties
        {
            get
            {
                // A new, empty collection is returned on every call, so the collection element has
                // no attributes of its own.
                return new ConfigurationPropertyCollection();
            }
        }


        /// <summary>
        /// Use Item[] to access any value in the collection.
        /// </summary>
        /// <param name="index">Index of the setting to fetch</param>
        /// <returns>A SettingElement</returns>
        public SettingElement this[int index]
        {
            get
            {
                return (SettingElement)this.BaseGet(index);
            }

			set
			{
				// An element already at the index is removed first, so the new one takes its place
				// instead of being inserted next to it.
				if (this.BaseGet(index) != null)
				{
					this.BaseRemoveAt(index);
				}

				this.BaseAdd(index, value);
			}
        }

		/// <summary>
		/// Get the value of one setting by name
		/// </summary>
		/// <param name="name">The name of the value to look for</param>
		/// <returns>The SettingElement with the matching name. Null if failed to find it.</returns>
		public SettingElement this[String name]
		{
			get
			{
				// Matches the key from GetElementKey, which is the element's Name.
				return (SettingElement)this.BaseGet(name);
			}
		}


		/// <summary>
		/// Add an element to the configuration file (SXX.config)
		/// </summary>
		/// <param name="item">The setting to save in the configuration file (SXX.config)</param>
		public void Add(SettingElement item)
        {
            this.BaseAdd(item);
        }

		/// <summary>
		/// Remove an element from the configuration file (SXX.config)
		/// </summary>
		/// <param name="item">The element to remove, identified by its key (its Name)</param>
		public void Remove(SettingElement item)
        {
            this.BaseRemove(GetElementKey(item));
        }

		/// <summary>
		/// Remove an element from the configuration file (SXX.config)
		/// </summary>
		/// <param name="index">Index of the element to remove</param>
		public void RemoveAt(int index)
        {
            this.BaseRemoveAt(index);
        }



        /// METHODS -- Setters
        protected override System.Configuration.ConfigurationElement CreateNewElement()
        {
            // The configuration system calls this to build one SettingElement for each setting
            // element it reads from XML.
            return new SettingElement();
        }

        protected override object GetElementKey(System.Configuration.ConfigurationElement element)
        {
            // Elements are keyed by Name, and the string indexer and GetValue lookups depend on
            // this key.
            return ((SettingElement)element).Name;
        }
    }



	/// <summary>
	/// Extended ConfigurationSection that makes it possible to specify any arbitary number of setting
	/// name-value pairs that will also be properly stored. 
	/// 
	/// Remember to add proper tags in the app.config file of the object.
	/// </summary>
	[Obsolete("Not used anymore", true)]
    public abstract class ConfigBaseSection : ConfigurationSection
    {

        private static ConfigurationPropertyCollection s_properties;
        private static ConfigurationProperty s_propArticles;

		/// <summary>
		/// XmlElement name for the element in which we keep the setting-collection
		/// </summary>
        public abstract String SectionName { get; }

		/// <summary>
		/// The empty property name with IsDefaultCollection places the setting elements directly
		/// inside the section element, with no wrapping collection element.
		/// </summary>
		static ConfigBaseSection()
        {
            // Must be initalized STATICLY (inside the static constructor) in order to function properly
            s_propArticles = new ConfigurationProperty("", typeof(SettingElementCollection),
                null, // No default value
				ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired); // settings is required

            s_properties = new ConfigurationPropertyCollection();
            s_properties.Add(s_propArticles);
        }


        public SettingElementCollection Settings
        {
            // All value access in this class goes through this one collection.
            get { return (SettingElementCollection)this[s_propArticles]; }
        }


        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return s_properties;
            }
        }


		/// <summary>
		/// Get the value for a setting with a specific name, 
		/// </summary>
		/// <param name="name">The name of the setting to look for</param>
		/// <param name="defaultValue">A default value, that will be created if no matching name exists.</param>
		/// <returns>The value as a String</returns>
		public String GetValue(String name, String defaultValue)
        {
            // A missing name is stored with the default, so later reads return that stored value
            // even if a different default is passed.
            if (this.Settings[name] == null)
            {
                this.Settings.Add(new SettingElement(name, defaultValue));
            }

            // The lookup runs again after the add, so the element just stored is the one returned.
            return this.Settings[name].Value;
        }

		/// <summary>
		/// Get a value that correspond to the name given, this will return String.Empty if the value doesn't exist.
		/// </summary>
		/// <param name="name">The name of the value to look for in the XML file</param>
		/// <returns>The value for that name.</returns>
		public String GetValue(String name)
        {
			// The default is an empty string, so reading an unknown name stores an empty value.
			return GetValue(name, "");
        }

		/// <summary>
		/// Set a value in the XML file. This value will be loaded in from the file when the client application is started.
		/// </summary>
		/// <param name="name">The name of the value to set</param>
		/// <param name="newValue">The value that must be saved</param>
		public void SetValue(String name, String newValue)
		{
			// An existing element is updated in place, otherwise a new one is added, so this
			// method never makes a second entry for a name.
			if (this.Settings[name] != null)
			{
				this.Settings[name].Value = newValue;
			}
			else
			{
				this.Settings.Add(new SettingElement(name, newValue));
			}
		}


		/// <summary>
		/// Checks wheter a value with the given key exists in the collection.
		/// </summary>
		/// <param name="name">The key of that value we are searching on</param>
		/// <returns>True if the value is set to something in the currents settings file</returns>
		public bool HasValue(String name)
        {
            // Unlike GetValue, this check never adds the name.
            return (this.Settings[name] != null);
        }


		/// <summary>
		/// This saves all value in settings, overwriting and setting properties
		/// </summary>
		public void SaveAll()
        {
            // ducktyping (http://en.wikipedia.org/wiki/Duck_typing) to reset all
            var fields = this.GetType().GetProperties();
            // Reading each public property runs its getter; getters built on GetValue store their
            // defaults for missing names, which fills in the section.
            foreach(var field in fields)
            {
                try
                {
                    // An exception from any getter is swallowed, so one failing property does not
                    // stop the rest.
                    field.GetValue(this,null);                    
                }
                catch
                {

                }
            }
        }


    }
}
