/*
 * Runs the installer class against Mono's file-backed registry; the README's test command points
 * MONO_REGISTRY_PATH at a fresh folder. All cases share one class, so xunit runs them one by one.
 */
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using Xunit;

namespace AddinSetupCustomAction.Tests
{
    /// <summary>
    /// xunit creates a new instance for each test, so the constructor's cleanup runs before every
    /// case and no installer state carries over.
    /// </summary>
    public class AddinSetupCustomActionTests
    {
        private const string AddinPath = "Software\\Brabefen\\PAM4Exchange Outlook Addin";
        private const string OfficePath = "SOFTWARE\\Microsoft\\Office\\";
        /// <summary>
        /// Whether this key exists, and whether it holds a Bitness value, decides which Office
        /// version Install targets.
        /// </summary>
        private const string ProbePath = "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\15.0\\Outlook";

        private readonly AddinSetupCustomAction installer = new AddinSetupCustomAction();

        public AddinSetupCustomActionTests()
        {
            // Passing false means DeleteSubKeyTree does not throw for an absent key, so the first
            // case on a fresh registry folder also works.
            Registry.LocalMachine.DeleteSubKeyTree("Software\\Brabefen", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Office", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Wow6432Node", false);
            // A new InstallContext starts each case with no parameters, and each test adds only
            // the ones it needs.
            installer.Context = new InstallContext();
        }

        private static string FormsPath(string version)
        {
            // For example, FormsPath("16.0") gives
            // SOFTWARE\Microsoft\Office\16.0\Outlook\Forms\TrustedFormScriptList.
            return OfficePath + version + "\\Outlook\\Forms\\TrustedFormScriptList";
        }

        private static string SecurityPath(string version)
        {
            return OfficePath + version + "\\Outlook\\Security";
        }

        private static bool Exists(string path)
        {
            // OpenSubKey returns null for a missing key, and Exists reports that as false.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key != null;
            }
        }

