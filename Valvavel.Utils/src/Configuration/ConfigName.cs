/*
 * Attribute that names a configuration file; BaseConfiguration.Name reads it and appends .config.
 */
using System;

namespace Valvavel.Utils.Configuration
{
    public class ConfigName : Attribute
    {

        private string _name;

        public ConfigName(string name)
        {
            this._name = name;
        }

        public string GetName()
        {
            return this._name;
        }

    }
}
