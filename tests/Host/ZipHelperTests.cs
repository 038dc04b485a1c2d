/*
 * Exports the Main configuration to a zip and checks which entries the archive holds. It then
 * imports the zip into a fresh folder and checks that the files come back unchanged, and that a
 * second import over them also succeeds. Small archives written by hand check that import accepts
 * Windows backslash entry names. They also check that it refuses entries outside the
 * Configurations and Devices layout, and entries whose names climb out of the target with "..".
 */
using System.IO.Compression;
using Calvoro.CB.SDT.Business;

namespace Calvoro.Tests
{
    /// <summary>Configuration zip export and import, and the import's refusal of foreign entries.</summary>
    public sealed class ZipHelperTests : IDisposable
    {
        private readonly HostApp _app = new HostApp();

        public void Dispose() => _app.Dispose();

        [Fact]
        public void Export_ThenImport_RestoresConfigurationAndViews()
        {
            string configurations = Path.Combine(_app.Dir, "Configurations"), devices = Path.Combine(_app.Dir, "Devices");
            var configuration = Configuration.LoadFromXmlDocument(Path.Combine(configurations, "Main.xml"), devices);
            string zip = Path.Combine(_app.Dir, "Main.zip");
            // The exporter takes the configuration object together with both root folders, and
            // writes the configuration file and the device and view files it uses.
            ZipHelper.ExportCalvoroSDTZipArvhive(zip, configuration, configurations, devices);

            using (var archive = ZipFile.OpenRead(zip))
            {
                // Separators are normalized first, so the checks hold whichever separator the
                // exporter wrote.
                var names = archive.Entries.Select(e => e.FullName.Replace('\\', '/')).ToList();
                Assert.Contains("Configurations/Main.xml", names);
                Assert.Contains("Devices/HOSTBOX/HOSTBOX.xml", names);
                Assert.Contains("Devices/HOSTBOX/Views/Table/Table.xml", names);
                Assert.Contains("Devices/HOSTBOX/Views/Fields/Fields.xml", names);
                // Only the configured views go in.
                Assert.DoesNotContain(names, n => n.Contains("Views/Production"));
            }

            string target = Path.Combine(_app.Dir, "Imported");
            ZipHelper.ImportCalvoroSDTZipArchive(zip, target);
            // The configuration file is compared as text, so the import must write it back
            // unchanged.
            Assert.Equal(File.ReadAllText(Path.Combine(configurations, "Main.xml")), File.ReadAllText(Path.Combine(target, "Configurations", "Main.xml")));
            Assert.True(File.Exists(Path.Combine(target, "Devices", "HOSTBOX", "Views", "Table", "Table.xml")));
            // Importing again overwrites.
            ZipHelper.ImportCalvoroSDTZipArchive(zip, target);
            configuration.Dispose();
        }

        [Fact]
        public void Import_TakesWindowsEntryNames_AndRefusesForeignEntries()
        {
            string zip = Path.Combine(_app.Dir, "windows.zip");
            // The entry name uses a backslash, and the import must still make a Configurations
            // folder from it.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry(@"Configurations\Workshop.xml").Open()))
                writer.Write("<Configuration Name=\"Workshop\" />");
            string target = Path.Combine(_app.Dir, "Imported");
            ZipHelper.ImportCalvoroSDTZipArchive(zip, target);
            Assert.True(File.Exists(Path.Combine(target, "Configurations", "Workshop.xml")));

            string foreign = Path.Combine(_app.Dir, "foreign.zip");
            using (var archive = ZipFile.Open(foreign, ZipArchiveMode.Create))
            {
                // readme.txt lies outside both known folders, and Devices/Other.xml is not inside
                // any device folder.
                using (var writer = new StreamWriter(archive.CreateEntry("Devices/Other.xml").Open())) writer.Write("x");
                using (var writer = new StreamWriter(archive.CreateEntry("readme.txt").Open())) writer.Write("x");
            }
            string refused = Path.Combine(_app.Dir, "Refused");
            Assert.Throws<ArgumentException>(() => ZipHelper.ImportCalvoroSDTZipArchive(foreign, refused));
            // Not even the target folder was created, so all entries are checked before anything
            // is extracted.
            Assert.False(Directory.Exists(refused));

            string escaping = Path.Combine(_app.Dir, "escaping.zip");
            using (var archive = ZipFile.Open(escaping, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("Devices/../../outside.txt").Open())) writer.Write("x");
            Assert.Throws<IOException>(() => ZipHelper.ImportCalvoroSDTZipArchive(escaping, refused));
            Assert.False(File.Exists(Path.Combine(_app.Dir, "outside.txt")));
        }
    }
}
