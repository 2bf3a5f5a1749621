/*
 * Stores the settings of several imaging wizards in the Windows registry and exposes them as typed
 * properties that raise change notifications. The constructor opens one writable subkey per wizard
 * under Key_CALVENIX5, which the base class supplies. It keeps those handles in fields for the
 * object's lifetime, and the finalizer closes them. Every getter reads a named value from its
 * wizard's subkey and falls back to a fixed default when the value is absent. Every setter writes
 * the value back and then calls NotifyPropertyChanged with the property's own name. IMPPassword
 * alone is stored on Key_CALVENIX5 itself rather than on a wizard subkey.
 */
using System;
using CyviNo;
using Microsoft.Win32;

namespace CALVENIX5
{
    /// <summary>
    /// Each wizard's settings live under their own subkey of Key_CALVENIX5. Value names such as
    /// "WinPEOutputDir" repeat across wizards but are stored separately, so changing one wizard's
    /// folder never changes another's.
    /// </summary>
    public class CALVENIX5Registry : BbRegistry
    {
        /// <summary>
        /// These are writable subkey handles, assigned once in the constructor and reused by every
        /// accessor of the matching wizard section rather than reopened on each call; they are
        /// closed only by the finalizer.
        /// </summary>
        private RegistryKey keyGhostConsoleWizard;
        private RegistryKey keyGhostCastServerWizard;
        private RegistryKey keyGhostClientWizard;
        private RegistryKey keyGhostOfflineDeploymentWizard;
        private RegistryKey keyDISMBasicCaptureWizard;
        private RegistryKey keyDISMBasicDeployWizard;
        private RegistryKey keyDISMDeploymentWizard;
        private RegistryKey keyCustomWindowsPEWizard;

