using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.User;
using SelsaRix.UI.Properties;

namespace SelsaRix.UI
{
    /// <summary>
    /// Messages, questions, cursors and images shared by every add-in. All dialogs are WinForms but
    /// the seat licence warning and the File Manager installation. ShowSeatLicenseWarning,
    /// ShowWorkspaceManagerInstallation, BitmapToImageSource and GetImageFromBytes are the only
    /// members that name WPF types; they are kept in their own methods and no field holds a WPF
    /// type, so hosts without WPF can use the rest of this class.
    /// </summary>
    public static class UIHelper
    {
        private const string DefaultCaption = "[SelsaRix]";

        /// <summary>
        /// Owner used when a caller passes none; set by the host add-in.
        /// </summary>
        private static IntPtr parentWindowHandle;

        private static ProgressDialog progressDialog;

        public static readonly Lazy<Icon> AppIcon = new Lazy<Icon>(() => Resources.selsaRix);

        public static readonly Lazy<Image> HelpIconImage = new Lazy<Image>(() => Resources.question_mark);

        /// <summary>
        /// Whether result dialogs stay above the CAD window.
        /// </summary>
        public static bool KeepTopmost { get; set; }

        /// <summary>
        /// Whether result dialogs get a taskbar button.
        /// </summary>
        public static bool ShowInTaskbar { get; set; }

        /// <summary>
        /// Set by an add-in while the properties filter is being edited from its settings.
        /// </summary>
        public static bool InFilterContext { get; set; }

        /// <summary>
        /// Set while the settings are opened from the export preview window.
        /// </summary>
        public static bool InPreviewWindowContext { get; set; }

        /// <summary>
        /// Set while the settings window shows the quick start mode instead of the advanced mode.
        /// </summary>
        public static bool AppInQuickStartMode { get; set; }

        /// <summary>
        /// Fills the given collection with the property names of the active CAD document.
        /// </summary>
        public static Action<ICollection<string>> PropertiesExtractor { get; set; }

        /// <summary>
        /// Saves a configuration through the host add-in's configuration store.
        /// </summary>
        public static Action<ConfigurationModel> SaveSettings { get; set; }

        public static void SetParentWindow(IntPtr handle)
        {
            parentWindowHandle = handle;
        }

        public static void SetMouseWaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public static void SetMouseDefaultCursor()
        {
            Cursor.Current = Cursors.Default;
        }

        #region Messages

        /// <summary>
        /// A message with an optional link to a log file.
        /// </summary>
        public static void ShowMessage(IWin32Window owner, string message, string caption, EMessageBoxIcon icon = EMessageBoxIcon.Information, string logFilePath = null)
        {
            Show(owner, message, caption, icon, LogLink(logFilePath));
        }

        /// <summary>
        /// A message with links; each entry is (text, target, text put before the link).
        /// </summary>
        public static void ShowMessage(IWin32Window owner, string message, string caption, EMessageBoxIcon icon, List<Tuple<string, string, string>> links, string logFilePath = null, EventHandler onShown = null, bool closeOnLinkClick = false)
        {
            var allLinks = (links ?? new List<Tuple<string, string, string>>()).ToList();
            allLinks.AddRange(LogLink(logFilePath).Select(l => Tuple.Create(l.Item1, l.Item2, string.Empty)));
            Show(owner, message, caption, icon, null, allLinks, onShown, closeOnLinkClick: closeOnLinkClick);
        }

        /// <summary>
        /// A message owned by a native window; each link is (text, target).
        /// </summary>
        public static void ShowMessage(IntPtr owner, string message, string caption, EMessageBoxIcon icon = EMessageBoxIcon.Information, List<Tuple<string, string>> links = null, bool shouldUseMarkdown = false)
        {
            Show(new WindowWrapper(owner), message, caption, icon, links);
        }

        public static void ShowMessage(string message, string caption, EMessageBoxIcon icon, List<Tuple<string, string>> links = null, EventHandler onShown = null, bool shouldUseMarkdown = false, bool showInTaskBar = false)
        {
            Show(null, message, caption, icon, links, null, onShown, showInTaskBar: showInTaskBar);
        }

        public static void ShowMessage(string message, EMessageBoxIcon icon = EMessageBoxIcon.Information, List<Tuple<string, string>> links = null, EventHandler onShown = null)
        {
            Show(null, message, DefaultCaption, icon, links, null, onShown);
        }

