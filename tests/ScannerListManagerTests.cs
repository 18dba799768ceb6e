/*
 * Tests LantavoScannerListManager by building a throwaway scanner folder on disk and calling
 * Initialize on it. Each subfolder holds XML whose root is LantavoScannerInfo and whose children
 * describe one scanner. The tests then check what AvailableScanners reports: device names,
 * resolved resource and ICC paths, and the Installed flag. Installed is compared against a
 * DriverDesc value that AddDriver writes to the registry. The RegistryFolder class fixture sets
 * MONO_REGISTRY_PATH, so under Mono those registry writes go to a temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using De.DalnoVel;
using De.Lantavo.Common.Model;
using De.Lantavo.Exceptions;
using Microsoft.Win32;
using Xunit;

namespace De.DalnoVel.Tests
{
    public class ScannerListManagerTests : IClassFixture<ScannerListManagerTests.RegistryFolder>, IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test scans its own empty GUID-named
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// The fixture argument is unused; taking it makes xUnit build the registry redirect before
        /// any test runs.
        /// </summary>
        public ScannerListManagerTests(RegistryFolder registry)
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the scanner subfolders and XML files the
            // test wrote.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void InitializeListsScannerDescriptionsButNotReaderModules()
        {
            Scanner("a", "<DeviceName>A</DeviceName>", "");
            Scanner("b", "", "");
            // module.xml sits next to b's scanner.xml and carries only a ReaderModule header.
            File.WriteAllText(Path.Combine(_folder, "b", "module.xml"), "<LantavoScannerInfo><Header><ReaderModule><Name>R</Name></ReaderModule></Header></LantavoScannerInfo>");

            var scanners = Initialize().AvailableScanners.ToList();

            // Two names, not three, show that module.xml added no scanner; b's empty
            // ScannerDescription gives a null DeviceName, and ordering on n == null puts false
            // before true, so "A" comes first.
            Assert.Equal(new[] { "A", null }, scanners.Select(s => s.ScannerDescription.DeviceName).OrderBy(n => n == null));
        }

        [Fact]
        public void ResourceDirectoryAndIccFileAreResolvedInTheScannerFolder()
        {
            Scanner("a", "", "<ResourceDirectory>res</ResourceDirectory><IccFile>a.icc</IccFile>");
            Scanner("b", "", "<ResourceDirectory /><IccFile>b.icc</IccFile>");

            // Ordering by the full ICC path puts folder a before folder b.
            var scanners = Initialize().AvailableScanners.OrderBy(s => s.IccFile).ToList();

            // A named ResourceDirectory is taken relative to the scanner's own folder, and IccFile
            // relative to that directory; an empty ResourceDirectory falls back to the scanner
            // folder itself.
            Assert.Equal(Path.Combine(_folder, "a", "res"), scanners[0].ResourceDirectory);
            Assert.Equal(Path.Combine(_folder, "a", "res", "a.icc"), scanners[0].IccFile);
            Assert.Equal(Path.Combine(_folder, "b"), scanners[1].ResourceDirectory);
            Assert.Equal(Path.Combine(_folder, "b", "b.icc"), scanners[1].IccFile);
        }

        [Fact]
        public void InstalledNeedsADriverEntryOnlyForANamedDevice()
        {
            // AddDriver always writes subkey 0000, and the registry fixture lasts for the whole
            // class, so fresh GUIDs keep a device from matching a value left by another test.
            string installed = Guid.NewGuid().ToString();
            AddDriver(installed);
            Scanner("a", "<DeviceName>" + installed + "</DeviceName>", "<IccFile>a</IccFile>");
            Scanner("b", "<DeviceName>" + Guid.NewGuid() + "</DeviceName>", "<IccFile>b</IccFile>");
            Scanner("c", "", "<IccFile>c</IccFile>");

            var scanners = Initialize().AvailableScanners.OrderBy(s => s.IccFile);

            // a matches the driver entry, b's random name matches nothing, and c has no
            // DeviceName, so it counts as installed with no registry lookup.
            Assert.Equal(new[] { true, false, true }, scanners.Select(s => s.Installed));
        }

        [Fact]
        public void CheckAllScannerReportsAndUpdatesAChangedDriverEntry()
        {
            string device = Guid.NewGuid().ToString();
            Scanner("a", "<DeviceName>" + device + "</DeviceName>", "");
            var scanners = Initialize().AvailableScanners.ToList();
            Assert.False(scanners[0].Installed);

            AddDriver(device);

            // CheckAllScanner re-reads the registry, sets the changed flag and returns true; the
            // second call sees no change and returns false.
            Assert.True(LantavoScannerListManager.CheckAllScanner(scanners));
            Assert.True(scanners[0].Installed);
            Assert.False(LantavoScannerListManager.CheckAllScanner(scanners));
        }

        [Fact]
        public void InitializeRejectsBadFoldersSecondCallsAndMalformedXml()
        {
            var manager = Initialize();
            // After one successful Initialize, even on an empty folder, a second call on the same
            // manager throws.
            Assert.Throws<InvalidOperationException>(() => manager.Initialize(_folder));
            Assert.Throws<ArgumentNullException>(() => new LantavoScannerListManager().Initialize(null));
            Assert.Throws<ArgumentException>(() => new LantavoScannerListManager().Initialize(Path.Combine(_folder, "missing")));

            Directory.CreateDirectory(Path.Combine(_folder, "a"));
            // The root element is never closed, and the file is not named scanner.xml, yet it
            // still makes Initialize fail.
            File.WriteAllText(Path.Combine(_folder, "a", "broken.xml"), "<LantavoScannerInfo>");
            Assert.Throws<LantavoSingletonCannotBeInitializedException>(() => Initialize());
        }

        private LantavoScannerListManager Initialize()
        {
            var manager = new LantavoScannerListManager();
            manager.Initialize(_folder);
            return manager;
        }

        private void Scanner(string name, string description, string elements)
        {
            Directory.CreateDirectory(Path.Combine(_folder, name));
            // Elements are written after ScannerDescription as its siblings under the root; an
            // empty description still leaves an empty ScannerDescription element.
            File.WriteAllText(Path.Combine(_folder, name, "scanner.xml"), "<LantavoScannerInfo><ScannerDescription>" + description + "</ScannerDescription>" + elements + "</LantavoScannerInfo>");
        }

        private static void AddDriver(string deviceName)
        {
            // CreateSubKey opens the key if it already exists, so each call overwrites the single
            // DriverDesc that the tests compare against.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{6bdd1fc6-810f-11d0-bec7-08002be2092f}\0000"))
            {
                key.SetValue("DriverDesc", deviceName);
            }
        }

        /// <summary>
        /// As a class fixture, it is built once before the first test and disposed after the last
        /// one.
        /// </summary>
        public sealed class RegistryFolder : IDisposable
        {
            private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            public RegistryFolder()
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _path);
            }

            public void Dispose()
            {
                // The folder may never be created if no test writes to the registry.
                if (Directory.Exists(_path))
                {
                    Directory.Delete(_path, true);
                }
            }
        }
    }
}
