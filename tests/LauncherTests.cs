// The launcher (013) run for real under mono in a temp folder, beside a stand-in Calvoro.CB.SDT.GUI.exe
// compiled here that writes the arguments it gets to args.txt.
using System.CodeDom.Compiler;
using System.Diagnostics;
using Microsoft.CSharp;

namespace Calvoro.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Makes a new temp folder holding a copy of the built launcher and a small freshly
        /// compiled GUI executable. That executable writes its arguments to args.tmp and only then
        /// renames the file to args.txt, so args.txt never appears half-written. The compile must
        /// report no errors.
        /// </summary>
        private static string Prepare()
        {
            // Eight hex digits of a new Guid keep the folders of repeated or parallel runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            // The launcher is found by a relative path from the test assembly's folder, so the app
            // build must sit there before the tests run.
            string launcher = Path.Combine(Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location), "../../bin/app/Calvoro.CB.SDT.AppLauncher.exe");
            File.Copy(launcher, Path.Combine(dir, "Calvoro.CB.SDT.AppLauncher.exe"));
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "Calvoro.CB.SDT.GUI.exe") };
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class P { static void Main(string[] a) { string d = System.AppDomain.CurrentDomain.BaseDirectory;" +
                " System.IO.File.WriteAllLines(d + \"/args.tmp\", a); System.IO.File.Move(d + \"/args.tmp\", d + \"/args.txt\"); } }");
            Assert.Empty(result.Errors);
            return dir;
        }

        /// <summary>
        /// Appends the argument string unquoted, so callers quote any argument that holds spaces.
        /// It waits up to 30 s for the launcher to exit. It then polls up to 100 × 100 ms = 10 s
        /// for args.txt, because the GUI started by the launcher may still be running. If the file
        /// never appears, ReadAllLines throws and the test fails.
        /// </summary>
        private static string[] RunLauncher(string dir, string args)
        {
            using var launcher = Process.Start(new ProcessStartInfo("mono", $"\"{dir}/Calvoro.CB.SDT.AppLauncher.exe\" {args}") { UseShellExecute = false });
            Assert.True(launcher.WaitForExit(30000));
            string file = Path.Combine(dir, "args.txt");
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                System.Threading.Thread.Sleep(100);
            return File.ReadAllLines(file);
        }

        [Fact]
        public void WaitsForOldInstanceEndsItAndHandsOnArgsAndUnzip()
        {
            string dir = Prepare();
            // A 60 s sleep process acts as the running old instance whose pid is passed to the
            // launcher.
            using var old = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            var watch = Stopwatch.StartNew();

            // The switch is passed as -UNZIP and is expected back as /unzip; the path with a space
            // must arrive as one argument.
            string[] got = RunLauncher(dir, $"/pid={old.Id} \"/args=/config=Default\" \"-UNZIP={dir}/my export.zip\"");

            Assert.True(watch.Elapsed.TotalSeconds >= 9, "the launcher waited for the old instance");
            Assert.True(old.WaitForExit(5000), "the old instance was ended");
            Assert.Equal(new[] { "/config=Default", $"/unzip={dir}/my export.zip" }, got);
        }

        [Theory]
        [InlineData("/pid=notanumber")]
        [InlineData("/pid=2147483000")]
        public void BadPidStillStartsTheGui(string pid)
        {
            string dir = Prepare();
            var watch = Stopwatch.StartNew();

            // With a pid that is not a number, or one that names no running process, the launcher
            // must still start the GUI with the handed-on arguments and finish well under the 9 s
            // wait.
            string[] got = RunLauncher(dir, pid + " /args=/x");

            Assert.True(watch.Elapsed.TotalSeconds < 9);
            Assert.Equal(new[] { "/x" }, got);
        }
    }
}
