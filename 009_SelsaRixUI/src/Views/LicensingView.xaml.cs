/*
 * Shows a licensing panel built from a license-state tuple of available flag, message, profile and
 * web service. A non-empty message is shown as is, with the refresh button hidden and no service,
 * callback or configuration kept. Otherwise the text warns a team owner or a plain user; for a
 * user, a single owner card is filled on a background task from the teammates list. Refresh asks
 * for a seat and runs the caller's callback only when one is granted.
 */
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.User;
using SelsaRix.UI.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelsaRix.UI.Views
{

    public partial class LicensingView : UserControl
    {
        /// <summary>
        /// Auto-properties raise no notifications, so the background filler calls OnPropertyChanged
        /// after each assignment to update the already-bound card.
        /// </summary>
        private class OwnerContainer : INotifyPropertyChanged
        {
            public ImageSource Image { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private SelsaRixWebService api;
        private Action refresh;
        private ConfigurationModel config;

        public LicensingView(Tuple<bool, string, Profile, SelsaRixWebService> licenseState, Action refresh, ConfigurationModel config)
        {
            InitializeComponent();

            // With an error message present, api, refresh and config stay null.
            if (!string.IsNullOrEmpty(licenseState.Item2))
            {
                messageContainer.Text = licenseState.Item2;
                refreshButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                api = licenseState.Item4;
                this.refresh = refresh;
                this.config = config;
                Profile user = licenseState.Item3;
                messageContainer.Text = user.TeamOwner ? string.Format(SelsaRix.UI.Properties.Resources.msg_seatLicenseOwnerWarning, ConfigurationHelper.GetCadSystemFormatterDisplayName(this.config)) : string.Format(SelsaRix.UI.Properties.Resources.msg_seatLicenseUserWarning, ConfigurationHelper.GetCadSystemFormatterDisplayName(this.config));

                if (user.TeamOwner)
                {
                    return;
                }
                
                teamOwners.Visibility = Visibility.Visible;

                // An empty placeholder is bound first so the list shows at once, then filled off
                // the UI thread to keep the constructor from waiting on the network calls.
                List<OwnerContainer> containers = new List<OwnerContainer> { new OwnerContainer() };
                teamOwners.ItemsSource = containers;

                Task.Run(() => InitializeOwnerInfoForItem(containers.First()));
            }
        }

        private void RefreshClicked(object sender, RoutedEventArgs e)
        {
            // When no seat is obtained the view stays as it is and only the focus is cleared.
            if(Utils.TryGetSeat(api, config))
            {
                refresh?.Invoke();
            }
            // focus is bugged, this is my clunky work around
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(refreshButton), null); // moves the focus somewhere else
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Finds the first teammate flagged as team owner, downloads their profile image by email,
        /// then sets image, email and full name in turn. Any exception, including the case where no
        /// teammate is owner, is swallowed and leaves the remaining fields empty.
        /// </summary>
        private void InitializeOwnerInfoForItem(OwnerContainer container)
        {
            try
            {
                Teammate owner = api.GetTeammates().FirstOrDefault(t => t.IsTeamOwner);
                byte[] image = api.DownloadProfileImage(owner.Email);

                container.Image = UIHelper.GetImageFromBytes(image);
                container.OnPropertyChanged("Image");

                container.Email = owner.Email;
                container.OnPropertyChanged("Email");

                container.Name = owner.FirstName + " " + owner.LastName;
                container.OnPropertyChanged("Name");
            }
            catch (Exception)
            {
            }
        }
    }
}
