using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DranoRex;
using Microsoft.Win32;
using Xunit;

namespace DranoRex.Tests
{
    // The manager's lists, the device file and the current folder belong to the whole process.
    [CollectionDefinition("Manager", DisableParallelization = true)]
    public class ManagerCollection { }

    [Collection("Manager")]
    public class ManagerTests : IDisposable
    {
        // Touch screen 0 is calibrated to Windows monitor 2 (video index 1); touch screen 1 is not.
        private const string Devices =
            "touch 1 2 1 3 258 1520\n" +
            "touch 0 0 0 0 258 87\n" +
            "monitor 1 SN-0001 80 0 100 50 0 100 1 2 15 48 31\n" +
            "monitor 2 SN-0002 60 10 90 45 0 100 0 3 7 51 30\n";

        private readonly string dir = Path.Combine(Path.GetTempPath(), "dranorex-" + Guid.NewGuid());
        private readonly string previousFolder = Directory.GetCurrentDirectory();
        private readonly CObsalinIdsMngr mngr;

        public ManagerTests()
        {
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            UseDevices(Devices);
            mngr = new CObsalinIdsMngr();
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(dir, true);
        }

        // A new device file each time, so that the driver reads it afresh.
        private void UseDevices(string devices)
        {
            string file = Path.Combine(dir, "devices-" + Guid.NewGuid() + ".txt");
            File.WriteAllText(file, devices);
            Environment.SetEnvironmentVariable("OBSALIN_DEVICES", file);
        }

        // A script that records its folder and arguments in "record", then exits with exitCode.
        private static void Script(string path, int exitCode)
        {
            string record = Path.Combine(Directory.GetCurrentDirectory(), "record");
            File.WriteAllText(path, "#!/bin/sh\necho \"$PWD $*\" >> '" + record + "'\nexit " + exitCode + "\n");
            Process.Start("chmod", "+x '" + path + "'").WaitForExit();
        }

        // What the scripts recorded, once it has that many lines.
        private string Record(int lines = 1)
        {
            for (int i = 0; i < 100 && (!File.Exists("record") || File.ReadAllLines("record").Length < lines); i++)
                Thread.Sleep(50);
            return File.ReadAllText("record").Trim();
        }

        [Fact]
        public void OpeningTheManagerListsTheDevicesAndMapsThem()
        {
            Assert.Equal(2, CObsalinIdsMngr.tList.Count);
            Assert.Equal(2, CObsalinIdsMngr.vList.Count);
            Assert.True(CObsalinIdsMngr.tList[0].bCalibrated);
            Assert.Equal(1, CObsalinIdsMngr.tList[0].nVideoIndex);
            Assert.False(CObsalinIdsMngr.tList[1].bCalibrated);
            Assert.Equal(0, CObsalinIdsMngr.tList[1].nVideoIndex);
            Assert.Equal(0, CObsalinIdsMngr.vList[1].nScreenIndex);
            // The uncalibrated screen reports video index 0 but never maps to that monitor.
            Assert.Equal(-1, CObsalinIdsMngr.vList[0].nScreenIndex);

            // With no touch screens at all, no monitor maps to one.
            UseDevices(Devices.Substring(Devices.IndexOf("monitor")));
            var monitorsAlone = new CObsalinIdsMngr();
            Assert.Equal(-1, CObsalinIdsMngr.vList[1].nScreenIndex);
            GC.KeepAlive(monitorsAlone);
        }

        [Fact]
        public void CollectingAnEarlierManagerLeavesTheDevicesOfTheNewer()
        {
            var earlier = new Thread(() => new CObsalinIdsMngr());
            earlier.Start();
            earlier.Join();
            var newer = new CObsalinIdsMngr();

            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.Equal(2, CObsalinIdsMngr.tList.Count);
            Assert.Equal(2, CObsalinIdsMngr.vList.Count);
            GC.KeepAlive(newer);
        }

