/*
 * Exercises the XML loaders and savers of Options, Configuration and ExtendedOpenbusOptions
 * against the temporary copy of the test application folder that HostApp makes and removes in
 * Dispose. Round-trip tests save to a new file beside the originals, load it back and compare, so
 * every save must pass its own loader's schema. Loading and editing a configuration also change
 * state that BaseTabPage holds statically (Parameters, IsPrimary), and the secondary-file test
 * goes through the Context singleton, so that test puts the shared state back when it ends.
 */
using System.Xml.Schema;
using Calvoro.CB.SDT.Business;
using Calvoro.CB.SDT.GUI.BaseTabPage;

namespace Calvoro.Tests
{
    /// <summary>Options.xml and Configurations/&lt;Name&gt;.xml load and save; schemas refuse broken files.</summary>
    public sealed class OptionsConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and may
        /// overwrite files such as Main.xml freely.
        /// </summary>
        private readonly HostApp _app = new HostApp();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void Options_LoadSaveRoundTrip_KeepsEverySetting()
        {
            var options = Options.LoadFromXmlDocument(Path.Combine(_app.Dir, "Options.xml"));
            // These values come from the copied Options.xml; the access level is held as a string,
            // not a number.
            Assert.Equal("Cable", options.CommunicationType.Value);
            Assert.Equal("Main.xml", options.Configuration.Value);
            Assert.True(options.IsLocalAuthorization.Value);
            Assert.Equal("2", options.LocalAuthorizationAccessLevel.Value);

            options.OneConnectEnvironment = new OptionsOneConnectEnvironment { Value = "Test" };
            options.WorkOffline.Value = true;
            options.BaudRate.Value = "115200";
            string saved = Path.Combine(_app.Dir, "Saved.xml");
            Options.SaveToXmlDocument(options, saved);
            var again = Options.LoadFromXmlDocument(saved);
            // The two objects are distinct, so this passes only if Options compares its settings,
            // including the three just changed.
            Assert.Equal(options, again);
            Assert.Equal("Test", again.OneConnectEnvironment.Value);

            // A fresh Options (defaults, no OneConnectEnvironment) also passes its own schema.
            Options.SaveToXmlDocument(new Options(), saved);
            Assert.Equal(new Options(), Options.LoadFromXmlDocument(saved));
        }

        [Fact]
        public void Options_Edited_RaisedWhenMarkedDirty()
        {
            var options = new Options();
            int edited = 0;
            options.Edited += () => edited++;
            options.IsDirty = true;
            options.IsDirty = false;
            // Setting IsDirty to true raises Edited once; setting it back to false raises nothing,
            // so the count is 1.
            Assert.Equal(1, edited);
        }

        [Fact]
        public void BrokenFiles_AreRefusedBySchema()
        {
            Assert.Throws<XmlSchemaValidationException>(() => Options.LoadFromXmlDocument(Path.Combine(HostApp.Data, "Options.broken.xml")));
            // The Configuration loader also takes the devices folder in which the device files are
            // looked up.
            Assert.Throws<XmlSchemaValidationException>(() => Configuration.LoadFromXmlDocument(Path.Combine(HostApp.Data, "Configuration.broken.xml"), Path.Combine(_app.Dir, "Devices")));
            Assert.Throws<XmlSchemaValidationException>(() => ExtendedOpenbusOptions.LoadFromXmlDocument(Path.Combine(HostApp.Data, "ExtendedOpenbusOptions.broken.xml")));
            // Each loader refuses the other's file: the schemas name their own root.
            Assert.Throws<XmlSchemaValidationException>(() => Options.LoadFromXmlDocument(Path.Combine(_app.Dir, "Configurations", "Main.xml")));
        }

        [Fact]
        public void Configuration_LoadSaveRoundTrip_AndInitialize()
        {
            string devices = Path.Combine(_app.Dir, "Devices");
            var configuration = Configuration.LoadFromXmlDocument(Path.Combine(_app.Dir, "Configurations", "Main.xml"), devices);
            Assert.Equal("Main", configuration.Name);
            Assert.True(configuration.SupportOpenbus && configuration.SupportLCI);
            // Main.xml holds one device with two views, and loading also initializes it, which the
            // next lines check.
            var device = Assert.Single(configuration.Devices);
            Assert.Equal(new[] { "Table", "Fields" }, device.Views.Select(v => v.Name));
            // Initialize loaded the device's VitalSigns.xml and shared the parameters with the pages.
            Assert.Equal("System.Uptime", device.VitalSigns.VitalSign[0].Params[0].Name);
            // Parameters is static on BaseTabPage, so it holds whatever the last loaded or edited
            // configuration set; the edit test later sets Customer to Workshop.
            Assert.Equal("Test bench", BaseTabPage.Parameters["Customer"]);
            Assert.IsType<TableTabPageAdv>(device.Views[0].Tab);

            string saved = Path.Combine(_app.Dir, "Configurations", "Saved.xml");
            Configuration.SaveToXmlDocument(configuration, saved);
            var again = Configuration.LoadFromXmlDocument(saved, devices);
            Assert.Equal(configuration.Name, again.Name);
            Assert.Equal(new[] { "HOSTBOX" }, again.Devices.Select(d => d.Name));
            Assert.Equal(new[] { "Table", "Fields" }, again.Devices[0].Views.Select(v => v.Name));
            // Parameters are compared as Name=Value strings in order, so both their order and
            // their values must survive the save.
            Assert.Equal(configuration.Parameters.Select(p => p.Name + "=" + p.Value), again.Parameters.Select(p => p.Name + "=" + p.Value));

            // A configuration with nothing in it saves and loads too.
            Configuration.SaveToXmlDocument(new Configuration { Name = "Empty" }, saved);
            // An empty configuration reloads with Devices null, not an empty array.
            Assert.Null(Configuration.LoadFromXmlDocument(saved, devices).Devices);
            configuration.Dispose();
            again.Dispose();
        }

