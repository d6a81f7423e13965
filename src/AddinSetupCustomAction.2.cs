using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace AddinSetupCustomAction
{
    [RunInstaller(true)]
    public  class AddinSetupCustomAction:Installer
    {
        /// <summary>
        /// These four fields are the input of SetRegistryValues. Each block below must set all four
        /// before its call, or the previous block's values are reused.
        /// </summary>
        public string _defaultValue = string.Empty;
        public string _cmdKey = string.Empty;
        public string _registryKey = string.Empty;
        public RegistryValueKind _registryType;

        /// <summary>
        /// constructer for the Costom Action
        /// </summary>
        public AddinSetupCustomAction():base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Called by the installer when it is time for the component to save its state.
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            // The base installers run before the registry values are written.
            base.Install(stateSaver);
            GlobalRegistrySettings();
        }

        /// <summary>
        /// Called by the installer when it is time for the component to commit its 
        /// installation.This method is called when the Commit() method of the Installer
        /// class is called.
        /// </summary>
        /// <param name="savedState"></param>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        /// <summary>
        /// Called by the installer when it is time for the component to 
        /// undo the work performed by its Install(IDictionary) method. Rollback is invoked 
        /// when the Install(IDictionary) method of any 
        /// installers in the 
        /// Installers collection in the 
        /// InstallContext throws an exception.
        /// </summary>
        /// <param name="savedState"></param>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// Called by the installer when it is time for the component to remove any 
        /// residual state stored in the file system or registry.
        /// </summary>
        /// <param name="savedState"></param>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        /// <summary>
        /// If the RegistryKey doesn't exit, then create one
        /// </summary>
        /// <param name="regKeyPath"></param>
        private void CreateRegKey(string regKeyPath)
        {
            RegistryKey regKey = null;
            regKey = Registry.LocalMachine.OpenSubKey(regKeyPath, true);
            if (regKey == null)
            {
                Registry.LocalMachine.CreateSubKey(regKeyPath);
            }
            else
            { 
                regKey.Close();
            }
        }

        /// <summary>
        /// Put the registery key values from command prompt or the retrived registy setting into the registry
        /// </summary>
        public void GlobalRegistrySettings()
        {
            Trace.WriteLine(">> GlobalRegistrySettings");
            string Pathconstants = @"Software\Brabefen\PAM4Exchange Outlook Addin";
            string RegPathMSOutlook = @"SOFTWARE\Microsoft\Office\14.0\Outlook\Forms\TrustedFormScriptList";
            string regPathSecurity = @"SOFTWARE\Microsoft\Office\14.0\Outlook\Security";

            // Both Outlook keys are created first because SetRegistryValues only writes into keys
            // that already exist. The add-in's own key is not created here.
            CreateRegKey(RegPathMSOutlook);
            CreateRegKey(regPathSecurity);
            // XServerName and RETRIEVESERVER both take the RETRIEVESERVER parameter, so one
            // command-line value sets both. Without it, each falls back to its own stored value.
            _defaultValue = "localhost";
            _cmdKey = "RETRIEVESERVER";
            _registryKey = "XServerName";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(Pathconstants);

            _defaultValue = "localhost";
            _cmdKey = "RETRIEVESERVER";
            _registryKey = "RETRIEVESERVER";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(Pathconstants);

            _defaultValue = "localhost";
            _cmdKey = "ARCHIVESERVER";
            _registryKey = "ARCHIVESERVER";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "APUBLISHPFORMS";
            _registryKey = "AUTOPUBLISHPERSONALFORMS";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "2048";
            _cmdKey = "CACHELIMIT";
            _registryKey = "CACHELIMIT";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "DISABLEADDIN";
            _registryKey = "DISABLEADDIN";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "1";
            _cmdKey = "EXPLOFFSET";
            _registryKey = "EXPLICITOFFLINESETTINGS";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "OFTASYNCH";
            _registryKey = "OFTAutoSynchronize";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "OFTASYNCHEND";
            _registryKey = "OFTAutoSynchronizeEnd";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "PUBLISHVISIBLE";
            _registryKey = "PUBLISHVISIBLE";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "http";
            _cmdKey = "PROTOCOL";
            _registryKey = "PROTOCOL";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "DEBUGLEVEL";
            _registryKey = "DebugLevel";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "TOTALDISABLEADDIN";
            _registryKey = "TOTALDISABLEADDIN";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "1";
            _cmdKey = "TOOLBARENABLED";
            _registryKey = "TOOLBARENABLED";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "REFRESHOFFLINEFOLDERSATSTARTUP";
            _registryKey = "REFRESHOFFLINEFOLDERSATSTARTUP";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "USEPROXY";
            _registryKey = "UseProxy";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "EN";
            _cmdKey = "LANGUAGE";
            _registryKey = "language";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "CACHEUSERINFO";
            _registryKey = "CACHEUSERINFO";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "0";
            _cmdKey = "BACKGROUNDSYNCENABLED";
            _registryKey = "BACKGROUNDSYNCENABLED";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "30";
            _cmdKey = "BACKGROUNDSYNCINTERVAL";
            _registryKey = "BACKGROUNDSYNCINTERVAL";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "1";
            _cmdKey = "LASTDELETECHECKBOXSTATUS";
            _registryKey = "LASTDELETECHECKBOXSTATUS";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            _defaultValue = "1";
            _cmdKey = "SUPPORTADDITIONALMAILBOX";
            _registryKey = "SUPPORTADDITIONALMAILBOX";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            // Goes under the Outlook Security key, not the add-in key, with a default of 0.
            _defaultValue = "0";
            _cmdKey = "DisableCustomFormItemScript";
            _registryKey = "DisableCustomFormItemScript";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(regPathSecurity);

            // The trusted form script list entries default to an empty string. With no parameter
            // and no stored value, the entry is still created with empty data.
            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage";
            _registryKey = "IPM.Note.PamMessage";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(RegPathMSOutlook);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage.Replied";
            _registryKey = "IPM.Note.PamMessage.Replied";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(RegPathMSOutlook);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage.Forwarded";
            _registryKey = "IPM.Note.PamMessage.Forwarded";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(RegPathMSOutlook);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage.Post";
            _registryKey = "IPM.Note.PamMessage.Post";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(RegPathMSOutlook);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Note.PamMessage.Document";
            _registryKey = "IPM.Note.PamMessage.Document";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(RegPathMSOutlook);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Contact.PamMessage";
            _registryKey = "IPM.Contact.PamMessage";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(RegPathMSOutlook);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Appointment.PamMessage";
            _registryKey = "IPM.Appointment.PamMessage";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(RegPathMSOutlook);

            _defaultValue = string.Empty;
            _cmdKey = "IPM.Task.PamMessage";
            _registryKey = "IPM.Task.PamMessage";
            _registryType = RegistryValueKind.String;
            SetRegistryValues(RegPathMSOutlook);
        }

        /// <summary>
        /// It sets the registry values with command key and registy path
        /// </summary>
        /// <param name="regPath">Registry Path</param>
        public void SetRegistryValues(string regPath)
        {
            RegistryKey regKey = null;
            try
            {
                // The key is opened, not created. If it does not exist, nothing is written and
                // only a trace line records it.
                regKey = Registry.LocalMachine.OpenSubKey(regPath, true);
                if (regKey != null)
                {
                    Trace.WriteLine("> Registry: " + _registryKey);
                    string propertyValue = _defaultValue;
                    Trace.WriteLine("propertyValue (Default): " + propertyValue);
                    // Precedence is command line, then the value already stored, then the default.
                    // A parameter that is absent or given as an empty string counts as not given,
                    // so the command line cannot clear a stored value.
                    string paramValue = Context.Parameters[_cmdKey];
                    if (string.IsNullOrEmpty(paramValue))
                    {
                        Object regValue = regKey.GetValue(_registryKey);

                        // A stored DWORD comes back as an int and is turned into its decimal text,
                        // so a stored 0 wins over a default of 1: TOOLBARENABLED stored as 0 is
                        // written back as 0.
                        if (regValue != null)
                        {
                            var regStringValue = regValue.ToString();
                            if (!string.IsNullOrEmpty(regStringValue))
                            {
                                propertyValue = regStringValue;
                                Trace.WriteLine("propertyValue (Registry): " + propertyValue);
                            }
                        }
                    }
                    else
                    {
                        propertyValue = paramValue;
                        Trace.WriteLine("propertyValue (Cmd):" + propertyValue);
                    }

                    Trace.WriteLine("propertyValue (Final):" + propertyValue);
                    // For DWord kinds the chosen text is converted to a number here. CACHELIMIT
                    // with no parameter and nothing stored writes 2048; CACHELIMIT=1024 on the
                    // command line writes 1024. Text that cannot be converted throws, and the
                    // catch below only traces it.
                    regKey.SetValue(_registryKey, propertyValue, _registryType);
                }
                else
                {
                    Trace.WriteLine("Open subkey is null");
                }
            }
            catch (System.Security.SecurityException e)
            {
                Trace.WriteLine("Security exception >> " + e.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception >> "+ ex.ToString());
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();   
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        private System.ComponentModel.IContainer components;
        #endregion
    }
}
