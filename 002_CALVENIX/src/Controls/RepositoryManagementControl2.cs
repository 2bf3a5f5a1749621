/*
 * Manages repositories through a property grid bound to the repository manager, with a row of
 * action buttons whose visibility follows the type of the selected grid row. Five long-running
 * handlers (analyze all, update all, analyze, update, import) share one pattern: set
 * Controller.IsBusy, enable Cancel, store a fresh CancellationTokenSource on Controller, run the
 * work with Task.Run, report the outcome through Controller.ReportProgress, then reset both in
 * finally. btnCancel_Click signals whichever source is stored on Controller at that moment. The
 * other actions run on the UI thread, and the destructive ones ask for confirmation first. The
 * grid is repainted whenever the manager raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CALVENIX.Controls
{
	/// <summary>
	/// User control docked to fill its parent: the grid fills the top and the button panel and
	/// Cancel button sit along the bottom edge.
	/// </summary>
	public class RepositoryManagementControl2 : UserControl
	{
		/// <summary>
		/// Re-reads the singleton on every access, so this control holds no reference of its own to
		/// the controller.
		/// </summary>
		private Controller Controller
		{
			get
			{
				return Controller.Instance;
			}
		}
		public CyviNo.Log.TextLog2 Log
		{
			get
			{
				return Controller.Log;
			}
		}

		/// <summary>
		/// Every handler reaches the manager through this singleton. OnLoad instead binds the grid
		/// to Controller.RepositoryManager2.
		/// </summary>
		private CyviNo.Repository.RepositoryManager2 RepositoryManager
		{
			get
			{
				return CyviNo.Repository.RepositoryManager2.Instance;
			}
		}

		#region Constructors
		public RepositoryManagementControl2()
		{
			InitializeComponent();
			this.Dock = DockStyle.Fill;

			// Handle changes
			RepositoryManager.PropertyChanged += (sender, pcee) =>
			{
				// The manager can raise PropertyChanged from a Task.Run worker while an analyze or
				// update runs. BeginInvoke queues the refresh on the UI thread without blocking
				// the worker.
				propertyGrid.BeginInvoke((MethodInvoker)(() =>
				{
					propertyGrid?.Refresh();
				}));
			};

			// Button visibility is driven only by this handler, so no action button shows until a
			// row is selected.
			propertyGrid.SelectedGridItemChanged += PropertyGrid_SelectedGridItemChanged;

			// Handle UI state changes (e.g. Controller.IsBusy)
			UI.SetIsBusyDisabledBinding(propertyGrid);
			// Cancel is deliberately left out of this list: it has to stay usable while
			// Controller.IsBusy is true.
			UI.SetIsBusyDisabledBinding(this.btnAddRepository);
			UI.SetIsBusyDisabledBinding(this.btnAnalyzeAll);
			UI.SetIsBusyDisabledBinding(this.btnUpdateAll);
			UI.SetIsBusyDisabledBinding(this.btnAnalyze);
			UI.SetIsBusyDisabledBinding(this.btnImport);
			UI.SetIsBusyDisabledBinding(this.btnExplore);
			UI.SetIsBusyDisabledBinding(this.btnShare);
			UI.SetIsBusyDisabledBinding(this.btnRemove);
			UI.SetIsBusyDisabledBinding(this.btnUpdate);
			UI.SetIsBusyDisabledBinding(this.btnCleanupDatabases);
			UI.SetIsBusyDisabledBinding(this.btnDelete);
		}

		/// <summary>
		/// Hides every context button, then shows the set for the new row's declared property type.
		/// Example: selecting a Repository row shows Update, Analyze, Import, Explore, Share and
		/// Remove.
		/// </summary>
		private void PropertyGrid_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
		{
			// Hide context-specific buttons
			btnAddRepository.Visible = false;
			btnAnalyzeAll.Visible = false;
			btnUpdateAll.Visible = false;
			btnAnalyze.Visible = false;
			btnUpdate.Visible = false;
			btnImport.Visible = false;
			btnExplore.Visible = false;
			btnShare.Visible = false;
			btnRemove.Visible = false;
			btnCleanupDatabases.Visible = false;
			btnDelete.Visible = false;

			// Display context-appropriate buttons for the new selection
			// Reference: https://docs.microsoft.com/en-us/dotnet/framework/winforms/advanced/how-to-access-the-internals-of-a-propertygrid-control#determining-what-is-selected-in-the-property-grid
			Type selType = null;
			// Category rows have no PropertyDescriptor, so selType stays null and every context
			// button stays hidden.
			if(e.NewSelection.PropertyDescriptor != null && e.NewSelection.PropertyDescriptor.PropertyType != null)
			{
				selType = e.NewSelection.PropertyDescriptor.PropertyType;
			}

			// Repository Collection
			if(selType == typeof(CyviNo.Repository.RepositoryCollection))
			{
				btnAddRepository.Visible = true;
				btnAnalyzeAll.Visible = true;
				btnUpdateAll.Visible = true;
			}
			// Repository
			else if(selType == typeof(CyviNo.Repository.Repository))
			{
				btnUpdate.Visible = true;
				btnAnalyze.Visible = true;
				btnImport.Visible = true;
				btnExplore.Visible = true;
				btnShare.Visible = true;
				btnRemove.Visible = true;
			}
			// Databases Collection
			else if(selType == typeof(CyviNo.Repository.DatabaseCollection))
			{
				btnCleanupDatabases.Visible = true;
			}
			// Database
			else if(selType == typeof(CyviNo.Repository.Database))
			{
				btnDelete.Visible = true;
			}
		}

		#endregion


		#region Boilerplate
		/// <summary>
		/// The grid has to be bound here rather than in the constructor, because
		/// RepositoryManager.Initialize must run before the grid reads the manager.
		/// </summary>
		protected override async void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Initialize the RepositoryManager
			RepositoryManager.Initialize();

			propertyGrid.SelectedObject = Controller.RepositoryManager2;
			// Expand the Repositories collection node
			propertyGrid.SelectedGridItem = propertyGrid.SelectedGridItem.Parent.GridItems[1];
			propertyGrid.SelectedGridItem.Expanded = true;
			Controller.ReportProgress(0, 0, false, "Repositories must be analyzed before their details are available.");
		}

		/// <summary>
		/// Analyzes every repository. The result shows up in the grid through PropertyChanged
		/// refreshes, not through any return value.
		/// </summary>
		public async void btnAnalyzeAll_Click(object sender, EventArgs e)
		{
			Controller.IsBusy = true;
			btnCancel.Enabled = true;
			Controller.CancellationTokenSource = new System.Threading.CancellationTokenSource();
			try
			{
				await Task.Run(() =>
				{
					// A new source for each run is stored on Controller, before the run starts,
					// so btnCancel_Click reaches it. An earlier cancel never carries over.
					using(var cancellationTokenSource = Controller.CancellationTokenSource)
					{
						// A copy of the Repositories collection is passed, so Analyze iterates a
						// snapshot taken when the run started.
						RepositoryManager.Analyze(new List<CyviNo.Repository.Repository>(RepositoryManager.Repositories), Controller.CancellationTokenSource.Token);
					}
					Controller.ReportProgress(0, 0, false, "Analyzing all Repositories complete.");
				});
			}
			catch(System.OperationCanceledException)
			{
				Controller.ReportProgress(0, 0, false, $"Analyzing all Repositories cancelled.");
			}
			catch(Exception ex)
			{
				Controller.ReportProgress(0, 0, false, $"Error analyzing all Repositories: {ex.Message}");
			}
			finally
			{
				btnCancel.Enabled = false;
				Controller.IsBusy = false;
			}
		}

		public async void btnUpdateAll_Click(object sender, EventArgs e)
		{
			// The key counts as valid through its expiration day. Example: a key expiring today
			// passes, one that expired yesterday shows the message. No busy state is set before
			// this return.
			if(Controller.LicenseKey == null || Controller.LicenseKey.ExpirationDate < DateTime.Today)
			{
				var ignore = MessageBox.Show($"The License Key registered on this PC is invalid or has expired.\r\n\r\nThe License Key registered on this PC can be updated from the Main Menu's \"Licensing\" option.", $"Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			Controller.IsBusy = true;
			btnCancel.Enabled = true;
			Controller.CancellationTokenSource = new System.Threading.CancellationTokenSource();
			try
			{
				await Task.Run(() =>
				{
					using(var cancellationTokenSource = Controller.CancellationTokenSource)
					{
						// Analyze runs first because it fills in each repository's AccessError,
						// which the filter below reads.
						RepositoryManager.Analyze(new List<CyviNo.Repository.Repository>(RepositoryManager.Repositories), Controller.CancellationTokenSource.Token);
						// Determine which repositories have no Access Errors
						var hasNoAccessErrors = new List<CyviNo.Repository.Repository>();
						// Only repositories with a blank AccessError go to Update. Example: with
						// three repositories and one unreachable, two are updated and the third is
						// skipped without being reported.
						foreach(var repo in RepositoryManager.Repositories)
						{
							if(string.IsNullOrWhiteSpace(repo.AccessError))
							{
								hasNoAccessErrors.Add(repo);
							}
						}
						RepositoryManager.Update(hasNoAccessErrors, Controller.CancellationTokenSource.Token);
					}
					Controller.ReportProgress(0, 0, false, "Updating all Repositories complete.");
				});
			}
			catch(System.OperationCanceledException)
			{
				Controller.ReportProgress(0, 0, false, $"Updating all Repositories cancelled.");
			}
			catch(Exception ex)
			{
				Controller.ReportProgress(0, 0, false, $"Error updating all Repositories: {ex.Message}");
			}
			finally
			{
				btnCancel.Enabled = false;
				Controller.IsBusy = false;
			}
		}

		public async void btnAnalyze_Click(object sender, EventArgs e)
		{
			Controller.IsBusy = true;
			btnCancel.Enabled = true;
			Controller.CancellationTokenSource = new System.Threading.CancellationTokenSource();
			// The selection is read on the UI thread before Task.Run, so the worker never touches
			// the grid. The button only shows on Repository rows, so the cast is expected to
			// succeed.
			CyviNo.Repository.Repository repo = propertyGrid.SelectedGridItem.Value as CyviNo.Repository.Repository;
			try
			{
				await Task.Run(() =>
				{
					using(var cancellationTokenSource = Controller.CancellationTokenSource)
					{
						var list = new List<CyviNo.Repository.Repository>();
						list.Add(repo);
						RepositoryManager.Analyze(list, Controller.CancellationTokenSource.Token);
					}
					Controller.ReportProgress(0, 0, false, $"Analyzing Repository '{repo.Label}' complete.");
				});
			}
			catch(System.OperationCanceledException)
			{
				Controller.ReportProgress(0, 0, false, $"Analyzing Repository '{repo.Label}' cancelled.");
			}
			catch(Exception ex)
			{
				Controller.ReportProgress(0, 0, false, $"Error analyzing all Repository '{repo.Label}': {ex.Message}");
			}
			finally
			{
				btnCancel.Enabled = false;
				Controller.IsBusy = false;
			}
		}

		private async void btnUpdate_Click(object sender, EventArgs e)
		{
			if(Controller.LicenseKey == null || Controller.LicenseKey.ExpirationDate < DateTime.Today)
			{
				var ignore = MessageBox.Show($"The License Key registered on this PC is invalid or has expired.\r\n\r\nThe License Key registered on this PC can be updated from the Main Menu's \"Licensing\" option.", $"Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			Controller.IsBusy = true;
			btnCancel.Enabled = true;
			Controller.CancellationTokenSource = new System.Threading.CancellationTokenSource();
			// Captured before Task.Run, as in btnAnalyze_Click. Both the worker and the catch
			// blocks use this one captured instance.
			CyviNo.Repository.Repository repo = propertyGrid.SelectedGridItem.Value as CyviNo.Repository.Repository;
			try
			{
				await Task.Run(() =>
				{
					using(var cancellationTokenSource = Controller.CancellationTokenSource)
					{
						var list = new List<CyviNo.Repository.Repository>();
						list.Add(repo);
						// Perform Analyze on single Repository first
						RepositoryManager.Analyze(list, Controller.CancellationTokenSource.Token);
						// An inaccessible repository is reported and the lambda returns early. The
						// using still disposes the source, and the completion message below is
						// skipped.
						if(!string.IsNullOrWhiteSpace(list[0].AccessError))
						{
							Controller.ReportProgress(0, 0, false, $"Error updating Repository '{repo.Label}' (inaccessible): {list[0].AccessError}");
							return;
						}
						// Perform Update on single Repository
						RepositoryManager.Update(list, Controller.CancellationTokenSource.Token);
					}
					Controller.ReportProgress(0, 0, false, $"Updating Repository '{repo.Label}' complete.");
				});
			}
			catch(System.OperationCanceledException)
			{
				Controller.ReportProgress(0, 0, false, $"Updating Repository '{repo.Label}' cancelled.");
			}
			catch(Exception ex)
			{
				Controller.ReportProgress(0, 0, false, $"Error updating Repository '{repo.Label}': {ex.Message}");
			}
			finally
			{
				btnCancel.Enabled = false;
				Controller.IsBusy = false;
			}
		}

		public async void btnImport_Click(object sender, EventArgs e)
		{
			// Accessibility is checked before the file dialog so the user is never asked to pick a
			// file for a repository that cannot be reached.
			CyviNo.Repository.Repository repo = propertyGrid.SelectedGridItem.Value as CyviNo.Repository.Repository;
			repo.CheckAccessibility();
			if(!string.IsNullOrEmpty(repo.AccessError))
			{
				MessageBox.Show($"Unable to access Repository: {repo.AccessError}");
				return;
			}

			FileInfo impFI = null;
			using(OpenFileDialog openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Title = $"Select a CALVENIX Repository";
				openFileDialog.Filter = $"CALVENIX Repository|*.imp";
				if(openFileDialog.ShowDialog() == DialogResult.OK)
				{
					impFI = new FileInfo(openFileDialog.FileName);
				}
				else
				{
					// Cancelling the dialog returns before any busy state is set, so nothing needs
					// to be undone.
					return;
				}
			}

			Controller.IsBusy = true;
			btnCancel.Enabled = true;
			Controller.CancellationTokenSource = new System.Threading.CancellationTokenSource();
			Log.Write($"Repository Management - Importing Repository \"{impFI.Name}\" into Repository \"{repo.DirectoryInfo_Root.FullName}\"");
			try
			{
				await Task.Run(() =>
				{
					using(var cancellationTokenSource = Controller.CancellationTokenSource)
					{
						// Extracts the chosen archive into the repository folder, passing the
						// shared token and Controller.ReportProgress as the progress callback so
						// long extractions can be cancelled and tracked.
						CyviNo.IO.DotNetZip.ParallelExtract(impFI.FullName, repo.Path, CALVENIX.Controller.IMPPassword, Controller.CancellationTokenSource.Token, Controller.ReportProgress);
					}
					Controller.ReportProgress(0, 0, false, $"Importing '{impFI.Name}' into Repository '{repo.Label}' complete.");
				});
			}
			catch(System.OperationCanceledException)
			{
				Controller.ReportProgress(0, 0, false, $"Importing '{impFI.Name}' into Repository '{repo.Label}' cancelled.");
			}
			catch(Exception ex)
			{
				Controller.ReportProgress(0, 0, false, $"Error importing '{impFI.Name}' Repository '{repo.Label}': {ex.Message}");
			}
			finally
			{
				btnCancel.Enabled = false;
				Controller.IsBusy = false;
			}
		}

		private void btnExplore_Click(object sender, EventArgs e)
		{
			CyviNo.Repository.Repository repo = propertyGrid.SelectedGridItem.Value as CyviNo.Repository.Repository;
			repo.CheckAccessibility();
			if(!string.IsNullOrEmpty(repo.AccessError))
			{
				MessageBox.Show($"Unable to access Repository: {repo.AccessError}");
				return;
			}
			// Starting a process with a folder path asks the shell to open that folder with its
			// default handler.
			System.Diagnostics.Process.Start(repo.Path);
		}

		private void btnShare_Click(object sender, EventArgs e)
		{
			CyviNo.Repository.Repository repo = propertyGrid.SelectedGridItem.Value as CyviNo.Repository.Repository;
			repo.CheckAccessibility();
			if(!string.IsNullOrEmpty(repo.AccessError))
			{
				MessageBox.Show($"Unable to access Repository: {repo.AccessError}");
				return;
			}
			// SW_SHOW displays the window normally. SEE_MASK_INVOKEIDLIST lets ShellExecuteEx run
			// the Properties verb, which is supplied by a shell menu handler rather than a
			// registered command.
			const int SW_SHOW = 5;
			const uint SEE_MASK_INVOKEIDLIST = 12;

			SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
			// cbSize must hold the marshaled size of the struct, or ShellExecuteEx rejects it.
			info.cbSize = Marshal.SizeOf(info);
			info.lpVerb = "Properties";
			info.lpFile = repo.Path;
			// Opens the folder's property sheet at the page named "Sharing". The return value of
			// ShellExecuteEx is not checked, so a failure goes unreported.
			info.lpParameters = "Sharing";
			info.nShow = SW_SHOW;
			info.fMask = SEE_MASK_INVOKEIDLIST;
			ShellExecuteEx(ref info);
		}

		/// <summary>
		/// The field order and types mirror the native SHELLEXECUTEINFO layout and must not be
		/// rearranged. CharSet.Auto matches the DllImport so that the string encoding and the
		/// chosen entry point agree.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SHELLEXECUTEINFO
		{
			public int cbSize;
			public uint fMask;
			public IntPtr hwnd;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpVerb;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpFile;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpParameters;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpDirectory;
			public int nShow;
			public IntPtr hInstApp;
			public IntPtr lpIDList;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpClass;
			public IntPtr hkeyClass;
			public uint dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

		private void btnAddRepository_Click(object sender, EventArgs e)
		{
			// Shown modally: this handler blocks until the dialog closes and does not refresh the
			// grid itself.
			CyviNo.Repository.AddRepositoryForm dlg = new CyviNo.Repository.AddRepositoryForm();
			dlg.ShowDialog();
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			// The selection is read before the confirmation: under Mono the grid loses it while
			// the message box disables the window.
			string label = propertyGrid.SelectedGridItem.Label;
			if(MessageBox.Show($"Are you sure you'd like to remove this CALVENIX Repository?\r\n\r\nRemoving this Repository only removes the reference to it on this PC; it does not delete the Repository.", $"Remove Repository", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				// The repository is removed by its grid label, so the label shown in the grid has
				// to identify the entry the manager stores.
				CyviNo.Repository.RepositoryManager2.Instance.Repository_Remove(label);
			}
		}


		private void btnCleanupDatabases_Click(object sender, EventArgs e)
		{
			// The Cleanup button only shows on a DatabaseCollection row, whose parent row is the
			// Repository. Read before the confirmation, as in btnRemove_Click.
			CyviNo.Repository.Repository repo = propertyGrid.SelectedGridItem.Parent.Value as CyviNo.Repository.Repository;
			if(MessageBox.Show($"Are you sure you'd like to clean up the CALVENIX Driver Databases in this CALVENIX Repository?\r\n\r\nThis operation will delete all but the three latest CALVENIX Driver Databases.", $"Cleanup Databases", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				// The dialog text promises the three latest are kept.
				repo.Databases_Cleanup();
				// The repaint makes the grid drop the rows of the removed databases.
				propertyGrid.Refresh();
			}
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			// Get info about selected Database (before the confirmation, as in btnRemove_Click)
			// Because there's no ParentParent, we need to get it this way...
			CyviNo.Repository.Repository repo = propertyGrid.SelectedGridItem.Parent.Parent.Value as CyviNo.Repository.Repository;
			CyviNo.Repository.Database database = propertyGrid.SelectedGridItem.Value as CyviNo.Repository.Database;
			if(MessageBox.Show($"Are you sure you'd like to remove this CALVENIX Driver Database?\r\n\r\nRemoving this Database will permanently delete it from this CALVENIX Repository.", $"Remove Database", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{

				// Delete the selected Database
				repo.Databases_Remove(database);
				// The repaint removes the deleted database's row. The selection is left to
				// whatever the grid picks afterwards.
				propertyGrid.Refresh();
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Disabled at once so a second click cannot arrive while the worker is still stopping.
			btnCancel.Enabled = false;
			// The null check covers a click before any run has created a source. Cancel only
			// signals the token, and the running handler reports "cancelled" when its work throws.
			Controller.CancellationTokenSource?.Cancel();
		}
		#endregion

		#region Microsoft Designer follows
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Starts disabled in the designer and shows the repository manager bound in OnLoad.
		/// </summary>
		private System.Windows.Forms.PropertyGrid propertyGrid;
		/// <summary>
		/// Lives outside the flow panel, so it keeps a fixed place at the bottom right.
		/// </summary>
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Holds every context button in a single flow, so hidden buttons take no space and visible
		/// ones close up from the left.
		/// </summary>
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button btnAnalyzeAll;
		private System.Windows.Forms.Button btnUpdateAll;
		private System.Windows.Forms.Button btnAnalyze;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.Button btnExplore;
		private System.Windows.Forms.Button btnShare;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnCleanupDatabases;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnAddRepository;

		/// <summary>
		/// Designer pattern: disposes the designer's component container, if present, before the
		/// base control cleans up its child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-generated layout. Both the grid and the Cancel button start disabled, and every
		/// action button is wired to its Click handler here.
		/// </summary>
		private void InitializeComponent()
		{
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.btnCancel = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.btnAnalyzeAll = new System.Windows.Forms.Button();
			this.btnUpdateAll = new System.Windows.Forms.Button();
			this.btnAnalyze = new System.Windows.Forms.Button();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.btnImport = new System.Windows.Forms.Button();
			this.btnExplore = new System.Windows.Forms.Button();
			this.btnShare = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnCleanupDatabases = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnAddRepository = new System.Windows.Forms.Button();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid.Enabled = false;
			this.propertyGrid.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.propertyGrid.Size = new System.Drawing.Size(1152, 360);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.ToolbarVisible = false;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Enabled = false;
			this.btnCancel.ForeColor = System.Drawing.Color.Black;
			this.btnCancel.Location = new System.Drawing.Point(1032, 366);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(120, 23);
			this.btnCancel.TabIndex = 38;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.flowLayoutPanel1.BackColor = System.Drawing.SystemColors.Control;
			this.flowLayoutPanel1.Controls.Add(this.btnAddRepository);
			this.flowLayoutPanel1.Controls.Add(this.btnAnalyzeAll);
			this.flowLayoutPanel1.Controls.Add(this.btnUpdateAll);
			this.flowLayoutPanel1.Controls.Add(this.btnAnalyze);
			this.flowLayoutPanel1.Controls.Add(this.btnUpdate);
			this.flowLayoutPanel1.Controls.Add(this.btnImport);
			this.flowLayoutPanel1.Controls.Add(this.btnExplore);
			this.flowLayoutPanel1.Controls.Add(this.btnShare);
			this.flowLayoutPanel1.Controls.Add(this.btnRemove);
			this.flowLayoutPanel1.Controls.Add(this.btnCleanupDatabases);
			this.flowLayoutPanel1.Controls.Add(this.btnDelete);
			this.flowLayoutPanel1.Location = new System.Drawing.Point(-4, 366);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(1034, 23);
			this.flowLayoutPanel1.TabIndex = 39;
			// 
			// btnAnalyzeAll
			// 
			this.btnAnalyzeAll.Location = new System.Drawing.Point(126, 0);
			this.btnAnalyzeAll.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnAnalyzeAll.Name = "btnAnalyzeAll";
			this.btnAnalyzeAll.Size = new System.Drawing.Size(120, 23);
			this.btnAnalyzeAll.TabIndex = 0;
			this.btnAnalyzeAll.Text = "Analyze All";
			this.btnAnalyzeAll.UseVisualStyleBackColor = true;
			this.btnAnalyzeAll.Click += new System.EventHandler(this.btnAnalyzeAll_Click);
			// 
			// btnUpdateAll
			// 
			this.btnUpdateAll.Location = new System.Drawing.Point(249, 0);
			this.btnUpdateAll.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnUpdateAll.Name = "btnUpdateAll";
			this.btnUpdateAll.Size = new System.Drawing.Size(120, 23);
			this.btnUpdateAll.TabIndex = 1;
			this.btnUpdateAll.Text = "Update All";
			this.btnUpdateAll.UseVisualStyleBackColor = true;
			this.btnUpdateAll.Click += new System.EventHandler(this.btnUpdateAll_Click);
			// 
			// btnAnalyze
			// 
			this.btnAnalyze.Location = new System.Drawing.Point(372, 0);
			this.btnAnalyze.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnAnalyze.Name = "btnAnalyze";
			this.btnAnalyze.Size = new System.Drawing.Size(120, 23);
			this.btnAnalyze.TabIndex = 2;
			this.btnAnalyze.Text = "Analyze";
			this.btnAnalyze.UseVisualStyleBackColor = true;
			this.btnAnalyze.Click += new System.EventHandler(this.btnAnalyze_Click);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(495, 0);
			this.btnUpdate.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(120, 23);
			this.btnUpdate.TabIndex = 6;
			this.btnUpdate.Text = "Update";
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnImport
			// 
			this.btnImport.Location = new System.Drawing.Point(618, 0);
			this.btnImport.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(120, 23);
			this.btnImport.TabIndex = 3;
			this.btnImport.Text = "Import";
			this.btnImport.UseVisualStyleBackColor = true;
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// btnExplore
			// 
			this.btnExplore.Location = new System.Drawing.Point(741, 0);
			this.btnExplore.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnExplore.Name = "btnExplore";
			this.btnExplore.Size = new System.Drawing.Size(120, 23);
			this.btnExplore.TabIndex = 4;
			this.btnExplore.Text = "Explore";
			this.btnExplore.UseVisualStyleBackColor = true;
			this.btnExplore.Click += new System.EventHandler(this.btnExplore_Click);
			// 
			// btnShare
			// 
			this.btnShare.Location = new System.Drawing.Point(864, 0);
			this.btnShare.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnShare.Name = "btnShare";
			this.btnShare.Size = new System.Drawing.Size(120, 23);
			this.btnShare.TabIndex = 5;
			this.btnShare.Text = "Share";
			this.btnShare.UseVisualStyleBackColor = true;
			this.btnShare.Click += new System.EventHandler(this.btnShare_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(3, 23);
			this.btnRemove.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(120, 23);
			this.btnRemove.TabIndex = 9;
			this.btnRemove.Text = "Remove";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnCleanupDatabases
			// 
			this.btnCleanupDatabases.Location = new System.Drawing.Point(126, 23);
			this.btnCleanupDatabases.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnCleanupDatabases.Name = "btnCleanupDatabases";
			this.btnCleanupDatabases.Size = new System.Drawing.Size(120, 23);
			this.btnCleanupDatabases.TabIndex = 7;
			this.btnCleanupDatabases.Text = "Cleanup Databases";
			this.btnCleanupDatabases.UseVisualStyleBackColor = true;
			this.btnCleanupDatabases.Click += new System.EventHandler(this.btnCleanupDatabases_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(249, 23);
			this.btnDelete.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(120, 23);
			this.btnDelete.TabIndex = 8;
			this.btnDelete.Text = "Delete";
			this.btnDelete.UseVisualStyleBackColor = true;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnAddRepository
			// 
			this.btnAddRepository.Location = new System.Drawing.Point(3, 0);
			this.btnAddRepository.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.btnAddRepository.Name = "btnAddRepository";
			this.btnAddRepository.Size = new System.Drawing.Size(120, 23);
			this.btnAddRepository.TabIndex = 10;
			this.btnAddRepository.Text = "Add Repository";
			this.btnAddRepository.UseVisualStyleBackColor = true;
			this.btnAddRepository.Click += new System.EventHandler(this.btnAddRepository_Click);
			// 
			// RepositoryManagementControl2
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.propertyGrid);
			this.DoubleBuffered = true;
			this.Name = "RepositoryManagementControl2";
			this.Size = new System.Drawing.Size(1152, 392);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
