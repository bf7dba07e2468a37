/*
 * Backs the system settings page. It maps a logging checkbox onto the shared configuration's
 * LogLevel and imports or exports that configuration as XML. It can also gather recent log folders
 * and settings into a user-chosen zip archive. All settings go through vm.Configuration, which
 * belongs to the owning MainWindowViewModel. Import reuses the login data captured by the most
 * recent Activate call, so Activate must run first.
 */
using Microsoft.Win32;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.DataProviders;
using SelsaRix.UI.WPF.Commands;
using SelsaRix.UI.WPF.UIHelpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels
{
	public class SystemSettingsViewModel : ViewModelBase
	{
		#region private fields
		private readonly MainWindowViewModel vm;
		/// <summary>
		/// Holds the data passed to the most recent Activate call, so that import can rebuild the
		/// same login state.
		/// </summary>
		private ViewModelData latestViewModelData;
		private string currentUserName;
		private bool isImportButtonEnabled;
		#endregion

		#region public properties
		public bool EnableLogging
		{
			get;
			set;
		}

		public bool IsImportButtonEnabled
		{
			get { return isImportButtonEnabled; }
			set
			{
				isImportButtonEnabled = value;
				OnPropertyChanged(nameof(IsImportButtonEnabled));
			}
		}

		public ICommand ChangeUesrCommand
		{
			get { return new Command((Action)vm.ResetSettings); }
		}

		public ICommand ImportCommand
		{
			get { return new Command(OnImportCommand); }
		}

		public ICommand ExportCommand
		{
			get { return new Command(OnExportCommand); }
		}

		public ICommand SaveLogsToZIPCommand
		{
			get { return new Command(ExportLogs); }
		}
		#endregion

		#region constructor
		public SystemSettingsViewModel(MainWindowViewModel vm)
		{
			this.vm = vm;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Deserializes the chosen file into the shared configuration, then reactivates the main
		/// view model with the stored credentials and the DonotLogin and RefreshSettingsView flags
		/// set. Any failure, including no prior Activate, is reported in a message box.
		/// </summary>
		private void OnImportCommand()
		{
			try
			{
				var dlg = new OpenFileDialog()
				{
					Filter = "Text files (*.xml)|*.xml|All files (*.*)|*.*"
				};

				var result = dlg.ShowDialog();
				if (result == true)
				{
					ConfigurationStore.Models.ConfigurationHelper.DeserializeSettings(dlg.FileName, vm.Configuration);
					vm.Activate(new ViewModelData()
					{
						DonotLogin = true,
						RefreshSettingsView = true,
						Login = latestViewModelData.Login,
						Password = latestViewModelData.Password,
						Environment = latestViewModelData.Environment,
						SsoUrl = latestViewModelData.SsoUrl,
						LoginWithSso = latestViewModelData.LoginWithSso
					});
					UIHelper.ShowMessage(vm.GetContainerWindowHandle(), "Settings imported successfully.",
						"Import succeeded", EMessageBoxIcon.Information);
				}
			}
			catch (Exception ex)
			{
				UIHelper.ShowMessage(vm.GetContainerWindowHandle(),
					$"Failed to import settings.\n\nDetails: {ex.Message}",
					"Settings import failed", EMessageBoxIcon.Exclamation);
			}
		}

		private void OnExportCommand()
		{
			try
			{
				// Exports only after SaveViewModel returns true, so pending page edits reach the
				// configuration first. A false result ends the export without a message.
				if (vm.SaveViewModel())
				{
					var dlg = new SaveFileDialog()
					{
						Filter = "Text files (*.xml)|*.xml|All files (*.*)|*.*",
						FileName = ConfigurationHelper.GetCadSystemDisplayName(vm.Configuration) + "_SelsaRixConfiguration.xml"
					};

					var result = dlg.ShowDialog();
					if (result == true)
					{
						var exporter = new SettingsExporter(vm.Configuration);
						exporter.ExportSettings(dlg.FileName);
					}
				}
			}
			catch (Exception ex)
			{
				UIHelper.ShowMessage(vm.GetContainerWindowHandle(),
					$"Unable to export settings.\nMessage: {ex.Message}",
					"Export failure", EMessageBoxIcon.Error);
			}
		}
		#endregion

		#region public methods
		public override void Activate(ViewModelData viewModelData)
		{
			// Any LogLevel above zero checks the box, but saving writes only 1 or 0. A stored
			// level of 3 with the box checked therefore makes IsModified compare 3 with 1 and
			// report a change.
			EnableLogging = 0 < vm.Configuration.LogLevel;
			OnPropertyChanged(nameof(EnableLogging));
			IsImportButtonEnabled = viewModelData.SettingsEnabled;
			OnPropertyChanged(nameof(IsImportButtonEnabled));

			currentUserName = viewModelData.Login;
			this.latestViewModelData = viewModelData;
		}

		public override bool SaveViewModelData()
		{
			vm.Configuration.LogLevel = EnableLogging ? 1 : 0;
			return true;
		}

		public override bool IsModified()
		{
			return !(vm.Configuration.LogLevel == (EnableLogging ? 1 : 0));
		}

		/// <summary>
		/// Stages everything in a fixed temp folder: CAD settings, three log subfolders and the
		/// settings XML. After the save dialog it zips that folder and selects the archive in
		/// Explorer. The finally block deletes the staging folder on success, cancel or error.
		/// Folder creation happens before the try, so errors there escape this method.
		/// </summary>
		public void ExportLogs()
		{
			var tempDirectory = Path.Combine(Path.GetTempPath(), "selsarix_logs");
			if (!Directory.Exists(tempDirectory))
				Directory.CreateDirectory(tempDirectory);

			var cadLogsDirectory = Path.Combine(tempDirectory, $"{ConfigurationHelper.GetCadSystemDisplayName(vm.Configuration)}_{"logs"}");
			if (!Directory.Exists(cadLogsDirectory))
				Directory.CreateDirectory(cadLogsDirectory);

			var uploaderLogsDirectory = Path.Combine(tempDirectory, $"{"BackgroundUploader"}_{"logs"}");
			if (!Directory.Exists(uploaderLogsDirectory))
				Directory.CreateDirectory(uploaderLogsDirectory);

			var managerLogsDirectory = Path.Combine(tempDirectory, $"{"WorkspaceManager"}_{"logs"}");
			if (!Directory.Exists(managerLogsDirectory))
				Directory.CreateDirectory(managerLogsDirectory);

			try
			{
				// The boolean result is ignored, and a failed CAD settings export leaves that file
				// out while the archive is still built.
				TryGenerateCadSettingsFile(tempDirectory);
				CopyFiles(ConfigurationHelper.GetLogFolder(vm.Configuration), cadLogsDirectory);
				CopyFiles(ConfigurationHelper.GetUploaderLogFolder(vm.Configuration), uploaderLogsDirectory);
				CopyFiles(ConfigurationHelper.GetWorkspaceManagerLogFolder(vm.Configuration), managerLogsDirectory);

				SettingsExporter exporter = new SettingsExporter(vm.Configuration);
				exporter.ExportSettings(Path.Combine(tempDirectory, "SelsaRixSettings.xml"));

				var dlg = new SaveFileDialog()
				{
					FileName = GetArchiveName(),
					Filter = "Archives | *.zip",
					DefaultExt = "zip",
					OverwritePrompt = true
				};

				if (dlg.ShowDialog() == true)
				{
					// An existing file is removed because ZipFile.CreateFromDirectory throws when
					// the destination exists, and the dialog has already asked to overwrite.
					if (File.Exists(dlg.FileName))
						File.Delete(dlg.FileName);
					ZipFile.CreateFromDirectory(tempDirectory, dlg.FileName);
					// Explorer's /select switch opens the containing folder with the new archive
					// highlighted.
					var argument = "/select, \"" + dlg.FileName + "\"";
					System.Diagnostics.Process.Start("explorer.exe", argument);
				}
			}
			catch (Exception ex)
			{
				UIHelper.ShowErrorMessage("Failed to export logs with message " + ex.Message + ".\nPlease, contact support.", "SelsaRix Error", null, true, true);
			}
			finally
			{
				// Clean up temp files
				if (Directory.Exists(tempDirectory))
					Directory.Delete(tempDirectory, true);
			}
		}

		/// <summary>
		/// Skips a missing source folder. Copies only top-level files created within the last 30
		/// days, keeping their names.
		/// </summary>
		private void CopyFiles(string from, string to)
		{
			if (!Directory.Exists(from))
				return;

			Directory.GetFiles(from)
				.Select<string, FileInfo>(f => new FileInfo(f))
				.Where<FileInfo>(i => i.CreationTime > DateTime.Now.AddDays(-30))
				.ToList<FileInfo>()
				.ForEach(i => { i.CopyTo(Path.Combine(to, Path.GetFileName(i.FullName))); });
		}

		private string GetArchiveName()
		{
			// Produces "SelsaRix_Logs_<user>_<MM.dd.yyyy_HH.mm.ss>.zip", with the user part
			// cleaned for use in a file name.
			return $"SelsaRix_Logs_{ReplaceInvalidChars(GetUserName())}_{GetCurrentFormattedDate()}.zip";
		}

		private string ReplaceInvalidChars(string text)
		{
			return string.Join("_", text.Split(Path.GetInvalidFileNameChars()));
		}

		private string GetCurrentFormattedDate()
		{
			return DateTime.Now.ToString("MM.dd.yyyy_HH.mm.ss");
		}

		/// <summary>
		/// Returns true only when a settings provider exists and reports Exported. A missing
		/// provider gives a null state and false, and any exception also gives false.
		/// </summary>
		private bool TryGenerateCadSettingsFile(string selsarixLogsFolder)
		{
			try
			{
				var exportSettingsFunc = CadToolSettingsProvider.GetSettingsProvider();
				var exportState = exportSettingsFunc?.Invoke(Path.Combine(selsarixLogsFolder, $"swSettings_{GetCurrentFormattedDate()}.sldreg"));
				return exportState == ExportState.Exported;
			}
			catch (Exception) { }
			return false;
		}

		private string GetUserName()
		{
			// Uses the current tick count when there is no login, so the archive name still has a
			// user part.
			return !string.IsNullOrEmpty(currentUserName) ? currentUserName : DateTime.Now.Ticks.ToString();
		}
		#endregion
	}



}