        public static void ShowMessage(string message, EMessageBoxIcon icon, EventHandler onShown)
        {
            Show(null, message, DefaultCaption, icon, null, null, onShown);
        }

        /// <param name="logFilePathOrLinks">A log file path (string) or links (List of (text, target)).</param>
        /// <param name="returnFromInvoke">Shows the message on the thread of the open forms when called from another thread.</param>
        public static void ShowErrorMessage(string message, string caption, object logFilePathOrLinks = null, bool showTechSupportLabel = true, bool returnFromInvoke = false, bool shouldUseMarkdown = false, bool showInTaskBar = false)
        {
            var links = logFilePathOrLinks as List<Tuple<string, string>> ?? LogLink(logFilePathOrLinks as string);
            Action show = () => Show(null, message, caption, EMessageBoxIcon.Error, links, null, null, showTechSupportLabel, showInTaskBar);
            var uiForm = Application.OpenForms.Cast<Form>().FirstOrDefault();
            if (returnFromInvoke && uiForm != null && uiForm.InvokeRequired)
            {
                uiForm.Invoke(show);
                return;
            }

            show();
        }

        public static void ShowWarningMessage(string message, string caption = "", bool showTechSupportLabel = true)
        {
            Show(null, message, caption, EMessageBoxIcon.Warning, null, null, null, showTechSupportLabel);
        }

        /// <summary>
        /// The sign-in details in the configuration were refused or are incomplete.
        /// </summary>
        public static void ShowConfigurationError(string title, string message, ConfigurationModel configuration)
        {
            ShowConfigurationError(null, title, message, configuration);
        }

        public static void ShowConfigurationError(IWin32Window owner, string title, string message, ConfigurationModel configuration)
        {
            var product = configuration != null ? configuration.GetSourceProductName() : "the add-in";
            Show(owner, $"{message}\n\nPlease check the SelsaRix settings in {product}.", title, EMessageBoxIcon.Error, null);
        }

        private static List<Tuple<string, string>> LogLink(string logFilePath)
        {
            var links = new List<Tuple<string, string>>();
            if (!string.IsNullOrEmpty(logFilePath))
            {
                links.Add(Tuple.Create("Open log file", logFilePath));
            }

            return links;
        }

        private static void Show(IWin32Window owner, string message, string caption, EMessageBoxIcon icon, List<Tuple<string, string>> links, List<Tuple<string, string, string>> prefixedLinks = null, EventHandler onShown = null, bool showTechSupportLabel = false, bool showInTaskBar = false, bool closeOnLinkClick = false)
        {
            using (var form = new MessageBoxHyperLinkForm(icon, false, showTechSupportLabel))
            {
                form.WindowTitle = caption;
                form.MainLabelText = message;
                form.LinkFactory(links);
                form.LinkFactory(prefixedLinks);
                form.TopMost = KeepTopmost;
                form.ShowInTaskbar = showInTaskBar || ShowInTaskbar;
                if (closeOnLinkClick)
                {
                    form.OnLinkClicked += (text, target) =>
                    {
                        MessageBoxHyperLinkForm.OpenLink(target);
                        form.Close();
                    };
                }

                if (onShown != null)
                {
                    form.Shown += onShown;
                }

                form.ShowDialog(GetOwner(owner));
            }
        }

        private static IWin32Window GetOwner(IWin32Window owner)
        {
            if (owner != null && owner.Handle != IntPtr.Zero)
            {
                return owner;
            }

            return parentWindowHandle != IntPtr.Zero ? new WindowWrapper(parentWindowHandle) : null;
        }

        #endregion

        #region Questions

        /// <summary>
        /// True when the user picks the first button (yesText).
        /// </summary>
        public static bool ShowYesNoDialog(IWin32Window owner, string message, string caption = DefaultCaption, string yesText = "&Yes", string noText = "&No", string tooltip = null)
        {
            return Ask(owner, message, caption, yesText, noText, tooltip, MessageBoxIcon.Question);
        }

        public static bool ShowYesNoDialog(IntPtr owner, string message, string caption = DefaultCaption, string yesText = "&Yes", string noText = "&No", string tooltip = null)
        {
            return Ask(new WindowWrapper(owner), message, caption, yesText, noText, tooltip, MessageBoxIcon.Question);
        }

