using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using SelsaRix.UI.WPF.Commands;

namespace SelsaRix.UI.WPF.Dialogs
{
	/// <summary>
	/// Interaction logic for ProgressDialog.xaml
	/// </summary>
	public partial class ProgressDialog : System.Windows.Forms.IWin32Window, IDisposable
	{
		/// <summary>
		/// Canceled is raised from the cancel command. Shown is raised once, after the first
		/// render.
		/// </summary>
		public event EventHandler Canceled;
		public event EventHandler Shown;

		public BackgroundWorker BackgroundWorker { get; }
		/// <summary>
		/// Zero until the first ContentRendered. Through IWin32Window it lets the dialog act as a
		/// WinForms owner.
		/// </summary>
		public IntPtr Handle { get; private set; }

		[DllImport("dwmapi.dll", PreserveSig = true)]
		private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

		private ProgressBarViewModel Current { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProgressDialog"/> class.
		/// </summary>
		public ProgressDialog()
		{
			this.InitializeComponent();

			var model = new ProgressBarViewModel();
			// Subscribers run before IsCancelable drops to false, so they still see it as true;
			// the view model starts it as true.
			model.CancelCmd = new Command(() =>
			{
				this.Canceled?.Invoke(this, EventArgs.Empty);
				this.Current.IsCancelable = false;
			});
			var view = model;
			this.Current = model;

			this.DataContext = view;

			// The worker is created but not started here. Callers attach work and may report
			// progress or request cancellation.
			this.BackgroundWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			this.ContentRendered += this.OnContentRendered;
			this.SourceInitialized += this.OnSourceInitialized;
		}

		/// <summary>
		/// Releases the acquired resources.
		/// </summary>
		public void Dispose()
		{
			// Only detaches the window handlers; the window and the worker are left as they are.
			this.ContentRendered -= this.OnContentRendered;
			this.SourceInitialized -= this.OnSourceInitialized;
		}

		/// <summary>
		/// Sets the progress bar to Simple or non-simple mode
		/// </summary>
		/// <param name="isSimplified">If true, the progress bar is Simple, otherwise not</param>
		public void SetProgressBarMode(bool isSimplified)
		{
			this.Current.IsSimpleMode = isSimplified;
		}

		/// <summary>
		/// Executes the method on the thread of the Dispatcher.
		/// </summary>
		/// <param name="method">A method to execute.</param>
		public object Invoke(Delegate method)
		{
			// DynamicInvoke passes no arguments, so the delegate must take no parameters. On the
			// UI thread it runs inline.
			return this.Dispatcher.CheckAccess()
				? method.DynamicInvoke()
				: this.Dispatcher.Invoke(method);
		}

		/// <summary>
		/// Executes the method on the thread of the Dispatcher.
		/// </summary>
		/// <param name="action">A method to execute.</param>
		public void Invoke(Action action)
		{
			if (this.Dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				this.Dispatcher.Invoke(action);
			}
		}

		/// <summary>
		/// Sets the state of the progress bar
		/// </summary>
		/// <param name="caption">The progress bar caption</param>
		/// <param name="progress">The progress bar progress</param>
		/// <param name="processedItemsNumber">The progress bar processedItemsNumber</param>
		/// <param name="currComponentName">The progress bar currComponentName</param>
		public void SetProgressBarState(string caption, int progress, int processedItemsNumber, string currComponentName, bool thumbnailContext = false, bool derivativeFilesContext = false)
		{
			// Progress is assigned as given, without the range checks that SetCurrentProgressValue
			// applies.
			this.Current.CaptionText = caption;
			this.Current.Progress = progress;
			this.Current.ComponentName = currComponentName;

			// When both flags are set, the thumbnail text wins.
			if (thumbnailContext)
            {
				this.Current.ProcessedItemsInfo = string.Format("{0} Thumbnails generated", processedItemsNumber);
            } 
			else if (derivativeFilesContext)
            {
				this.Current.ProcessedItemsInfo = string.Format("{0} Files generated", processedItemsNumber);

			}
            else
            {
				this.Current.ProcessedItemsInfo = string.Format("{0} Components processed", processedItemsNumber);
			}
		}

		/// <summary>
		/// Sets caption of progress bar
		/// </summary>
		/// <param name="caption">Progress text</param>
		/// <returns>String with the new caption value</returns>
		public string SetCaptionText(string caption)
		{
			// A null caption leaves the current caption unchanged and returns an empty string. An
			// empty string is applied.
			if (caption == null)
			{
				return string.Empty;
			}

			this.Current.CaptionText = caption;
			return this.Current.CaptionText;
		}

		/// <summary>
		/// Sets maximum value of progress bar
		/// </summary>
		/// <param name="amount">New maximum value</param>
		/// <returns>Integer with the new maximum value</returns>
		public int SetMaxProgressQuantity(int amount)
		{
			// Zero or negative values return -1 and leave Maximum unchanged.
			if (0 >= amount)
			{
				return -1;
			}

			this.Current.Maximum = amount;
			return (int)this.Current.Maximum;
		}

		/// <summary>
		/// Sets current position progress bar.
		/// </summary>
		/// <param name="amount">New value of position</param>
		/// <returns>Integer with the new value position.</returns>
		public int SetCurrentProgressValue(int amount)
		{
			// Out-of-range values return -1 and leave Progress unchanged. With Minimum 0 and
			// Maximum 100, 100 is accepted and 101 is rejected.
			if (0 > amount)
			{
				return -1;
			}

			if (this.Current.Maximum < amount || this.Current.Minimum > amount)
			{
				return -1;
			}

			this.Current.Progress = amount;
			return (int)this.Current.Progress;
		}

		/// <summary>
		/// Sets dialog header.
		/// </summary>
		/// <param name="header">New header value.</param>
		public void SetHeader(string header)
		{
			this.Current.Header = header;
		}

		/// <summary>
		/// Shows Cancel button.
		/// </summary>
		public void ShowCancelButton()
		{
			this.Current.ShowCancelButton = true;
		}

		/// <summary>
		/// Hide Cancel button.
		/// </summary>
		public void HideCancelButton()
		{
			this.Current.ShowCancelButton = false;
		}

		/// <summary>
		/// Sets dialog owner.
		/// </summary>
		public void SetParent(IntPtr parentHandle)
		{
			// Without a parent the dialog centers on screen; the zero handle is still assigned as
			// owner below.
			if (parentHandle == IntPtr.Zero)
			{
				this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			// The helper writes the owner onto the window itself, so the helper instance need not
			// be kept.
			new System.Windows.Interop.WindowInteropHelper(this)
			{
				Owner = parentHandle
			};
		}

		/// <summary>
		/// Sets dark theme for dialog
		/// </summary>
		private void OnSourceInitialized(object sender, EventArgs e)
		{
			try
			{
				// Applied only from build 22000 on. Any exception is ignored, so a styling failure
				// never stops the dialog from opening.
				if (Environment.OSVersion.Version >= new Version(10, 0, 22000)) //windows 11 OS version
				{
					var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
					var trueValue = 0x02;
					DwmSetWindowAttribute(handle, 33, ref trueValue, 4);
				}
			}
            catch (Exception)
            {

            }
		}

		private bool started;

		/// <summary>
		/// Executes an action after fully rendering the dialog.
		/// </summary>
		private void OnContentRendered(object sender, EventArgs e)
		{
			// ContentRendered can fire more than once; the flag keeps Handle capture and Shown to
			// the first time.
			if (this.started)
			{
				return;
			}

			this.started = true;
			// Handle is captured before Shown so handlers can already use the dialog as an owner.
			this.Handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			this.Shown?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Activate does nothing and SaveViewModelData always reports success; the dialog keeps no
		/// data beyond its lifetime.
		/// </summary>
		private class ProgressBarViewModel : ViewModelBase
		{
			private bool isSimpleMode;
			private string header;
			private string capiton;
			private double maximum;
			public double minimum;
			private double progress;
			private string componentName;
			private string processedItemsInfo;
			private ICommand cancelCommand;
			private bool showCancelButton;
			private bool isCancelable;

			/// <summary>
			/// Gets/sets the simple mode of the progress bar
			/// </summary>
			public bool IsSimpleMode
			{
				get => this.isSimpleMode;
				set
				{
					this.isSimpleMode = value;
					this.OnPropertyChanged(nameof(IsSimpleMode));
				}
			}

			/// <summary>
			/// Gets/sets header.
			/// </summary>
			public string Header
			{
				get => this.header;
				set
				{
					this.header = value;
					this.OnPropertyChanged(nameof(this.Header));
				}
			}

			/// <summary>
			/// Gets/sets caption.
			/// </summary>
			public string CaptionText
			{
				get => this.capiton;
				set
				{
					this.capiton = value;
					this.OnPropertyChanged(nameof(this.CaptionText));
				}
			}

			/// <summary>
			/// Gets/sets maximum progress value.
			/// </summary>
			public double Maximum
			{
				get => this.maximum;
				set
				{
					this.maximum = value;
					this.OnPropertyChanged(nameof(this.Maximum));
				}
			}

			/// <summary>
			/// Gets/sets minimum progress value.
			/// </summary>
			public double Minimum
			{
				get => this.minimum;
				set
				{
					this.minimum = value;
					this.OnPropertyChanged(nameof(this.Minimum));
				}
			}

			/// <summary>
			/// Gets/sets progress value.
			/// </summary>
			public double Progress
			{
				get => this.progress;
				set
				{
					this.progress = value;
					this.OnPropertyChanged(nameof(this.Progress));
				}
			}

			/// <summary>
			/// Gets/sets currently processed component name.
			/// </summary>
			public string ComponentName
			{
				get => this.componentName;
				set
				{
					this.componentName = value;
					this.OnPropertyChanged(nameof(this.ComponentName));
				}
			}

			/// <summary>
			/// Gets/sets information about total changed items 
			/// and updated other components.
			/// </summary>
			public string ProcessedItemsInfo
			{
				get => this.processedItemsInfo;
				set
				{
					this.processedItemsInfo = value;
					this.OnPropertyChanged(nameof(this.ProcessedItemsInfo));
				}
			}

			/// <summary>
			/// Gets/sets value of cancel button click action.
			/// </summary>
			public ICommand CancelCmd
			{
				get => this.cancelCommand;
				set
				{
					this.cancelCommand = value;
					this.OnPropertyChanged(nameof(this.CancelCmd));
				}
			}

			/// <summary>
			/// Gets/sets value determining wherather show cancel button or not.
			/// </summary>
			public bool ShowCancelButton
			{
				get => this.showCancelButton;
				set
				{
					this.showCancelButton = value;
					this.OnPropertyChanged(nameof(this.ShowCancelButton));
				}
			}

			/// <summary>
			/// Gets/sets value determining whetthaer dialog allow to cancel action.
			/// </summary>
			public bool IsCancelable
			{
				get => this.isCancelable;
				set
				{
					this.isCancelable = value;
					this.OnPropertyChanged(nameof(this.IsCancelable));
				}
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ProgressBarViewModel"/> class.
			/// </summary>
			public ProgressBarViewModel()
			{
				this.IsCancelable = true;
			}

			public override void Activate(ViewModelData viewModelData)
			{
				return;
			}

			public override bool SaveViewModelData()
			{
				return true;
            }
		}
	}
}