        [Fact]
        public void UpdateMappingFollowsTheCalibrationAsItIsNow()
        {
            UseDevices(Devices.Replace("touch 1 2", "touch 1 1"));
            mngr.updateMappingInfo();

            Assert.Equal(0, CObsalinIdsMngr.tList[0].nVideoIndex);
            Assert.Equal(0, CObsalinIdsMngr.vList[0].nScreenIndex);
            Assert.Equal(-1, CObsalinIdsMngr.vList[1].nScreenIndex);
        }

        [Fact]
        public void EnableDebugInTheRegistrySwitchesTracing()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Obsalin Touch Solutions"))
            {
                key.SetValue("EnableDebug", "1");
                new CObsalinIdsMngr();
                Assert.True(CObsalinIdsMngr.m_bDebugTrace);
                key.SetValue("EnableDebug", "0");
                new CObsalinIdsMngr();
                Assert.False(CObsalinIdsMngr.m_bDebugTrace);
                key.DeleteValue("EnableDebug");
            }
        }

        [Fact]
        public void TouchScreensSwitchTouchAndBeepAndReadDiagnostics()
        {
            CTouch ts = CObsalinIdsMngr.tList[0];

            Assert.Equal(2, CTouch.getTouchScreenCount());
            Assert.True(ts.enableTouch(false));
            Assert.False(ts.isEnableTouch());
            Assert.True(ts.enableTouch(true));
            Assert.True(ts.isEnableTouch());
            Assert.True(ts.enableBeep(false));
            var diag = new CObsalinMtApi.OBSALIN_DIAGNOSTICS();
            Assert.True(ts.getTouchDiagnostics(ref diag));
            Assert.Equal(new uint[] { 3, 258, 1520 }, new[] { diag.ControllerStatus, diag.FirmwareVersion, diag.TouchCount });
            Assert.False(new CTouch(2).enableTouch(true));
        }

        [Fact]
        public void DriverDefaultsStartTheToolWithoutWaiting()
        {
            Directory.CreateDirectory(@"C:\Program Files\Obsalin Touch Solutions");
            Script(@"C:\Program Files\Obsalin Touch Solutions\ObsalinDriverDefaults.exe", 1);

            Assert.True(CObsalinIdsMngr.tList[0].applyDriverDefaults());
            Assert.Equal(Path.Combine(dir, @"C:\Program Files\Obsalin Touch Solutions") + " -w", Record());
        }

        [Fact]
        public void MonitorsReportAndChangeTheirSettings()
        {
            CVideo v = CObsalinIdsMngr.vList[1];
            uint value = 0;
            string text = "";

            Assert.Equal(2, CVideo.getVideoCount());
            Assert.Equal(0u, v.setVideoPowerMode(CObsalinMtApi.MONITOR_POWER.MONITOR_POWER_ON));
            Assert.Equal(0u, v.getVideoPowerStatus(ref value));
            Assert.Equal(1u, value);
            Assert.Equal(87u, v.setVideoPowerMode(CObsalinMtApi.MONITOR_POWER.MONITOR_POWER_LOW));
            Assert.Equal(0u, v.setBrightness(70));
            Assert.Equal(87u, v.setBrightness(95));
            Assert.Equal(0u, v.getBrightness(ref value));
            Assert.Equal(70u, value);
            Assert.Equal(0u, v.setContrast(20));
            Assert.Equal(0u, v.getContrast(ref value));
            Assert.Equal(20u, value);
            Assert.Equal(0u, v.getFirmwareVersion(ref text));
            Assert.Equal("3.7", text);
            text = "";
            Assert.Equal(0u, v.getSerial(ref text));
            Assert.Equal("SN-0002", text);
            Assert.Equal(0u, v.getVideoCpuTemp(ref value));
            Assert.Equal(51u, value);
            Assert.Equal(0u, v.getMonitorAmbientTemp(ref value));
            Assert.Equal(30u, value);
            Assert.Equal(0u, v.applyVideoDefaults());
            v.getBrightness(ref value);
            Assert.Equal(60u, value);
        }