        public static bool ShowYesNoDialog(long owner, string message, string caption = DefaultCaption, string yesText = "&Yes", string noText = "&No", string tooltip = null)
        {
            return Ask(new WindowWrapper(new IntPtr(owner)), message, caption, yesText, noText, tooltip, MessageBoxIcon.Question);
        }

        public static bool ShowYesNoDialog(IWin32Window owner, string message, string caption, MessageBoxIcon icon)
        {
            return Ask(owner, message, caption, "&Yes", "&No", null, icon);
        }

        private static bool Ask(IWin32Window owner, string message, string caption, string yesText, string noText, string tooltip, MessageBoxIcon icon)
        {
            using (var form = new QuestionForm(message, caption, yesText, noText, tooltip, icon))
            {
                form.TopMost = KeepTopmost;
                return form.ShowDialog(GetOwner(owner)) == DialogResult.Yes;
            }
        }

        /// <summary>
        /// Yes/No question whose buttons can carry other texts ("Force Sign Out", "Create BOM").
        /// </summary>
        private class QuestionForm : Form
        {
            public QuestionForm(string message, string caption, string yesText, string noText, string tooltip, MessageBoxIcon icon)
            {
                var iconBox = new PictureBox { Image = ToIcon(icon).ToBitmap(), Size = new Size(32, 32), Location = new Point(12, 12) };
                var label = new Label { Text = message, AutoSize = true, MaximumSize = new Size(420, 0), Location = new Point(56, 12) };
                var yes = new Button { Text = yesText, DialogResult = DialogResult.Yes, AutoSize = true, Name = "btnYes" };
                var no = new Button { Text = noText, DialogResult = DialogResult.No, AutoSize = true, Name = "btnNo" };
                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6) };
                buttons.Controls.Add(no);
                buttons.Controls.Add(yes);
                if (!string.IsNullOrEmpty(tooltip))
                {
                    new ToolTip().SetToolTip(yes, tooltip);
                }

                Text = string.IsNullOrEmpty(caption) ? DefaultCaption : caption;
                Controls.Add(iconBox);
                Controls.Add(label);
                Controls.Add(buttons);
                AcceptButton = yes;
                CancelButton = no;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowInTaskbar = UIHelper.ShowInTaskbar;
                StartPosition = FormStartPosition.CenterParent;
                Icon = AppIcon.Value;
                ClientSize = new Size(Math.Max(320, label.PreferredSize.Width + 70), Math.Max(44, label.PreferredSize.Height) + 60);
            }