        // GhostCastServer Wizard
        public string GhostCastServerWizard_GhostSessionName
        {
            // GetValue returns the default string.Empty when the value has never been written, so
            // a missing value and a stored empty string look the same to callers. The cast expects
            // a string, which is what the setter writes.
            get { return (string)keyGhostCastServerWizard.GetValue("GhostSessionName", string.Empty); }
            set
            {
                // RegistryKey.SetValue rejects a null value with an ArgumentNullException, so a
                // null assignment is dropped: the stored value stays and no change notification is
                // raised. An empty string is still written.
                if (value == null) { return; }
                keyGhostCastServerWizard.SetValue("GhostSessionName", value);
                // The notification follows the write, so a listener that reads the property back
                // in response already gets the new value.
                NotifyPropertyChanged("GhostCastServerWizard_GhostSessionName");
            }
        }
        public string GhostCastServerWizard_GhostExecutablesDir
        {
            get { return (string)keyGhostCastServerWizard.GetValue("GhostExecutablesDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyGhostCastServerWizard.SetValue("GhostExecutablesDir", value);
                NotifyPropertyChanged("GhostCastServerWizard_GhostExecutablesDir");
            }
        }
        public string GhostCastServerWizard_WinPEOutputDir
        {
            get { return (string)keyGhostCastServerWizard.GetValue("WinPEOutputDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyGhostCastServerWizard.SetValue("WinPEOutputDir", value);
                NotifyPropertyChanged("GhostCastServerWizard_WinPEOutputDir");
            }
        }
        public bool GhostCastServerWizard_CreateWIMImage
        {
            // A missing value defaults to true, so a fresh subkey reports the output enabled. The
            // value is stored as text: for example, assigning false writes the string "False"
            // because SetValue converts a non-integer object with ToString, and
            // Convert.ToBoolean("False") reads it back as false.
            get { return Convert.ToBoolean(keyGhostCastServerWizard.GetValue("CreateWIMImage", true)); }
            set
            {
                // Boolean setters need no null check because a bool can't be null. Each assignment
                // writes and notifies even when the new value equals the stored one, since nothing
                // compares them first.
                keyGhostCastServerWizard.SetValue("CreateWIMImage", value);
                NotifyPropertyChanged("GhostCastServerWizard_CreateWIMImage");
            }
        }
        public bool GhostCastServerWizard_CreateISOImage
        {
            get { return Convert.ToBoolean(keyGhostCastServerWizard.GetValue("CreateISOImage", true)); }
            set
            {
                keyGhostCastServerWizard.SetValue("CreateISOImage", value);
                NotifyPropertyChanged("GhostCastServerWizard_CreateISOImage");
            }
        }

        // GhostClient Wizard
        public string GhostClientWizard_GhostClientDir
        {
            get { return (string)keyGhostClientWizard.GetValue("GhostClientDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyGhostClientWizard.SetValue("GhostClientDir", value);
                NotifyPropertyChanged("GhostClientWizard_GhostClientDir");
            }
        }
        public string GhostClientWizard_WinPEOutputDir
        {
            get { return (string)keyGhostClientWizard.GetValue("WinPEOutputDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyGhostClientWizard.SetValue("WinPEOutputDir", value);
                NotifyPropertyChanged("GhostClientWizard_WinPEOutputDir");
            }
        }
        public bool GhostClientWizard_CreateWIMImage
        {
            get { return Convert.ToBoolean(keyGhostClientWizard.GetValue("CreateWIMImage", true)); }
            set
            {
                keyGhostClientWizard.SetValue("CreateWIMImage", value);
                NotifyPropertyChanged("GhostClientWizard_CreateWIMImage");
            }
        }
        public bool GhostClientWizard_CreateISOImage
        {
            get { return Convert.ToBoolean(keyGhostClientWizard.GetValue("CreateISOImage", true)); }
            set
            {
                keyGhostClientWizard.SetValue("CreateISOImage", value);
                NotifyPropertyChanged("GhostClientWizard_CreateISOImage");
            }
        }

        // GhostOfflineDeployment Wizard
        public string GhostOfflineDeploymentWizard_GhostExecutablesDir
        {
            get { return (string)keyGhostOfflineDeploymentWizard.GetValue("GhostExecutablesDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyGhostOfflineDeploymentWizard.SetValue("GhostExecutablesDir", value);
                NotifyPropertyChanged("GhostOfflineDeploymentWizard_GhostExecutablesDir");
            }
        }
        public string GhostOfflineDeploymentWizard_GHOToDeployPath
        {
            // This holds a path to a single image file rather than a folder. Like the other
            // strings it reads as string.Empty until first set, so empty means no path has been
            // saved.
            get { return (string)keyGhostOfflineDeploymentWizard.GetValue("GHOToDeployPath", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyGhostOfflineDeploymentWizard.SetValue("GHOToDeployPath", value);
                NotifyPropertyChanged("GhostOfflineDeploymentWizard_GHOToDeployPath");
            }
        }

        // DISMBasicCapture Wizard
        public string DISMBasicCaptureWizard_WinPEOutputDir
        {
            // This value is independent of the other wizards' WinPEOutputDir values. Writing here
            // raises only the notification name DISMBasicCaptureWizard_WinPEOutputDir, so
            // listeners bound to another wizard's folder are not notified.
            get { return (string)keyDISMBasicCaptureWizard.GetValue("WinPEOutputDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyDISMBasicCaptureWizard.SetValue("WinPEOutputDir", value);
                NotifyPropertyChanged("DISMBasicCaptureWizard_WinPEOutputDir");
            }
        }
        public bool DISMBasicCaptureWizard_CreateWIMImage
        {
            get { return Convert.ToBoolean(keyDISMBasicCaptureWizard.GetValue("CreateWIMImage", true)); }
            set
            {
                keyDISMBasicCaptureWizard.SetValue("CreateWIMImage", value);
                NotifyPropertyChanged("DISMBasicCaptureWizard_CreateWIMImage");
            }
        }
        public bool DISMBasicCaptureWizard_CreateISOImage
        {
            get { return Convert.ToBoolean(keyDISMBasicCaptureWizard.GetValue("CreateISOImage", true)); }
            set
            {
                keyDISMBasicCaptureWizard.SetValue("CreateISOImage", value);
                NotifyPropertyChanged("DISMBasicCaptureWizard_CreateISOImage");
            }
        }

        // DISMBasicDeploy Wizard
        public string DISMBasicDeployWizard_WIMToDeployPath
        {
            // The deploy wizard keeps its image path and its own output folder side by side in one
            // subkey; setting one leaves the other untouched.
            get { return (string)keyDISMBasicDeployWizard.GetValue("WIMToDeployPath", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyDISMBasicDeployWizard.SetValue("WIMToDeployPath", value);
                NotifyPropertyChanged("DISMBasicDeployWizard_WIMToDeployPath");
            }
        }
        public string DISMBasicDeployWizard_WinPEOutputDir
        {
            get { return (string)keyDISMBasicDeployWizard.GetValue("WinPEOutputDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyDISMBasicDeployWizard.SetValue("WinPEOutputDir", value);
                NotifyPropertyChanged("DISMBasicDeployWizard_WinPEOutputDir");
            }
        }
        public bool DISMBasicDeployWizard_CreateWIMImage
        {
            get { return Convert.ToBoolean(keyDISMBasicDeployWizard.GetValue("CreateWIMImage", true)); }
            set
            {
                keyDISMBasicDeployWizard.SetValue("CreateWIMImage", value);
                NotifyPropertyChanged("DISMBasicDeployWizard_CreateWIMImage");
            }
        }
        public bool DISMBasicDeployWizard_CreateISOImage
        {
            get { return Convert.ToBoolean(keyDISMBasicDeployWizard.GetValue("CreateISOImage", true)); }
            set
            {
                keyDISMBasicDeployWizard.SetValue("CreateISOImage", value);
                NotifyPropertyChanged("DISMBasicDeployWizard_CreateISOImage");
            }
        }

        // DISMDeployment Wizard
        public string DISMDeploymentWizard_DiskPartScriptPath
        {
            get { return (string)keyDISMDeploymentWizard.GetValue("DiskPartScriptPath", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyDISMDeploymentWizard.SetValue("DiskPartScriptPath", value);
                NotifyPropertyChanged("DISMDeploymentWizard_DiskPartScriptPath");
            }
        }
        /// <summary>
        /// Argument text is stored and returned exactly as assigned, with no parsing, trimming or
        /// validation in this class; an empty string reads the same as never set.
        /// </summary>
        public string DISMDeploymentWizard_ApplyImageDISMArgs
        {
            get { return (string)keyDISMDeploymentWizard.GetValue("ApplyImageDISMArgs", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyDISMDeploymentWizard.SetValue("ApplyImageDISMArgs", value);
                NotifyPropertyChanged("DISMDeploymentWizard_ApplyImageDISMArgs");
            }
        }
        /// <summary>
        /// This is the third free-text argument value of this wizard. It follows the same
        /// null-skip, write, then notify order as the others in its section.
        /// </summary>
        public string DISMDeploymentWizard_BCDBootArgs
        {
            get { return (string)keyDISMDeploymentWizard.GetValue("BCDBootArgs", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyDISMDeploymentWizard.SetValue("BCDBootArgs", value);
                NotifyPropertyChanged("DISMDeploymentWizard_BCDBootArgs");
            }
        }
        public string DISMDeploymentWizard_WinPEOutputDir
        {
            get { return (string)keyDISMDeploymentWizard.GetValue("WinPEOutputDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyDISMDeploymentWizard.SetValue("WinPEOutputDir", value);
                NotifyPropertyChanged("DISMDeploymentWizard_WinPEOutputDir");
            }
        }
        public bool DISMDeploymentWizard_CreateWIMImage
        {
            get { return Convert.ToBoolean(keyDISMDeploymentWizard.GetValue("CreateWIMImage", true)); }
            set
            {
                keyDISMDeploymentWizard.SetValue("CreateWIMImage", value);
                NotifyPropertyChanged("DISMDeploymentWizard_CreateWIMImage");
            }
        }
        public bool DISMDeploymentWizard_CreateISOImage
        {
            get { return Convert.ToBoolean(keyDISMDeploymentWizard.GetValue("CreateISOImage", true)); }
            set
            {
                keyDISMDeploymentWizard.SetValue("CreateISOImage", value);
                NotifyPropertyChanged("DISMDeploymentWizard_CreateISOImage");
            }
        }

        // CustomWindowsPE Wizard
        public bool CustomWindowsPEWizard_IncludeGhostImagingTools
        {
            // The include and start flags default to false, unlike this wizard's CreateWIMImage
            // and CreateISOImage flags, which default to true. A freshly created subkey therefore
            // reads as no optional tools included but both output images enabled.
            get { return Convert.ToBoolean(keyCustomWindowsPEWizard.GetValue("IncludeGhostImagingTools", false)); }
            set
            {
                keyCustomWindowsPEWizard.SetValue("IncludeGhostImagingTools", value);
                NotifyPropertyChanged("CustomWindowsPEWizard_IncludeGhostImagingTools");
            }
        }
        public bool CustomWindowsPEWizard_IncludeGhostClient
        {
            get { return Convert.ToBoolean(keyCustomWindowsPEWizard.GetValue("IncludeGhostClient", false)); }
            set
            {
                keyCustomWindowsPEWizard.SetValue("IncludeGhostClient", value);
                NotifyPropertyChanged("CustomWindowsPEWizard_IncludeGhostClient");
            }
        }
        /// <summary>
        /// This is stored independently of IncludeGhostClient; the setter does not check or change
        /// the other flag, so any dependency between them is left to callers.
        /// </summary>
        public bool CustomWindowsPEWizard_StartGhostClientAutomatically
        {
            get { return Convert.ToBoolean(keyCustomWindowsPEWizard.GetValue("StartGhostClientAutomatically", false)); }
            set
            {
                keyCustomWindowsPEWizard.SetValue("StartGhostClientAutomatically", value);
                NotifyPropertyChanged("CustomWindowsPEWizard_StartGhostClientAutomatically");
            }
        }
        /// <summary>
        /// This GhostExecutablesDir is separate from the values of the same name under the
        /// GhostCastServer and GhostOfflineDeployment subkeys.
        /// </summary>
        public string CustomWindowsPEWizard_GhostExecutablesDir
        {
            get { return (string)keyCustomWindowsPEWizard.GetValue("GhostExecutablesDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyCustomWindowsPEWizard.SetValue("GhostExecutablesDir", value);
                NotifyPropertyChanged("CustomWindowsPEWizard_GhostExecutablesDir");
            }
        }
        public string CustomWindowsPEWizard_GhostClientDir
        {
            get { return (string)keyCustomWindowsPEWizard.GetValue("GhostClientDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyCustomWindowsPEWizard.SetValue("GhostClientDir", value);
                NotifyPropertyChanged("CustomWindowsPEWizard_GhostClientDir");
            }
        }
        public string CustomWindowsPEWizard_WinPEOutputDir
        {
            get { return (string)keyCustomWindowsPEWizard.GetValue("WinPEOutputDir", string.Empty); }
            set
            {
                if (value == null) { return; }
                keyCustomWindowsPEWizard.SetValue("WinPEOutputDir", value);
                NotifyPropertyChanged("CustomWindowsPEWizard_WinPEOutputDir");
            }
        }
        public bool CustomWindowsPEWizard_CreateWIMImage
        {
            get { return Convert.ToBoolean(keyCustomWindowsPEWizard.GetValue("CreateWIMImage", true)); }
            set
            {
                keyCustomWindowsPEWizard.SetValue("CreateWIMImage", value);
                NotifyPropertyChanged("CustomWindowsPEWizard_CreateWIMImage");
            }
        }
        public bool CustomWindowsPEWizard_CreateISOImage
        {
            get { return Convert.ToBoolean(keyCustomWindowsPEWizard.GetValue("CreateISOImage", true)); }
            set
            {
                keyCustomWindowsPEWizard.SetValue("CreateISOImage", value);
                NotifyPropertyChanged("CustomWindowsPEWizard_CreateISOImage");
            }
        }

        // Import: the password of .imp repository archives
        public string IMPPassword
        {
            // This is read from and written to Key_CALVENIX5 directly, not a wizard subkey, so one
            // value is shared across all wizard sections and is returned exactly as it was
            // written.
            get { return (string)Key_CALVENIX5.GetValue("IMPPassword", string.Empty); }
            set
            {
                // As with the other string setters, null leaves the saved value in place.
                // Assigning string.Empty makes the getter return the same result as when nothing
                // was ever saved.
                if (value == null) { return; }
                Key_CALVENIX5.SetValue("IMPPassword", value);
                NotifyPropertyChanged("IMPPassword");
            }
        }

        /// <summary>
        /// The base constructor has already run when this body starts, as C# requires, so
        /// Key_CALVENIX5 is available here. CreateSubKey opens a subkey if it exists or creates it,
        /// and returns it writable, so the setters can write without reopening. Any exception from
        /// CreateSubKey propagates out of the constructor, because nothing here catches it.
        /// </summary>
        public CALVENIX5Registry()
        {
            // Keep these subkey names unchanged: renaming one would make that wizard start from
            // its defaults, since its existing values stay under the old name.
            keyGhostConsoleWizard = Key_CALVENIX5.CreateSubKey("GhostConsoleWizard");
            keyGhostCastServerWizard = Key_CALVENIX5.CreateSubKey("GhostCastServerWizard");
            keyGhostClientWizard = Key_CALVENIX5.CreateSubKey("GhostClientWizard");
            keyGhostOfflineDeploymentWizard = Key_CALVENIX5.CreateSubKey("GhostOfflineDeploymentWizard");
            keyDISMBasicCaptureWizard = Key_CALVENIX5.CreateSubKey("DISMBasicCaptureWizard");
            keyDISMBasicDeployWizard = Key_CALVENIX5.CreateSubKey("DISMBasicDeployWizard");
            keyDISMDeploymentWizard = Key_CALVENIX5.CreateSubKey("DISMDeploymentWizard");
            // The accessors assume every field is non-null; all eight are assigned here before the
            // constructor returns.
            keyCustomWindowsPEWizard = Key_CALVENIX5.CreateSubKey("CustomWindowsPEWizard");
        }
        /// <summary>
        /// This runs when the garbage collector finalizes the object, and that timing is up to the
        /// collector, so the subkey handles stay open at least as long as the object is reachable.
        /// Key_CALVENIX5 itself is not closed here.
        /// </summary>
        ~CALVENIX5Registry()
        {
            // The order of these Close calls has no effect, because each closes only its own
            // handle and no subkey depends on another being open.
            keyGhostCastServerWizard.Close();
            keyGhostConsoleWizard.Close();
            keyGhostClientWizard.Close();
            keyGhostOfflineDeploymentWizard.Close();
            keyDISMBasicCaptureWizard.Close();
            keyDISMBasicDeployWizard.Close();
            keyDISMDeploymentWizard.Close();
            keyCustomWindowsPEWizard.Close();
        }
    }
}
