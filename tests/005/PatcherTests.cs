/*
 * Runs the built patcher as a separate mono process and checks its effects from outside. HOME
 * points to a scratch folder whose file-based Mono registry names the gateway folder. The tests
 * check which files the patcher removes, whether it stops a running helper and starts the main
 * program, and, on failure, which windows it shows. Those windows are found and clicked through
 * xdotool. Each test copies the patcher's build output and a main-program stub into fresh folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>Runs the built patcher as its users do (its own start, on the test run's X display), with HOME in a scratch folder.</summary>
    public class PatcherTests
    {
        /// <summary>
        /// Each test gets its own instance, and so a new root.
        /// </summary>
        readonly string root = Repo.Scratch("patcher");
        string Patcher => Path.Combine(root, "patcher");
        /// <summary>
        /// Ends with "/" because file paths are built by appending names, and the registry value
        /// carries the same form.
        /// </summary>
        string Gateway => Path.Combine(root, "gateway") + "/";

        public PatcherTests()
        {
            Directory.CreateDirectory(Patcher);
            Directory.CreateDirectory(Gateway);
            // Copies the whole build output, including the patch executable that the failure test
            // deletes.
            foreach (var f in Directory.GetFiles(Repo.Bin("005_EvbeZo")))
                File.Copy(f, Path.Combine(Patcher, Path.GetFileName(f)));
            File.Copy(Path.Combine(Repo.Bin("stubs/PharmNavi"), "PharmNavi.exe"), Gateway + "PharmNavi.exe");
            // HKCU\Software\Evnotec\Gateway "Path", in Mono's registry under $HOME.
            string key = Path.Combine(root, "home/.mono/registry/CurrentUser/software/evnotec/gateway");
            Directory.CreateDirectory(key);
            // Mono keeps each registry key as a folder, with its values in values.xml; this gives
            // the key a string value "Path" holding the gateway folder.
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Path\" type=\"string\">" + Gateway + "</value></values>");
        }

        /// <summary>
        /// Runs from the root with HOME overridden, so the patcher reads the scratch registry.
        /// </summary>
        Process StartPatcher() => Repo.Start(Path.Combine(Patcher, "EvbeZo.exe"), "", root, ("HOME", Path.Combine(root, "home")));

        [Fact]
        public void PatchesTheGatewayAndRelaunchesIt()
        {
            var pharmUtil = Gateway + "PharmUtil";
            // sleep, copied under the helper's name and run for 120 seconds, is still running when
            // the patcher is expected to stop it.
            File.Copy("/bin/sleep", pharmUtil);
            using (var running = Process.Start(pharmUtil, "120"))
            using (var p = StartPatcher())
            {
                Assert.True(p.WaitForExit(90000), "the patcher should close itself");
                Assert.True(running.HasExited, "PharmUtil should be stopped");
            }
            Assert.False(File.Exists(Path.Combine(Patcher, "Bradalio_PatchFiles.exe")));
            Assert.False(File.Exists(Gateway + "Bradalio_PatchFiles.exe"));
            // The patch writes the INI as it ends; the patcher waits for it, reads it and deletes it.
            Assert.False(File.Exists(Gateway + "Bradalio_PatchVersion.ini"));
            // The log appears once the started main program runs, which can come after the patcher
            // exits, so it is polled for.
            Assert.True(Repo.WaitFor(() => File.Exists(Gateway + "PharmNavi.log"), 10000));
        }

        [Fact]
        public void FailureIsShownAndOkClosesTheForm()
        {
            // Without the patch executable, the patcher takes its failure path.
            File.Delete(Path.Combine(Patcher, "Bradalio_PatchFiles.exe"));
            using (var p = StartPatcher())
            {
                string ok = null;
                // The lambda stores the button's id so it can be clicked below.
                Assert.True(Repo.WaitFor(() => (ok = Window("확인")) != null, 90000), "the OK button should be shown");
                Assert.NotNull(Window("[업데이트실패] 다음에 다시 시도해주세요."));
                Assert.False(p.HasExited);
                Assert.True(File.Exists(Gateway + "PharmNavi.log"), "the main program is started after a failure too");
                Assert.False(File.Exists(Gateway + "Bradalio_PatchFiles.exe"));

                // Clicks a point inside the button's own window.
                Xdotool("mousemove --window " + ok + " 10 10 click 1");
                Assert.True(p.WaitForExit(10000), "OK should close the form");
            }
        }

        /// <summary>The id of the visible X window (Mono makes one per control) with this title, or null.</summary>
        static string Window(string title) =>
            Xdotool("search --onlyvisible --name .").Split('\n').Select(id => id.Trim())
                .FirstOrDefault(id => id != "" && Xdotool("getwindowname " + id).Trim() == title);

        /// <summary>
        /// Returns only xdotool's standard output, read in full before waiting for it to exit.
        /// </summary>
        static string Xdotool(string args)
        {
            var psi = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