            private static Icon ToIcon(MessageBoxIcon icon)
            {
                switch (icon)
                {
                    case MessageBoxIcon.Error:
                        return SystemIcons.Error;
                    case MessageBoxIcon.Warning:
                        return SystemIcons.Warning;
                    case MessageBoxIcon.Information:
                        return SystemIcons.Information;
                    default:
                        return SystemIcons.Question;
                }
            }
        }

        #endregion

        #region Licence messages

        /// <summary>
        /// Tells the user a licence is required and links to the page where one can be had. It
        /// grants nothing.
        /// </summary>
        public static void ShowLicenseError(IWin32Window owner, string url, string caption, string message = null)
        {
            var links = new List<Tuple<string, string>>();
            if (!string.IsNullOrEmpty(url))
            {
                links.Add(Tuple.Create("Get a SelsaRix license", url));
            }

            Show(owner, message ?? "Your SelsaRix account has no license for this add-in. Please start a trial or ask your team owner for a license.", caption, EMessageBoxIcon.Exclamation, links);
        }

        public static void ShowLicenseError(IntPtr owner, string url, string caption, string message = null)
        {
            ShowLicenseError(new WindowWrapper(owner), url, caption, message);
        }

        /// <summary>
        /// No seat of this CAD system is assigned to the user: MissingSeatBasedLicenseWindow, which
        /// shows a team member the team owner to ask. The user can ask the server again (Refresh)
        /// after a seat was assigned, or close it. True only when the server now lists the seat in
        /// the user's licences.
        /// </summary>
        public static bool ShowSeatLicenseWarning(IntPtr owner, SelsaRixWebService api, Profile profile, ConfigurationModel configuration, string message = null, string product = null)
        {
            Func<bool> refresh = () =>
            {
                try
                {
                    return Utils.TryGetSeat(api, configuration);
                }
                catch (Exception)
                {
                    // The window stays open; the user can refresh again or close it.
                    return false;
                }
            };
            var window = new WPF.Dialogs.MissingSeatBasedLicenseWindow(product ?? configuration.GetCadSystemDisplayName(), profile,
                () => api.GetTeammates().First(t => t.IsTeamOwner), api.DownloadProfileImage, refresh, message);
            new System.Windows.Interop.WindowInteropHelper(window) { Owner = owner };
            return window.ShowDialog() == true;
        }

        /// <summary>
        /// Answers the licence session check: a message means the session is used on another
        /// device and the user may sign it out there (true); no message means this session was
        /// signed out from another device (false).
        /// </summary>
        public static bool ShowLicenseNotAvailableMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                return ShowYesNoDialog(null, message, "[SelsaRix]: Active Session Detected", "&Force Sign Out", "&Cancel", "");
            }

            ShowWarningMessage("This SelsaRix session has been signed out from another device.", "Warning", true);
            return false;
        }

        #endregion

        #region Progress

        /// <summary>
        /// Shows a modeless progress window for work done on the calling thread.
        /// </summary>
        public static void ShowProgressDialog()
        {
            CloseProgressDialog();
            progressDialog = new ProgressDialog();
            progressDialog.SetMaxProgressQuantity(100);
            progressDialog.SetCaptionText("Initialization");
            progressDialog.Show(GetOwner(null));
            progressDialog.Refresh();
        }

        public static void UpdateProgressDialog(string caption, int value)
        {
            if (progressDialog == null)
            {
                return;
            }

            progressDialog.SetCaptionText(caption);
            progressDialog.SetCurrentProgressValue(value);
            progressDialog.Refresh();
        }

        public static void CloseProgressDialog()
        {
            if (progressDialog == null)
            {
                return;
            }

            progressDialog.Close();
            progressDialog.Dispose();
            progressDialog = null;
        }

        #endregion

        /// <summary>
        /// Starts the SelsaRix File (Workspace) Manager with the add-in's configuration file and
        /// the CAD main window as its parent; when it is not installed, offers its installer.
        /// </summary>
        public static void ShowWorkspaceManager(string configurationPath, long parentWindow)
        {
            if (!Utils.IsWorkspaceManagerInstalled())
            {
                ShowWorkspaceManagerInstallation(parentWindow);
                return;
            }

            Utils.SendMessageToWm(Utils.GetWorkspaceManagerInstallLocation(), $"\"{configurationPath}\" {parentWindow}");
        }

        /// <summary>
        /// WorkspaceManagerInstallation downloads the File Manager installer into the temporary
        /// folder and starts it. Apart from ShowWorkspaceManager, whose other path needs no WPF.
        /// </summary>
        private static void ShowWorkspaceManagerInstallation(long parentWindow)
        {
            var window = new WPF.Dialogs.WorkspaceManagerInstallation(Path.GetTempPath());
            new System.Windows.Interop.WindowInteropHelper(window) { Owner = new IntPtr(parentWindow) };
            window.ShowDialog();
        }

        /// <summary>
        /// Visibility comes from ConfigurationControlVisibilityAttribute on the configuration's
        /// runtime type, inherited attributes included. A control with no attribute is hidden.
        /// </summary>
        public static bool GetControlVisibility(ConfigurationModel configuration, ConfigurationControls control)
        {
            if (configuration == null)
            {
                return false;
            }

            return configuration.GetType().GetCustomAttributes(typeof(ConfigurationControlVisibilityAttribute), true)
                .Cast<ConfigurationControlVisibilityAttribute>()
                .FirstOrDefault(a => a.Control.Equals(control))
                ?.Visible ?? false;
        }

        /// <summary>
        /// The member whose display name (or name) is value, ignoring case; defaultValue otherwise.
        /// </summary>
        public static T DisplayAttributeStringToEnum<T>(string value, T defaultValue) where T : struct, Enum
        {
            return EnumHelper<T>.TryGetByName(value, out var result) ? result : defaultValue;
        }

        #region WPF images (these methods load WPF; keep them apart from the WinForms paths)

        public static System.Windows.Media.ImageSource BitmapToImageSource(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return GetImageFromBytes(stream.ToArray());
            }
        }

        /// <summary>
        /// Null for no bytes; the image is decoded at once and frozen, so any thread can use it.
        /// </summary>
        public static System.Windows.Media.ImageSource GetImageFromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            var image = new System.Windows.Media.Imaging.BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            image.Freeze();
            return image;
        }

        #endregion
    }
}
