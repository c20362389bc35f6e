/*
 * Tests that start the built ThunderboltUpdater executable as a child process in a fresh temporary
 * folder, with HOST_MACHINE pointing at a PC file that the test writes. They then check the exit
 * code, console output, updater.log, shutdown.log and the rewritten PC file. Run writes the PC
 * text, launches the program and returns its exit code and standard output. WriteImage writes a
 * version 58.00 image for a given SSID.
 */
using System;
using System.Diagnostics;
using System.IO;
using FwUpdaterCore.Properties;
using Xunit;

namespace ThunderboltUpdaterCmd.Tests
{
    /// <summary>
    /// Runs the built program (its apphost, with the stand-in shutdown.exe beside it) in a new
    /// working folder, on a stand-in PC file written by the test.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Two controllers share SSID 8A12 at 56.00, so one image fits both and each per-controller
        /// success message appears twice.
        /// </summary>
        const string HpPc = "Manufacturer=HP\nController=Tbt A;8A12;56.00\nController=Tbt B;8A12;56.00\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string m_dir = Directory.CreateTempSubdirectory("tbt").FullName;

        string PcFile
        {
            get { return Path.Combine(m_dir, "pc.txt"); }
        }

        (int Code, string Output) Run(string pc, params string[] args)
        {
            // A null pc leaves the previous file in place, so a second run sees the versions that
            // the first run flashed.
            if (pc != null)
            {
                File.WriteAllText(PcFile, pc);
            }
            var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "ThunderboltUpdater"), args)
            {
                WorkingDirectory = m_dir,
                RedirectStandardOutput = true,
            };
            // Set even when pc is null, so the program always reads this folder's pc.txt and never
            // the machine.txt beside the program.
            start.Environment["HOST_MACHINE"] = PcFile;
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        string WriteImage(string ssid)
        {
            string image = Path.Combine(m_dir, "image.bin");
            File.WriteAllText(image, "Ssid=" + ssid + "\nVersion=58.00\n");
            return image;
        }

        [Fact]
        public void UnsupportedPcIsRefusedBeforeTheArgumentsAreRead()
        {
            var (code, output) = Run("Manufacturer=Dell\n", "-d");
            Assert.Equal(1, code);
            Assert.Contains(Resource.UtilityForHpSystemUsesOnly, output);
            Assert.DoesNotContain("Usage", output);
        }

        [Fact]
        public void WrongArgumentsPrintTheHelp()
        {
            // Each case must give exit code 1 and the usage text: no arguments, an unknown flag, a
            // value after -d, a value after -u without -r, and two paths after -r.
            string[][] cases = { new string[0], new[] { "-x" }, new[] { "-d", "x" }, new[] { "-u", "x" }, new[] { "-u", "-r", "a", "b" } };
            foreach (string[] args in cases)
            {
                var (code, output) = Run(HpPc, args);
                Assert.Equal(1, code);
                Assert.Contains("Update Utility Usage", output);
            }
        }

        [Fact]
        public void DisplayListsTheControllersAndLogsThem()
        {
            var (code, output) = Run(HpPc, "--display");
            Assert.Equal(0, code);
            string log = File.ReadAllText(Path.Combine(m_dir, "updater.log"));
            foreach (string line in new[] { "ThunderboltUpdater 1.0", "Tbt A | Version: 56.00", "Tbt B | Version: 56.00", "return code 0" })
            {
                Assert.Contains(line, output);
                Assert.Contains(line, log);
            }
        }

        [Fact]
        public void DisplayFailsWhenTheControllersCannotBeRead()
        {
            var (noneCode, noneOutput) = Run("Manufacturer=HP\n", "-d");
            Assert.NotEqual(0, noneCode);
            Assert.Contains(Resource.TbtControllerDetectFail, noneOutput);

            // The controller line has two fields instead of three, so Controllers throws. The
            // lower-case manufacturer also checks that IsSupported ignores case.
            var (badCode, badOutput) = Run("Manufacturer=hewlett-packard\nController=Tbt A;8A12\n", "-d");
            Assert.NotEqual(0, badCode);
            // A load failure and finding no controllers must give different exit codes.
            Assert.NotEqual(noneCode, badCode);
            Assert.Contains(Resource.TbtControllerLoadFail, badOutput);
        }

        [Fact]
        public void SsidListsEachControllersSsid()
        {
            var (code, output) = Run(HpPc.Replace("Tbt B;8A12", "Tbt B;9B34"), "-s");
            Assert.Equal(0, code);
            Assert.Contains("Tbt A | SSID: 8A12", output);
            Assert.Contains("Tbt B | SSID: 9B34", output);
        }

        [Fact]
        public void UpdateFlashesTheDefaultImageIntoEachController()
        {
            var (code, output) = Run(HpPc, "-u");
            Assert.Equal(0, code);
            // Splitting on the message and subtracting one counts how often it appears: two
            // controllers give three pieces, so the count is 2.
            Assert.Equal(2, output.Split(string.Format(Resource.FwUpdateComplete, "56.00", "57.00")).Length - 1);
            Assert.Contains(Resource.FwUpdateSuccess, output);

            var (_, display) = Run(null, "-d");
            Assert.Contains("Tbt A | Version: 57.00", display);
            Assert.Contains("Tbt B | Version: 57.00", display);
        }

        [Fact]
        public void UpdateWithRebootRestartsOnlyAfterAGoodUpdate()
        {
            var (code, output) = Run(HpPc, "-u", "-r", WriteImage("8A12"));
            Assert.Equal(0, code);
            Assert.Contains(string.Format(Resource.FwUpdateComplete, "56.00", "58.00"), output);
            // shutdown.log in the working folder must hold the arguments that Init passes, with
            // delayMs / 1000 seconds, here 15.
            Assert.Contains("Windows will reboot in 15 sec", output);
            Assert.Contains("/r /t 15", File.ReadAllText(Path.Combine(m_dir, "shutdown.log")));
        }

        [Fact]
        public void UpdateWithAnImageForAnotherSsidFailsAndDoesNotRestart()
        {
            var (code, output) = Run(HpPc, "--update", "--reboot", WriteImage("9B34"));
            Assert.NotEqual(0, code);
            Assert.Contains(Resource.FwUpdateFaile, output);
            Assert.DoesNotContain("reboot in", output);
            Assert.False(File.Exists(Path.Combine(m_dir, "shutdown.log")));
            // Flash throws on the SSID mismatch before it writes anything, so pc.txt still holds
            // the original line.
            Assert.Contains("Tbt A;8A12;56.00", File.ReadAllText(PcFile));
        }

        [Fact]
        public void UpdateWithAMissingImageStopsBeforeFlashing()
        {
            var (code, output) = Run(HpPc, "-u", "-r", Path.Combine(m_dir, "missing.bin"));
            Assert.NotEqual(0, code);
            Assert.Contains(Resource.FilePackageErrorUnpacking, output);
            // FirmwareImage.Load fails before the loop starts, so no controller gets the ready
            // message.
            Assert.DoesNotContain(Resource.TbtUpdateStartReady, output);
            Assert.False(File.Exists(Path.Combine(m_dir, "shutdown.log")));
        }
    }
}
