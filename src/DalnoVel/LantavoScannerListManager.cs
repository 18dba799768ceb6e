/*
 * Builds the scanner list from XML descriptions found in each immediate subdirectory of a source
 * directory. Resource and ICC paths are resolved against that subdirectory, and a scanner is
 * marked installed when a numbered subkey of a device class registry key has a DriverDesc equal to
 * its device name. Initialize validates the directory, fills the list and sets the flag, and a
 * second call after success throws. CheckAllScanner re-checks installation later and reports
 * whether any flag changed. Registry failures are traced and count as not installed, while a
 * SerializationException or ArgumentNullException while reading a file aborts initialization as
 * LantavoSingletonCannotBeInitializedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using De.Lantavo.Common.Model;
using De.Lantavo.Exceptions;
using Microsoft.Win32;

namespace De.DalnoVel
{
    public sealed class LantavoScannerListManager : ILantavoScannerListManager
    {
        /// <summary>
        /// Device class key read under HKEY_LOCAL_MACHINE. ReadAvailableScanners and
        /// CheckAllScanner search its numerically named subkeys for a DriverDesc equal to a
        /// scanner's device name.
        /// </summary>
        private const string IMAGING_DEVICE_REGISTRY_KEY = @"SYSTEM\CurrentControlSet\Control\Class\{6bdd1fc6-810f-11d0-bec7-08002be2092f}";
        /// <summary>
        /// Exposed as-is through AvailableScanners, so callers see this live list. It is cleared at
        /// the start of each read.
        /// </summary>
        private readonly List<LantavoScannerInfo> _availableScannerInfos = new List<LantavoScannerInfo>();
        private bool _initialized;
        /// <summary>
        /// Holds the absolute source path once Initialize has passed its existence check. The
        /// scanner subdirectories are enumerated from it.
        /// </summary>
        private string _staticScannerDirectory;

        public bool Initialized
        {
            get { return _initialized; }
        }

        /// <summary>
        ///     Gets all available scanner infos.
        /// </summary>
        /// <value>All available scanner infos.</value>
        public IEnumerable<LantavoScannerInfo> AvailableScanners
        {
            get { return _availableScannerInfos; }
        }

        /// <summary>
        ///     Initializes the specified source directory.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <exception cref="ArgumentNullException"> if <paramref name="sourceDirectory" /> is null </exception>
        /// <exception cref="ArgumentException"> if <paramref name="sourceDirectory" /> is not a valid directory </exception>
        /// <exception cref="InvalidOperationException"> <see cref="LantavoCommonResource.SingletonAlreadyInitialized" /> </exception>
        [LantavoTraceEntryExitAttribute]
        public void Initialize(string sourceDirectory)
        {
            // After a successful Initialize the list is never rebuilt by this method.
            if (_initialized) throw new InvalidOperationException(LantavoCommonResource.SingletonAlreadyInitialized.ExceptionFormat(GetType().FullName));
            if (sourceDirectory == null) throw new ArgumentNullException("sourceDirectory");

            _staticScannerDirectory = sourceDirectory;
            // Existence is checked first. FileInfo then turns a relative path such as "Scanners"
            // into an absolute path under the process's current directory.
            if (!Directory.Exists(_staticScannerDirectory)) throw new ArgumentException("\"{0}\" not a valid path".ExceptionFormat(_staticScannerDirectory));

            _staticScannerDirectory = new FileInfo(_staticScannerDirectory).FullName;

            // The flag is set only after reading succeeds. An exception from ReadAvailableScanners
            // leaves the manager uninitialized and the list possibly half filled, so Initialize
            // may be called again.
            ReadAvailableScanners();
            _initialized = true;
        }

        /// <summary>
        ///     Checks the registry hive for available scanners.
        /// </summary>
        public static bool CheckAllScanner(IList<LantavoScannerInfo> availableScannerInfos)
        {
            // Re-evaluates Installed for each scanner that has a device name and returns true if
            // at least one flag flipped. A null or empty list returns false without touching the
            // registry. Any exception is traced, and the result gathered up to that point is
            // returned.
            bool installedInfoChanged = false;

            try
            {
                if ((availableScannerInfos != null) && (availableScannerInfos.Count > 0))
                {
                    using RegistryKey parentKey = GetRegistryKey(IMAGING_DEVICE_REGISTRY_KEY);
                    // If the key is missing or cannot be opened, every flag stays as it is and no
                    // change is reported.
                    if (parentKey != null)
                    {
                        bool isInstalled;
                        foreach (LantavoScannerInfo scannerInfo in availableScannerInfos)
                        {
                            // Scanners without a device name keep their current flag.
                            // ReadAvailableScanners always marks those as installed.
                            if (!string.IsNullOrWhiteSpace(scannerInfo.ScannerDescription.DeviceName))
                            {
                                isInstalled = CheckDriverInstallationReg(scannerInfo.ScannerDescription.DeviceName,
                                                                         parentKey);

                                if (scannerInfo.Installed != isInstalled)
                                {
                                    scannerInfo.Installed = isInstalled;
                                    installedInfoChanged = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }

            return installedInfoChanged;
        }

        private static RegistryKey GetRegistryKey(string name)
        {
            // OpenSubKey opens the key read-only and returns null when it does not exist. An
            // exception also yields null and is only traced, so both callers must cope with null.
            // Each caller disposes the returned key.
            RegistryKey registryKey = null;

            try
            {
                registryKey = Registry.LocalMachine.OpenSubKey(name);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }

            return registryKey;
        }

        /// <summary>
        ///     Reads available scanners
        /// </summary>
        [LantavoTraceEntryExitAttribute]
        private void ReadAvailableScanners()
        {
            using RegistryKey registryKey = GetRegistryKey(IMAGING_DEVICE_REGISTRY_KEY);
            // Cleared first so a repeated read after a failed Initialize does not duplicate
            // entries.
            _availableScannerInfos.Clear();
            // Only immediate subdirectories are scanned, and only XML files directly inside each.
            // Files in the source directory itself are ignored.
            foreach (string directoryPath in Directory.GetDirectories(_staticScannerDirectory, "*.*", SearchOption.TopDirectoryOnly))
            {
                foreach (string fileName in Directory.GetFiles(directoryPath, "*.xml"))
                {
                    try
                    {
                        LantavoHeader xmlHeader = LantavoXmlManager.GetXmlHeader(fileName);
                        LantavoScannerInfo scannerInfo = null;
                        // Only files whose header names no reader module are deserialized as
                        // scanner descriptions. A null header or a null ReaderModule also counts
                        // as no module, and a file whose header names a module is skipped.
                        if (string.IsNullOrEmpty(xmlHeader?.ReaderModule?.Name))
                        {
                            scannerInfo = LantavoXmlManager.XmlToEntity<LantavoScannerInfo>(fileName,
                                                                                          new XmlSerializer(
                                                                                              typeof(LantavoScannerInfo)));
                        }

                        if (scannerInfo != null)
                        {
                            // A relative resource directory is taken relative to the scanner's
                            // subdirectory, and an empty one falls back to that subdirectory. For
                            // example, "res" in ...\ScannerA becomes ...\ScannerA\res.
                            // Path.Combine returns an absolute value unchanged.
                            if (!string.IsNullOrWhiteSpace(scannerInfo.ResourceDirectory))
                            {
                                scannerInfo.ResourceDirectory = Path.Combine(directoryPath, scannerInfo.ResourceDirectory);
                            }
                            else
                            {
                                scannerInfo.ResourceDirectory = directoryPath;
                            }
                            // Resolved after the resource directory, so a relative ICC name lands
                            // inside the already combined folder.
                            if (!string.IsNullOrWhiteSpace(scannerInfo.IccFile))
                            {
                                scannerInfo.IccFile = Path.Combine(scannerInfo.ResourceDirectory, scannerInfo.IccFile);
                            }
                            // Scanners without a device name count as installed. A traced
                            // exception from the registry check leaves Installed at its
                            // deserialized value.
                            if (!string.IsNullOrWhiteSpace(scannerInfo.ScannerDescription.DeviceName))
                            {
                                try
                                {
                                    scannerInfo.Installed = CheckDriverInstallationReg(scannerInfo.ScannerDescription.DeviceName, registryKey);
                                }
                                catch (Exception exception)
                                {
                                    LantavoTracer.TraceException(exception);
                                }
                            }
                            else
                            {
                                scannerInfo.Installed = true;
                            }
                            _availableScannerInfos.Add(scannerInfo);
                        }
                    }
                    catch (SerializationException ex)
                    {
                        // One malformed description aborts the whole initialization instead of
                        // skipping the file. Exception types not caught here propagate unchanged.
                        throw new LantavoSingletonCannotBeInitializedException(ex);
                    }
                    catch (ArgumentNullException ex)
                    {
                        LantavoTracer.TraceInfo(LantavoCommonResource.ScannerInfoXmlNotValid, fileName);
                        throw new LantavoSingletonCannotBeInitializedException(ex);
                    }
                }
            }
        }

        private static bool CheckDriverInstallationReg(string deviceName, RegistryKey parentKey)
        {
            // Loops over the subkeys and stops at the first numeric subkey whose DriverDesc equals
            // deviceName, using a culture-sensitive CompareTo. A null parent key reports not
            // found. Any exception is traced, and the value found so far is returned.
            bool driverFound = false;

            try
            {
                if (parentKey != null)
                {
                    foreach (string subKeyName in parentKey.GetSubKeyNames())
                    {
                        int subKeyNumber;
                        // Only names that parse as integers, such as "0000" or "0012", are opened.
                        // Other subkey names are skipped.
                        if (int.TryParse(subKeyName, out subKeyNumber))
                        {
                            using RegistryKey subKey = parentKey.OpenSubKey(subKeyName);
                            string driverDescription =
                                (string)subKey.GetValue("DriverDesc");

                            if ((driverDescription != null) &&
                                (deviceName.CompareTo(driverDescription) == 0))
                            {
                                driverFound = true;
                                break;
                            }
                        }
                    }

                    if (driverFound)
                    {
                        LantavoTracer.TraceInfo("Found driver for \"{0}\".", deviceName);
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("No driver found for \"{0}\".", deviceName);
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("No image devices found.");
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }

            return driverFound;
        }

        private static bool CheckDriverInstallationWmi(string deviceName)
        {
            string wmiQuery = "Win32_PnPSignedDriver";
            SelectQuery selectQuery = new SelectQuery(wmiQuery);
            // Backslashes and single quotes are escaped because the name sits inside a quoted WQL
            // condition, so A'B becomes A\'B. A null name is queried as an empty device name.
            string escapedDeviceName = (deviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            selectQuery.Condition = "devicename = '" + escapedDeviceName + "'";
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(selectQuery);
            // Any matching Win32_PnPSignedDriver instance counts as installed.
            ManagementObjectCollection results = managementObjectSearcher.Get();
            LantavoTracer.TraceInfo("Found {0} driver(s) matching with \"{1}\".", results.Count, deviceName);
            return results.Count > 0;
        }
    }
}
