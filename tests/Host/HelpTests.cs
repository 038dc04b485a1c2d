/*
 * Checks that a view's help is opened by running xdg-open with the help file's path, using a fake
 * xdg-open placed first on PATH that writes its arguments to a file.
 */
using System.Threading;
using Calvoro.CB.SDT.Business;

namespace Calvoro.Tests
{
    /// <summary>BaseTabPage.ShowHelp hands the view folder's help file to the desktop's opener.</summary>
    public sealed class HelpTests : IDisposable
    {
        private readonly HostApp _app = new HostApp();
        /// <summary>
        /// PATH is saved here and put back in Dispose, since the test puts its own bin folder in
        /// front of it.
        /// </summary>
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _path);
            _app.Dispose();
        }

        [Fact]
        public void ShowHelp_OpensHelpPdfOfTheView()
        {
            // A stand-in opener that notes what it was asked to open.
            string bin = Path.Combine(_app.Dir, "bin"), opened = Path.Combine(_app.Dir, "opened.txt");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" > \"" + opened + "\"\n");
            // The script must be executable to be found and run through PATH.
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + _path);

            var view = new ConfigurationDeviceView { Name = "Table" };
            view.Initialize(HostApp.Device, null, null, null, true);
            view.Tab.ShowHelp();
            Assert.True(SpinWait.SpinUntil(() => File.Exists(opened), 5000));
            Assert.Equal(Path.Combine(HostApp.StartupDevice, "Views", "Table", "help.pdf"), File.ReadAllText(opened).Trim());

            // A view without help opens nothing.
            File.Delete(opened);
            var fields = new ConfigurationDeviceView { Name = "Fields" };
            fields.Initialize(HostApp.Device, null, null, null, true);
            fields.Tab.ShowHelp();
            // The note from the first view was deleted beforehand, and nothing signals a call
            // here, so the pause gives an opener time to run if one were started.
            Thread.Sleep(500);
            Assert.False(File.Exists(opened));
        }
    }
}
