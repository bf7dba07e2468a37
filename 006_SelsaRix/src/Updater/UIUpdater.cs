/*
 * Updates properties from a BOM or catalog the user selects in a dashboard, with a modal progress
 * window around the work. The constructor sets the UI helper's parent window, creates the
 * dashboard and hooks BeforeUpdate and StateChanged onto the base events. BeforeUpdate stores the
 * selected document and asks for confirmation. GetRootBOMDocument hands that document to the base
 * class. DoUpdate runs the base update on the progress window's background worker, and
 * UpdateProperty runs each property write on the window's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Dashboard;
using SelsaRix.Importer.Model;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.UI;
using SelsaRix.UI.Properties;
using Column = SelsaRix.GarmeTia.Models.SelsaRixDocument.Column;

namespace SelsaRix.Updater
{
	public class UIUpdater : Updater
	{
		#region Fields

		private readonly IntPtr _parentWindow;
		/// <summary>
		/// Created in the constructor with the parent window, the source product name and the
		/// configuration; BeforeUpdate uses it to pick the document.
		/// </summary>
		private readonly UIDashboard _dashboard;

		private ProgressDialog _progressWindow;

		/// <summary>
		/// Set by BeforeUpdate and returned by GetRootBOMDocument; null means the selection was
		/// dismissed, and DoUpdate then does nothing.
		/// </summary>
		private SelsaRixDocument _boMDocument;
        #endregion

        private ConfigurationModel _configuration;
        #region Constructors
        public UIUpdater(IntPtr hwnd, string sourceProduct, ConfigurationModel configuration
			) : base(sourceProduct, configuration)
		{
			_parentWindow = hwnd;
            // The UI helper's parent is set before the dashboard is created, so later helper
            // dialogs have an owner.
            UIHelper.SetParentWindow(hwnd);
            _configuration = configuration;

            _dashboard = new UIDashboard(_parentWindow, SourceProductName, configuration);

            #region Register State Notifications Handlers
            
            OnBeforeUpdate += BeforeUpdate;
            OnStateChanged += StateChanged;

            #endregion
        }

        /// <summary>
        /// Overload that takes the handle as a 64-bit integer and forwards it as an IntPtr.
        /// </summary>
        public UIUpdater(Int64 hwnd, string sourceProduct, ConfigurationModel configuration
            ) : this(new IntPtr(hwnd), sourceProduct,
                configuration)
        { }
        #endregion

        #region ProgressDialog update

		private void UpdateProgressDialog(string captionLabel, int value)
		{
			_progressWindow?.BackgroundWorker?.ReportProgress(value, captionLabel);
		}

		private void ShowErrorDialog(State<StateType> state)
		{
			_progressWindow.Invoke(new Action(delegate
			{
				_progressWindow.Close();
				UIHelper.ShowErrorMessage(state.Message, 
							                  "Application Error",
							                  Log.GetLogFilePath());
				}));
		}

		private void ShowSuccessDialog(State<StateType> state)
		{
			_progressWindow.Invoke(new Action(delegate
			{
				if (Log.ErrorMessageCount +
				    Log.FatalMessageCount > 0)
				{
					var log =
						Log.GetLogFilePath(
							showDialog: true);
					UIHelper.ShowMessage(
						Importer.Properties.Resources.UpdaterMsg_Warning,
						Importer.Properties.Resources.UpdaterMsg_DialogTitle,
						EMessageBoxIcon.Warning,
						log);
				}
				else
				{
					UIHelper.ShowMessage(
						_parentWindow,
						Importer.Properties.Resources.UpdaterMsg_Success,
						Importer.Properties.Resources.UpdaterMsg_DialogTitle);
				}
			}));

        }

        #endregion

        #region Updater Implementation
        
        /// <summary>
        /// Failed shows the error; Success pushes the final progress, pauses 600 ms and shows the
        /// result; any other state only updates the progress caption.
        /// </summary>
        protected void StateChanged(State<StateType> state)
        {
	        switch (state.Type)
	        {
		        case StateType.Failed:
			        ShowErrorDialog(state);
			        break;
		        case StateType.Success:
			        UpdateProgressDialog(state.Message, state.Progress);
			        Thread.Sleep(600);
			        ShowSuccessDialog(state);
			        break;
		        default:
			        UpdateProgressDialog(state.Message, state.Progress);
			        break;
	        }
        }
        /// <summary>
        /// With no selection this returns without cancelling, and DoUpdate stops on the null
        /// document. When AllowPropertyCreationIfNotExist is set, the user confirms a list of
        /// properties with Ok/Cancel. Otherwise a template-based message with Continue/Cancel is
        /// shown. Declining either dialog cancels the update.
        /// </summary>
        protected void BeforeUpdate(Updater updater, string sourceId)
        {
			_boMDocument = _dashboard.SelectBomOrCatalog(
				sourceId,
				Importer.Properties.Resources.UpdaterMsg_SelectMultipleBOMsToUpdateProperties,
				string.Empty,
				"Import properties",
				false);
			if (_boMDocument == null)
			{
				return;
			}
			// Fills the template name, the BOM part number and the source product name into the
			// confirmation text; this text is used only when property creation is off.
			var msgFmt = 
				Resources.btnUpdateProperties_Confirmation.
					Replace("<template_name>",_configuration.PropertyTemplate).
					Replace("<BOM_PartNumber>", _boMDocument.BomPartNumber).
					Replace("<CAD_ToolName>",ConfigurationHelper.GetSourceProductName(_configuration));
			
			#region Check allowPropertyCreation option 
			if (_configuration.AllowPropertyCreationIfNotExist)
			{
				var properties = GetPropertiesWhichCanBeUpdated(sourceId);

				// A null lookup result becomes an empty list, so the dialog still appears showing
				// only its heading.
				var propertyList = properties?.properties ?? new List<string>();

				var propertylist = String.Join("\n", propertyList);
				var msg = new StringBuilder();
				msg.AppendLine(String.Format(Resources.btnUpdateProperties_ConfirmationEx,
					ConfigurationHelper.GetSourceProductName(_configuration)));
				msg.AppendLine();
				msg.Append(propertylist);
				if (!UIHelper.ShowYesNoDialog(_parentWindow,
					    msg.ToString(),
					    "[SelsaRix]", "&Ok", "&Cancel"))
				{
					updater.Cancel();
				}
				// Returns so the template-based confirmation below is not shown as a second
				// dialog.
				return;
			}
            #endregion

            if (!UIHelper.ShowYesNoDialog(_parentWindow,
		            msgFmt,
		            "[SelsaRix]", "Continue", "Cancel"))
	            updater.Cancel();
        }
        /// <summary>
        /// Supplies the document chosen in BeforeUpdate, or null if none was chosen.
        /// </summary>
        protected override SelsaRixDocument GetRootBOMDocument(string modelSourceId)
        {
	        return _boMDocument;
        }

		protected override void DoUpdate(string modelSourceId)
        {
	        if (_boMDocument == null)
	        {
		        return;
	        }
			#region Progress Dialog
            
            _progressWindow = new ProgressDialog();
            _progressWindow.SetMaxProgressQuantity(100);
            _progressWindow.SetCaptionText("Initialization");
            _progressWindow.SetCurrentProgressValue(0);
            _progressWindow.ShowCancelButton();
            #region Register Handlers
            
            _progressWindow.Canceled += delegate
            {
	            ChangeState("Canceling", StateType.Canceled);
	            Cancel();
            };

            _progressWindow.BackgroundWorker.RunWorkerCompleted += delegate
            {
                _progressWindow.Close();
            };

            // The worker starts after the window is shown, so progress reports and Invoke calls
            // have a window handle to use.
            _progressWindow.Shown += delegate
            {
                _progressWindow.BackgroundWorker.RunWorkerAsync();
			};
			
            _progressWindow.BackgroundWorker.DoWork += delegate
            {
                base.DoUpdate(modelSourceId);
            };
			#endregion
            
            // Blocks until the worker completes and the window closes; the host window is its
            // owner.
            _progressWindow.ShowDialog(new WindowWrapper(_parentWindow));

            #endregion
        }

        /// <summary>
        /// The worker waits while each property is written on the progress window's thread.
        /// </summary>
        protected override void UpdateProperty(string elementSourceId, BOMProperty property)
        {
	        _progressWindow.Invoke(new Action(delegate
	        {
		        base.UpdateProperty(elementSourceId, property);
	        }));
        }
        #endregion
    }
}
