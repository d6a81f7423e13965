/*
 * Writes the add-in's machine-wide settings under HKEY_LOCAL_MACHINE when the installer runs its
 * Install step. Install picks the mail client's version folder, and GlobalRegistrySettings then
 * makes sure three keys exist and walks a fixed list of settings. For each setting it fills four
 * shared public fields (default, setup parameter name, value name, value kind) and calls
 * SetRegistryValues, which reads those fields and writes one value, so all four must be set before
 * every call. A failure on one value is traced and skipped, and installation carries on.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration;
using System.Configuration.Install;
using System.Security;
using Microsoft.Win32;

namespace AddinSetupCustomAction
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find this class and call Install, Commit, Rollback
    /// and Uninstall on it.
    /// </summary>
    [RunInstaller(true)]
    public partial class AddinSetupCustomAction : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// These four fields act as the argument list for SetRegistryValues. Each call reads
        /// whatever they hold at that moment, so a field left unset carries over from the previous
        /// setting.
        /// </summary>
        public string _defaultValue = string.Empty;
        public string _cmdKey = string.Empty;
        public string _registryKey = string.Empty;
        public RegistryValueKind _registryType;

        public AddinSetupCustomAction()
        {
            // This call is required by the Designer.
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            // The base installer work runs first; if it throws, Install stops before any registry
            // value is written.
            base.Install (stateSaver);
            // Falls back to the 16.0 folder unless the probe below finds a Bitness value under the
            // 15.0 key.
            string outlookVersion = "16.0";
            try
            {
                // When the 15.0 key is absent, OpenSubKey returns null and the GetValue call
                // throws. The empty catch swallows that, so the version stays 16.0.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Office\\15.0\\Outlook", true);
                if (key.GetValue("Bitness") != null)
                {
                    outlookVersion = "15.0";
                }
                key.Close();
            }
            catch (Exception)
            {               
            }
           
            // The chosen version decides which Forms and Security keys GlobalRegistrySettings
            // writes to.
            GlobalRegistrySettings(outlookVersion);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit (savedState);
        }

        /// <summary>
        /// Rollback and Uninstall only defer to the base class, so values written by
        /// GlobalRegistrySettings are not touched here.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback (savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall (savedState);
        }

        #region Registry

        /// <summary>
        /// Ensures a key exists under HKEY_LOCAL_MACHINE. An existing key is only opened and
        /// closed, so its values are kept. Without this step, SetRegistryValues would find no key
        /// and skip its value.
        /// </summary>
        private void CreateRegKey(string regKeyPath)
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyPath, true);
            if (regKey == null)
            {
                Registry.LocalMachine.CreateSubKey(regKeyPath)?.Close();
            }
            else
            {
                regKey.Close();
            }
        }

        public void GlobalRegistrySettings(string outlookVersion)
        {
            Trace.WriteLine(">> GlobalRegistrySettings");

            // The add-in's own key, which holds all values in the Settings region.
            string regPath =   "Software\\Brabefen\\PAM4Exchange Outlook Addin";
            // Both paths embed the version from Install, for example
            // "SOFTWARE\\Microsoft\\Office\\16.0\\Outlook\\Security" when the 15.0 probe fails.
            string formScriptListPath = "SOFTWARE\\Microsoft\\Office\\" + outlookVersion + "\\Outlook\\Forms\\TrustedFormScriptList";
            string securityKeyPath = "SOFTWARE\\Microsoft\\Office\\" + outlookVersion + "\\Outlook\\Security";

            // Must run before the Set calls below, because SetRegistryValues only opens keys and
            // never creates them.
            CreateRegKey(regPath);
            CreateRegKey(formScriptListPath);
            CreateRegKey(securityKeyPath);

            #region Settings            
            // Each block follows the same pattern: set the default, the parameter name, the value
            // name and the kind, then write into the given key.
            _defaultValue = "localhost";
            _cmdKey = "RETRIEVESERVER";
            _registryKey = "XServerName";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(regPath);

            // The RETRIEVESERVER parameter feeds both this value and XServerName above. With the
            // parameter, both get the same text. Without it, each keeps its own stored value or
            // falls back to localhost.
            _defaultValue = "localhost";
            _cmdKey = "RETRIEVESERVER";
            _registryKey = "RETRIEVESERVER";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(regPath);

            _defaultValue = "localhost";
            _cmdKey = "ARCHIVESERVER";
            _registryKey = "ARCHIVESERVER";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(regPath);
            
            _defaultValue = "0";
            _cmdKey = "APUBLISHPFORMS";
            _registryKey = "AUTOPUBLISHPERSONALFORMS";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            // Example: no CACHELIMIT parameter and a stored 4096 gives 4096. CACHELIMIT=1024 gives
            // 1024. With neither, the value is written as DWord 2048.
            _defaultValue = "2048";
            _cmdKey = "CACHELIMIT";
            _registryKey = "CACHELIMIT";
            _registryType = RegistryValueKind.DWord;;
            SetRegistryValues(regPath);

            _defaultValue = "0";
            _cmdKey = "DISABLEADDIN";
            _registryKey = "DISABLEADDIN";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            _defaultValue = "1";
            _cmdKey = "EXPLOFFSET";
            _registryKey = "EXPLICITOFFLINESETTINGS";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);
            
            _defaultValue = "0";
            _cmdKey = "OFTASYNCH";
            _registryKey = "OFTAutoSynchronize";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);
           
            _defaultValue = "0";
            _cmdKey = "OFTASYNCHEND";
            _registryKey = "OFTAutoSynchronizeEnd";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);
                            
            _defaultValue = "0";
            _cmdKey = "PUBLISHVISIBLE";
            _registryKey = "PUBLISHVISIBLE";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);
          
            _defaultValue = "http";
            _cmdKey = "PROTOCOL";
            _registryKey = "PROTOCOL";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(regPath);

            _defaultValue = "0";
            _cmdKey = "DEBUGLEVEL";
            _registryKey = "DebugLevel";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            _defaultValue = "0";
            _cmdKey = "TOTALDISABLEADDIN";
            _registryKey = "TOTALDISABLEADDIN";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            _defaultValue = "1";
            _cmdKey = "TOOLBARENABLED";
            _registryKey = "TOOLBARENABLED";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            _defaultValue = "0";
            _cmdKey = "REFRESHOFFLINEFOLDERSATSTARTUP";
            _registryKey = "REFRESHOFFLINEFOLDERSATSTARTUP";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);
            
            _defaultValue = "0";
            _cmdKey = "USEPROXY";
            _registryKey = "UseProxy";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);
          
            _defaultValue = "EN";
            _cmdKey = "LANGUAGE";
            _registryKey = "language";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(regPath);

            _defaultValue = "0";
            _cmdKey = "CACHEUSERINFO";
            _registryKey = "CACHEUSERINFO";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            _defaultValue = "0";
            _cmdKey = "BACKGROUNDSYNCENABLED";
            _registryKey = "BACKGROUNDSYNCENABLED";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            // Given as text like every default; SetValue turns "30" into the DWord 30.
            _defaultValue = "30";
            _cmdKey = "BACKGROUNDSYNCINTERVAL";
            _registryKey = "BACKGROUNDSYNCINTERVAL";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            _defaultValue = "1";
            _cmdKey = "LASTDELETECHECKBOXSTATUS";
            _registryKey = "LASTDELETECHECKBOXSTATUS";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);

            _defaultValue = "1";
            _cmdKey = "SUPPORTADDITIONALMAILBOX";
            _registryKey = "SUPPORTADDITIONALMAILBOX";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPath);
            #endregion

            #region Security
            
            // Written to the version-specific Security key rather than the add-in key.
            _defaultValue = "0";
            _cmdKey = "DisableCustomFormItemScript";
            _registryKey = "DisableCustomFormItemScript";
            _registryType = RegistryValueKind.DWord;;
            SetRegistryValues(securityKeyPath);

            #endregion

            #region Forms
            
            // Form class names are both the parameter name and the value name. With an empty
            // default and no parameter or stored text, each entry is written as an empty string,
            // which still creates the value.
            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage";
            _registryKey = "IPM.Note.PamMessage";
            _registryType = RegistryValueKind.String;;
            SetRegistryValues(formScriptListPath);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage.Replied";
            _registryKey = "IPM.Note.PamMessage.Replied";
            _registryType = RegistryValueKind.String;;
            SetRegistryValues(formScriptListPath);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage.Forwarded";
            _registryKey = "IPM.Note.PamMessage.Forwarded";
            _registryType = RegistryValueKind.String;;
            SetRegistryValues(formScriptListPath);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage.Post";
            _registryKey = "IPM.Note.PamMessage.Post";
            _registryType = RegistryValueKind.String;;
            SetRegistryValues(formScriptListPath);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage.Document";
            _registryKey = "IPM.Note.PamMessage.Document";
            _registryType = RegistryValueKind.String;;
            SetRegistryValues(formScriptListPath);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Contact.PamMessage";
            _registryKey = "IPM.Contact.PamMessage";
            _registryType = RegistryValueKind.String;;
            SetRegistryValues(formScriptListPath);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Appointment.PamMessage";
            _registryKey = "IPM.Appointment.PamMessage";
            _registryType = RegistryValueKind.String;;
            SetRegistryValues(formScriptListPath);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Task.PamMessage";
            _registryKey = "IPM.Task.PamMessage";
            _registryType = RegistryValueKind.String;;
            SetRegistryValues(formScriptListPath); 
            #endregion
        }

        /// <summary>
        /// Works out one value with the precedence: non-empty setup parameter, then non-empty
        /// stored value, then _defaultValue. It always writes the result back, so existing values
        /// are rewritten even when unchanged.
        /// </summary>
        public void SetRegistryValues(string regPath)
        {
            RegistryKey regKey = null;

            try
            {
                // Opened writable so the same handle can read the current value and then overwrite
                // it.
                regKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                if (regKey != null)
                {
                    Trace.WriteLine("> Registry: " + _registryKey);

                    string propertyValue = _defaultValue;
                    Trace.WriteLine("propertyValue (Default): " + propertyValue);

                    // Context.Parameters holds the installer's command-line parameters; a name
                    // that was not passed yields null and falls through to the stored value.
                    string cmd = Context.Parameters[_cmdKey];
                    if (string.IsNullOrEmpty(cmd))
                    {
                        object regPropertyValue = regKey.GetValue(_registryKey);
                        // A stored DWord converts to its decimal text, such as "2048", so it can
                        // later be written back with the same kind. An empty stored string is
                        // ignored and the default is kept.
                        if (regPropertyValue != null)
                        {
                            string storedValue = regPropertyValue.ToString();
                            if (!string.IsNullOrEmpty(storedValue))
                            {
                                propertyValue = storedValue;
                                Trace.WriteLine("propertyValue (Registry): " + propertyValue);
                            }
                        }
                    }
                    else
                    {
                        propertyValue = cmd;
                        Trace.WriteLine("propertyValue (Cmd):" + propertyValue);
                    }

                    Trace.WriteLine("propertyValue (Final):" + propertyValue);
                    // For DWord kinds, SetValue converts the text to an integer. Text that is not
                    // a number throws here, lands in the general catch, and only this value is
                    // skipped.
                    regKey.SetValue(_registryKey, propertyValue, _registryType);
                }
                else
                {
                    Trace.WriteLine("Open subkey is null");
                }
            }
            catch (SecurityException secEx)
            {
                Trace.WriteLine("Security exception >> " + secEx.ToString());
            }
            catch (Exception ex)
            {
                // Exceptions are traced and not rethrown, so one bad value never stops the other
                // settings or fails the installation.
                Trace.WriteLine("Exception >> " + ex.ToString());
            }
            finally
            {
                // Runs on every path, including after a caught exception, so the handle opened
                // above is always released.
                if (regKey != null)
                {
                    regKey.Close();
                }                
            }
        }

        #endregion Registry

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Releases designer components only on an explicit dispose; base.Dispose runs in both
            // cases.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Creates the container that Dispose later releases; it holds no components.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