        private static object Read(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                // Callers must pass an existing key, since a null key makes GetValue throw. A
                // missing value gives null.
                return key.GetValue(name);
            }
        }

        private static int Count(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                // This counts every value in the key, so an exact count also shows that no extra
                // values were written.
                return key.ValueCount;
            }
        }

        private static void Store(string path, string name, object value)
        {
            // CreateSubKey opens the key, or creates it along with any missing parents, so a case
            // can seed a stored value before the installer runs.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        // Asserts the 31 values of one run: 22 in the add-in key, 1 in Security, 8 in Forms.
        private static void AssertAllWritten(string version)
        {
            Assert.Equal(22, Count(AddinPath));
            // DWord values read back as boxed int, so they are compared with int literals such as
            // 0.
            Assert.Equal(0, Read(SecurityPath(version), "DisableCustomFormItemScript"));
            Assert.Equal(8, Count(FormsPath(version)));
            Assert.Equal(string.Empty, Read(FormsPath(version), "IPM.Task.PamMessage"));
        }

        private void SetOne(string defaultValue, string registryKey, RegistryValueKind registryType)
        {
            // The shared fields are set directly, as GlobalRegistrySettings does, and then one
            // call is made. Here the parameter name and the value name are kept equal.
            installer._defaultValue = defaultValue;
            installer._cmdKey = registryKey;
            installer._registryKey = registryKey;
            installer._registryType = registryType;
            installer.SetRegistryValues(AddinPath);
        }

        [Fact]
        public void InstallWritesParametersAndDefaults()
        {
            installer.Context.Parameters["RETRIEVESERVER"] = "mail.example.org";
            installer.Context.Parameters["CACHELIMIT"] = "1024";

            installer.Install(new Hashtable());

            // No probe key exists after the constructor, so Install targets 16.0 and also creates
            // the add-in key, which Count would otherwise fail on.
            AssertAllWritten("16.0");
            Assert.Equal("mail.example.org", Read(AddinPath, "XServerName"));
            Assert.Equal("mail.example.org", Read(AddinPath, "RETRIEVESERVER"));
            // The string parameter 1024 is stored as a DWord and reads back as the int 1024,
            // replacing the default 2048.
            Assert.Equal(1024, Read(AddinPath, "CACHELIMIT"));
            Assert.Equal("http", Read(AddinPath, "PROTOCOL"));
            Assert.Equal(30, Read(AddinPath, "BACKGROUNDSYNCINTERVAL"));
        }

        [Fact]
        public void CommitRollbackAndUninstallLeaveTheValues()
        {
            IDictionary state = new Hashtable();
            installer.Install(state);

            // Commit, Rollback and Uninstall all run on the same state after Install, and none of
            // them removes or changes the written values.
            installer.Commit(state);
            installer.Rollback(state);
            installer.Uninstall(state);

            AssertAllWritten("16.0");
            Assert.Equal("localhost", Read(AddinPath, "XServerName"));
        }

        [Fact]
        public void InstallChoosesVersion15OnlyWhenBitnessIsFound()
        {
            // A probe key without a Bitness value still leads to 16.0, so the value decides the
            // version, not the key.
            Registry.LocalMachine.CreateSubKey(ProbePath).Close();
            installer.Install(new Hashtable());
            Assert.False(Exists(OfficePath + "15.0"));
            AssertAllWritten("16.0");

            // Removing 16.0 lets the next assertion show that the second run did not write it. The
            // add-in key stays, and its count of 22 still holds because the same names are
            // overwritten.
            Registry.LocalMachine.DeleteSubKeyTree(OfficePath + "16.0");
            Store(ProbePath, "Bitness", "x86");
            installer.Install(new Hashtable());
            Assert.False(Exists(OfficePath + "16.0"));
            AssertAllWritten("15.0");
        }

        [Fact]
        public void InstallSkipsOnlyADWordThatDoesNotConvert()
        {
            // The unconvertible parameter abc neither replaces this stored 4096 nor falls back to
            // the default 2048.
            Store(AddinPath, "CACHELIMIT", 4096);
            installer.Context.Parameters["CACHELIMIT"] = "abc";

            installer.Install(new Hashtable());

            Assert.Equal(4096, Read(AddinPath, "CACHELIMIT"));
            // Other DWords in the same run are still written; DISABLEADDIN gets its default of 0.
            Assert.Equal(0, Read(AddinPath, "DISABLEADDIN"));
            AssertAllWritten("16.0");
        }

        [Fact]
        public void GlobalRegistrySettingsWritesTheGivenVersion()
        {
            installer.Context.Parameters["PROTOCOL"] = "https";

            // The versioned overload must create the add-in key itself, since AssertAllWritten
            // counts that key's values.
            installer.GlobalRegistrySettings("15.0");

            AssertAllWritten("15.0");
            Assert.Equal("https", Read(AddinPath, "PROTOCOL"));
        }

        [Fact]
        public void GlobalRegistrySettingsWithoutVersionWritesOffice14AndTheExistingAddinKey()
        {
            // The parameterless overload only writes into an existing add-in key, so the key is
            // created first.
            Registry.LocalMachine.CreateSubKey(AddinPath).Close();
            installer.Context.Parameters["RETRIEVESERVER"] = "mail.example.org";

            installer.GlobalRegistrySettings();

            AssertAllWritten("14.0");
            Assert.Equal("mail.example.org", Read(AddinPath, "RETRIEVESERVER"));
        }

        [Fact]
        public void GlobalRegistrySettingsWithoutVersionSkipsAMissingAddinKey()
        {
            installer.GlobalRegistrySettings();

            // With no add-in key, none of the 22 add-in values appear, but the Security value and
            // all eight form entries are still written.
            Assert.False(Exists(AddinPath));
            Assert.Equal(0, Read(SecurityPath("14.0"), "DisableCustomFormItemScript"));
            Assert.Equal(8, Count(FormsPath("14.0")));
        }

        [Fact]
        public void SetRegistryValuesWritesOneValue()
        {
            Registry.LocalMachine.CreateSubKey(AddinPath).Close();
            installer.Context.Parameters["CACHELIMIT"] = "1024";

            SetOne("2048", "CACHELIMIT", RegistryValueKind.DWord);

            Assert.Equal(1024, Read(AddinPath, "CACHELIMIT"));
            // A count of 1 shows that only the one configured value was written.
            Assert.Equal(1, Count(AddinPath));
        }

        [Fact]
        public void SetRegistryValuesTakesParameterThenStoredValueThenDefault()
        {
            Registry.LocalMachine.CreateSubKey(AddinPath).Close();

            // With no parameter and no stored value, the default 2048 is used.
            SetOne("2048", "CACHELIMIT", RegistryValueKind.DWord);
            Assert.Equal(2048, Read(AddinPath, "CACHELIMIT"));

            Store(AddinPath, "TOOLBARENABLED", 0);
            SetOne("1", "TOOLBARENABLED", RegistryValueKind.DWord);
            // A stored 0 takes precedence over the default 1.
            Assert.Equal(0, Read(AddinPath, "TOOLBARENABLED"));

            Store(AddinPath, "PROTOCOL", "https");
            // An empty parameter counts as absent, so the stored https is kept.
            installer.Context.Parameters["PROTOCOL"] = string.Empty;
            SetOne("http", "PROTOCOL", RegistryValueKind.String);
            Assert.Equal("https", Read(AddinPath, "PROTOCOL"));

            installer.Context.Parameters["PROTOCOL"] = "ftp";
            SetOne("http", "PROTOCOL", RegistryValueKind.String);
            // A non-empty parameter overrides the stored value.
            Assert.Equal("ftp", Read(AddinPath, "PROTOCOL"));

            Store(AddinPath, "language", string.Empty);
            SetOne("EN", "language", RegistryValueKind.String);
            // An empty stored string counts as absent, so the default EN is written.
            Assert.Equal("EN", Read(AddinPath, "language"));
        }

        [Fact]
        public void SetRegistryValuesWritesNothingWhereTheKeyIsMissing()
        {
            installer.Context.Parameters["CACHELIMIT"] = "1024";

            SetOne("2048", "CACHELIMIT", RegistryValueKind.DWord);

            // Even the parent key is not created, so a missing key leads to no registry writes at
            // all.
            Assert.False(Exists("Software\\Brabefen"));
        }
    }
}