        [Fact]
        public void Configuration_Edit_RaisesEditedAndSaveRaisesSaved()
        {
            string devices = Path.Combine(_app.Dir, "Devices");
            var configuration = Configuration.LoadFromXmlDocument(Path.Combine(_app.Dir, "Configurations", "Main.xml"), devices);
            var events = new List<string>();
            configuration.Edited += e => events.Add("Edited " + e.Configuration.Name);
            configuration.Saved += e => events.Add("Saved " + e.Configuration.Name);

            // A device built in code with one view, shaped like the AutoScan device that
            // auto-detection adds.
            var added = new ConfigurationDevice { Name = "AutoScan", Views = new[] { new ConfigurationDeviceView { Name = "Default" } } };
            Configuration.Edit(configuration, new[] { added }, null, new[] { new ConfigurationParameter { Name = "Customer", Value = "Workshop" } }, devices);
            Assert.True(configuration.IsDirty);
            // The added device lands before the device already in Main.xml.
            Assert.Equal(new[] { "AutoScan", "HOSTBOX" }, configuration.Devices.Select(d => d.Name));
            Assert.Equal("Workshop", BaseTabPage.Parameters["Customer"]);

            Configuration.SaveToXmlDocument(configuration, Path.Combine(_app.Dir, "Configurations", "Main.xml"));
            Assert.False(configuration.IsDirty);
            // Saving clears IsDirty and raises Saved after the Edited that the edit raised, in
            // that order.
            Assert.Equal(new[] { "Edited Main", "Saved Main" }, events);
            configuration.Dispose();
        }

        [Fact]
        public void Configuration_FromASecondaryFile_StaysSecondaryWhenSetAndEdited()
        {
            string secondary = Path.Combine(_app.Dir, "Configurations", "Main Secondary.xml");
            File.Copy(Path.Combine(_app.Dir, "Configurations", "Main.xml"), secondary);
            try
            {
                // As the program loads a file: into the context, which initializes it again; then an edit.
                Context.Instance.ApplicationPath = _app.Dir;
                Context.Instance.Configuration = Configuration.LoadFromXmlDocument(secondary, Context.Instance.DevicePath);
                // Loading from this file leaves BaseTabPage.IsPrimary false, and the later edit
                // must not turn it back to true.
                Assert.False(BaseTabPage.IsPrimary);
                Configuration.Edit(Context.Instance.Configuration, null, null, new[] { new ConfigurationParameter { Name = "Customer", Value = "Workshop" } }, Context.Instance.DevicePath);
                Assert.False(BaseTabPage.IsPrimary);
            }
            finally
            {
                // Clearing the singleton's configuration and setting IsPrimary back to true in
                // finally keeps this test's state out of the other tests even when an assertion
                // fails.
                Context.Instance.Configuration = null;
                BaseTabPage.IsPrimary = true;
            }
        }

        [Fact]
        public void ExtendedOpenbusOptions_LoadSaveRoundTrip()
        {
            var options = ExtendedOpenbusOptions.LoadFromXmlDocument(Path.Combine(_app.Dir, "Devices", "AutoScan", "ExtendedOpenbusOptions.xml"));
            Assert.Equal(2, options.Items.Length);
            Assert.Equal("HOSTBOX", options.Items[1].DeviceName);
            string saved = Path.Combine(_app.Dir, "Ext.xml");
            ExtendedOpenbusOptions.SaveToXmlDocument(options, saved);
            var again = ExtendedOpenbusOptions.LoadFromXmlDocument(saved);
            // Items are compared as pipe-joined strings of their six fields, so every field of
            // every item must survive the save, in the same order.
            Assert.Equal(options.Items.Select(i => $"{i.MinDevice}|{i.MaxDevice}|{i.IdRegister}|{i.Device}|{i.IdRegisterValue}|{i.DeviceName}"),
                again.Items.Select(i => $"{i.MinDevice}|{i.MaxDevice}|{i.IdRegister}|{i.Device}|{i.IdRegisterValue}|{i.DeviceName}"));
        }
    }
}
