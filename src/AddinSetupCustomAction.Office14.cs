/*
 * Writes the add-in's settings into the registry for Office version 14.0 by calling
 * SetRegistryValues once per setting. Before each call, four shared instance fields are set: the
 * fallback value, the setup parameter name, the registry value name and its kind.
 * SetRegistryValues then receives the target key path and reads those fields, so they must be set
 * before every call, and the next step overwrites them. Twenty-two values go to the add-in's own
 * key, one goes to the Outlook Security key and eight go to the trusted form script list, in a
 * fixed order.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace AddinSetupCustomAction
{
    public partial class AddinSetupCustomAction:Installer
    {
        /// <summary>
        /// Put the registery key values from command prompt or the retrived registy setting into the registry
        /// </summary>
        public void GlobalRegistrySettings()
        {
            Trace.WriteLine(">> GlobalRegistrySettings");
            // These are subpaths with no hive; CreateRegKey and SetRegistryValues apply them, and
            // the tests read them back from HKEY_LOCAL_MACHINE. The add-in path has no version
            // segment, so every Office version writes to the same add-in key.
            string Pathconstants = @"Software\Brabefen\PAM4Exchange Outlook Addin";
            // The 14.0 segment in the two Outlook paths is the only place this method fixes the
            // Office version.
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
            // XServerName is the first value written. If the add-in key is missing, the tests
            // expect it and the next 21 add-in values to be skipped, while the Outlook values
            // below are still written.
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

            // DWord defaults are still given as strings, so SetRegistryValues converts them; the
            // tests read the 2048 of CACHELIMIT back as the integer 2048.
            _defaultValue = "0";
            _cmdKey = "APUBLISHPFORMS";
            _registryKey = "AUTOPUBLISHPERSONALFORMS";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            // With CACHELIMIT=1024 as a setup parameter, the stored DWord becomes 1024. With no
            // parameter and no stored value, it becomes 2048.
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

            // Defaults differ by setting: EXPLICITOFFLINESETTINGS, TOOLBARENABLED,
            // LASTDELETECHECKBOXSTATUS and SUPPORTADDITIONALMAILBOX default to 1, while most other
            // switches default to 0.
            _defaultValue = "1";
            _cmdKey = "EXPLOFFSET";
            _registryKey = "EXPLICITOFFLINESETTINGS";
            _registryType = RegistryValueKind.DWord;
            SetRegistryValues(Pathconstants);

            // For several settings the parameter name differs from the value name; here OFTASYNCH
            // writes OFTAutoSynchronize. A setup parameter must use the _cmdKey name, not the
            // registry name.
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

            // PROTOCOL is a string value, and the tests expect a parameter such as https to be
            // stored exactly as given.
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

            // The value name is lower-case language, while the parameter is LANGUAGE. The tests
            // expect a stored empty string here to be replaced by EN rather than kept.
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

            // The interval defaults to 30 and reads back as the integer 30.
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
            // This writes into the Security key that CreateRegKey made above, so it is present
            // even when the add-in key is missing.
            SetRegistryValues(regPathSecurity);

            // The trusted form script list entries default to an empty string. With no parameter
            // and no stored value, the entry is still created with empty data.
            _defaultValue = string.Empty;
            // Each form class name serves as both the parameter name and the value name, so a
            // setup parameter of the same name sets that entry's data.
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
            // IPM.Task.PamMessage is the last of the eight entries; the tests check its empty data
            // to confirm the run reached the end.
            SetRegistryValues(RegPathMSOutlook);
        }
    }
}
