using Microsoft.Win32;

namespace CyviNo.Windows
{
	// https://www.lewan.com/blog/2017/05/03/pending-reboot-powershell
	public static class Utilities
	{
		/// <summary>
		/// Returns true if any of the registry markers below is present. Each check can only set
		/// the flag, never clear it, so the checks are independent and their order does not change
		/// the result.
		/// </summary>
		public static bool PendingReboot()
		{
			bool status = false;

			using (RegistryKey software = Registry.LocalMachine.OpenSubKey(@"Software")) {
				// Check Control - Updates - UpdateExeVolatile
				if (software != null)
					// Set bool to true if registry key doesn't return null
					if (software.OpenSubKey(@"Microsoft\Updates")?.GetValue("UpdateExeVolatile")?.ToString() != null) {
						// Any value other than the text "0" counts as a pending restart. The check
						// above has already ruled out a missing value.
						if (software?.OpenSubKey(@"Microsoft\Updates")?.GetValue("UpdateExeVolatile")?.ToString() != "0") {
							status = true;
						}
					}

				// Check Control - Windows Update - RebootRequired / PostRebootReporting
				if (software?.OpenSubKey(@"Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired") != null) {
					status = true;
				}

				if (software == null || (software?.OpenSubKey(@"Microsoft\Windows\CurrentVersion\WindowsUpdate\Services\Pending")?.SubKeyCount ?? 0) != 0) {
					status = true;
				}

				// Check Control - Windows Update - RebootRequired / PostRebootReporting
				if (software?.OpenSubKey(@"Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\PostRebootReporting") != null) {
					status = true;
				}

				// Check Control - Windows Update - RunOnce / PostRebootReporting (older OS)
				if (software?.OpenSubKey(@"Microsoft\Windows\CurrentVersion\RunOnce")?.GetValue("DVDRebootSignal") != null) {
					status = true;
				}

				// Check Control - Component Based Servicing - RebootPending / RebootInProgress / PackagesPending
				if (software?.OpenSubKey(@"Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending") != null) {
					status = true;
				}

				if (software?.OpenSubKey(@"Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootInProgress") != null) {
					status = true;
				}

				if (software?.OpenSubKey(@"Microsoft\Windows\CurrentVersion\Component Based Servicing\PackagesPending") != null) {
					status = true;
				}

				// Check Control - Windows Server Manager - ComponentBasedServicingReboot
				if (software?.OpenSubKey(@"Microsoft\ServerManager\CurrentRebootAttempts") != null) {
					status = true;
				}
			}

			// These checks cover pending domain joins and pending file renames. Only whether the
			// value exists matters, not what it contains.
			using (RegistryKey system = Registry.LocalMachine.OpenSubKey(@"System")) {
				// Check Control - Session Manager - Pending Domain Join
				if (system != null)
					// Set bool to true if registry key doesn't return null
					if (system.OpenSubKey(@"CurrentControlSet\Services\Netlogon")?.GetValue("JoinDomain") != null) {
						status = true;
					}

				// Check Control - Netlogon - Pending Domain Join
				if (system != null)
					// Set bool to true if registry key doesn't return null
					if (system.OpenSubKey(@"CurrentControlSet\Services\Netlogon")?.GetValue("AvoidSpnSet") != null) {
						status = true;
					}

				// Check Control - Session Manager - PendingFileRenameOperations
				if (system != null)
					// Set bool to true if registry key doesn't return null
					if (system.OpenSubKey(@"CurrentControlSet\Control\Session Manager")?.GetValue("PendingFileRenameOperations") != null) {
						status = true;
					}

				// Check Control - Session Manager - PendingFileRenameOperations2
				if (system != null)
					// Set bool to true if registry key doesn't return null
					if (system.OpenSubKey(@"CurrentControlSet\Control\Session Manager")?.GetValue("PendingFileRenameOperations2") != null) {
						status = true;
					}
			}

			return status;
		}
	}
}
