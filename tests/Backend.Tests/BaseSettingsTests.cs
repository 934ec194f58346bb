/*
 * Checks BaseSettings through its public calls. A missing setting read through a TypedSettings
 * subclass is stored with its default and type under the key "Category#Name". Setting a value by
 * that key edits the stored entry. A file and Data round trip keeps the force flag. Text that does
 * not parse is kept as Data but gives no keys.
 */
using System.IO;
using System.Linq;
using AldeVel.Models.Settings;
using Xunit;

namespace Backend.Tests
{
    public class BaseSettingsTests
    {
        /// <summary>
        /// Each property reads through Settings.GetValue with a default and a type; the first test
        /// expects SetAllDefault to leave both defaults stored, Port with the type "int".
        /// </summary>
        private class Sample : TypedSettings
        {
            public string Host => Settings.GetValue("Host", "Connection", "localhost", "string");
            public int Port => int.Parse(Settings.GetValue("Port", "Connection", "80", "int"));
        }

        [Fact]
        public void ReadingAMissingSettingStoresItsDefaultUnderCategoryAndName()
        {
            var settings = new BaseSettings();
            settings.To<Sample>().SetAllDefault();

            Assert.Equal(new[] { "Connection#Host", "Connection#Port" }, settings.GetKeys().OrderBy(k => k));
            Assert.Equal("localhost", settings.GetValue("Connection#Host"));
            Assert.Equal("int", settings.GetValues().Single(s => s.Name == "Port").Type);

            settings.SetValue("Host", "example", "Connection");
            Assert.Equal("example", settings.GetValue("Host", "Connection", "other"));
            // A new BaseSettings still answers "localhost" rather than "example", so the change
            // above is not shared between instances.
            Assert.Equal("localhost", new BaseSettings().GetValue("Host", "Connection", "localhost"));
        }

        [Fact]
        public void SettingByKeyChangesTheStoredSettingInPlace()
        {
            var settings = new BaseSettings();
            settings.GetValue("Host", "Connection", "localhost");

            // The "Connection#Host" key reaches the entry stored by the read above rather than
            // adding a second one, as Single then checks.
            settings.SetValue("Connection#Host", "server");

            var only = settings.GetValues().Single();
            Assert.Equal(("Host", "Connection", "server"), (only.Name, only.Category, only.Value));
        }

        [Fact]
        public void RoundTripsThroughFileAndJson()
        {
            var settings = new BaseSettings();
            settings.SetValue("Port", "8080", "Connection", "int", forceSetting: true);
            var file = new FileInfo(Path.GetTempFileName());

            settings.ToFile(file);
            var read = new BaseSettings();
            read.FromFile(file);
            // The copy is built from the read instance's Data string, so the comparison covers
            // both the file and the string round trip, forceSetting included.
            var copy = new BaseSettings(read.Data);

            Assert.Equal(settings.ToJsonString(), copy.ToJsonString());
            Assert.True(copy.GetValues().Single().IsForce);
            copy.RemoveSetting("Port", "Connection");
            Assert.False(copy.HasValue("Port", "Connection"));
        }

        [Fact]
        public void UnreadableTextKeepsItsDataButHasNoKeys()
        {
            // Invalid JSON must neither throw nor lose the text; the last line expects the JSON
            // literal null to give a null Data.
            var settings = new BaseSettings("{ this is not json");

            Assert.Equal("{ this is not json", settings.Data);
            Assert.Empty(settings.GetKeys());
            Assert.Null(new BaseSettings("null").Data);
        }
    }
}