        [Fact]
        public void DriverPackageIsInstalledAndUninstalledBySetupPrograms()
        {
            string pkg = Path.Combine(dir, "pkg");
            Directory.CreateDirectory(pkg);
            Script(pkg + @"\ObsalinSetup.exe", 0);
            Assert.True(CObsalinIdsMngr.installObsalinDriverPkg(pkg, true));
            Assert.False(CObsalinIdsMngr.installObsalinDriverPkg(dir, true));

            Directory.CreateDirectory(@"\Obsalin Touch Solutions\");
            Script(@"\Obsalin Touch Solutions\\ObsalinX.exe", 3);
            Assert.False(CObsalinIdsMngr.uninstallObsalinDriverPkg(true));

            Assert.Equal(pkg + " /S /iu /ia\n" + Path.Combine(dir, @"\Obsalin Touch Solutions\") + " /S /U", Record(2));
            Assert.Equal(0u, CObsalinIdsMngr.rebootIDS());
        }

        [Fact]
        public void VersionsOfTheLibraryAndTheInstalledFiles()
        {
            string dll = typeof(CObsalinIdsMngr).Assembly.Location;
            string sys = @"C:\Program Files\Obsalin Touch Solutions\" + (Environment.Is64BitOperatingSystem ? @"\amd64\" : @"\i386\");
            foreach (string file in new[] { "ObsalinX.exe", "ObsalinConfig.exe" })
                File.Copy(dll, @"C:\Program Files\Obsalin Touch Solutions\" + file);
            foreach (string file in new[] { "ObsalinBus.sys", "ObsalinMTUsb.sys", "ObsalinMTSer.sys", "ObsalinMTApr.sys" })
                File.Copy(dll, sys + file);
            string[] v = new string[6];

            mngr.getComponentsVersionInfo(ref v[0], ref v[1], ref v[2], ref v[3], ref v[4], ref v[5]);

            Assert.All(v, version => Assert.Equal("1.0.0.0", version));
            Assert.Equal("1.0.0", mngr.getVersion(true));
            Assert.Equal("1.0.0.0", mngr.getVersion(false));
            Assert.StartsWith("1.0.0", mngr.getProductVersion(dll));
            Assert.Equal("", mngr.getProductVersion(Path.Combine(dir, "missing.exe")));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), mngr.getDate());
        }

        [Fact]
        public void CaptureScreenCopiesThePrimaryScreen()
        {
            using (var form = new Form { BackColor = Color.Red, FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(40, 60, 200, 150) })
            {
                form.Show();
                for (int i = 0; i < 20; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(25);
                }
                using (var image = (Bitmap)CObsalinIdsMngr.vList[0].CaptureScreen())
                {
                    Assert.Equal(Screen.PrimaryScreen.Bounds.Size, image.Size);
                    Assert.Equal(Color.Red.ToArgb(), image.GetPixel(45, 65).ToArgb());
                    Assert.Equal(Color.Red.ToArgb(), image.GetPixel(235, 205).ToArgb());
                    Assert.NotEqual(Color.Red.ToArgb(), image.GetPixel(35, 55).ToArgb());
                }
            }
        }

        [Fact]
        public void TabletInputServiceIsStoppedThenStartedAndTheCursorPutBack()
        {
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("SC_EXE_LOG", Path.Combine(dir, "record"));
            IntPtr cursor = CUtils.LoadCursor(IntPtr.Zero, 32512);
            CUtils.SetCursor(cursor);

            CObsalinIdsMngr.restartTabletInputService();

            Assert.Equal(cursor, CUtils.SetCursor(cursor));
            Assert.Equal("STOP TabletInputService\nSTART TabletInputService", Record(2));
        }

        [Fact]
        public void ShowCursorTakesTheCounterAcrossZero()
        {
            // The counter starts at 0: showing ends at 2, hiding from there at -2, showing from -3 at 1.
            mngr.showCursor(true);
            mngr.showCursor(false);
            Assert.Equal(-3, CUtils.ShowCursor(false));
            mngr.showCursor(true);
            Assert.Equal(0, CUtils.ShowCursor(false));
        }
    }
}
