/*
 * A named string value; ValvavelMetaData stores these keyed by Name. The empty constructor leaves
 * both properties null.
 */
namespace Valvavel.Shared.Models.Server.MetaData.Base
{
    public sealed class MetaData
    {
        public MetaData(string name, string value)
        {
            Name  = name;
            Value = value;
        }
        public MetaData()
        {

        }

        public string Name { get; set; }
        public string Value { get; set; }
    }
}
