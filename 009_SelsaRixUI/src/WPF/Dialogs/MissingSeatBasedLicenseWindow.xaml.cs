/*
 * Shows a dialog saying a seat-based license is missing, with either a message from the caller or
 * a resource text chosen by whether the profile is a team owner. For non-owners, it binds a single
 * owner card to teamOwners and fills that card on a background task through the supplied
 * delegates. The refresh delegate decides whether the dialog closes with a true result.
 */
using SelsaRix.GarmeTia.Models.User;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SelsaRix.UI.Properties;

namespace SelsaRix.UI.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for MissingSeatBasedLicenseWindow.xaml
    /// </summary>
    public partial class MissingSeatBasedLicenseWindow : Window

    {
        /// <summary>
        /// Bindable holder for the owner card. Each setter raises PropertyChanged, so values
        /// assigned later from the background task reach the view.
        /// </summary>
        public class OwnerContainer : INotifyPropertyChanged
        {
            private System.Windows.Media.ImageSource image;
            private string name;
            private string email;

            public System.Windows.Media.ImageSource Image
            {
                get { return this.image; }
                set
                {
                    this.image = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
                }
            }

            public string Name
            {
                get { return this.name; }
                set
                {
                    this.name = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }

            public string Email
            {
                get { return this.email; }
                set
                {
                    this.email = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Email"));
                }
            }



            public event PropertyChangedEventHandler PropertyChanged;
        }

        private readonly Func<bool> refresh;
        private readonly Func<Teammate> getTeamOwner;
        private readonly Func<string, byte[]> getTeamOwnerProfilePicture;

        public MissingSeatBasedLicenseWindow(string product, Profile profile, Func<Teammate> getTeamOwner, Func<string, byte[]> getProfilePicture, Func<bool> refresh, string message = null)
        {

            InitializeComponent();

            this.getTeamOwner = getTeamOwner;
            this.refresh = refresh;
            this.getTeamOwnerProfilePicture = getProfilePicture;

          
            // A null or empty message falls back to the resource text, formatted with the product
            // name.
            if (String.IsNullOrEmpty(message))
            {
                this.messageContainer.Text = profile.TeamOwner
                    ? String.Format(global::SelsaRix.UI.Properties.Resources.msg_seatLicenseOwnerWarning, product)
                    : String.Format(global::SelsaRix.UI.Properties.Resources.msg_seatLicenseUserWarning, product);
            }
            else
            {
                this.messageContainer.Text = message;
            }

            // Owners get no owner card and no owner lookup.
            if (profile.TeamOwner) return;

            this.teamOwners.Visibility = Visibility.Visible;

            // The empty item is bound first so the list shows it at once. The task below then
            // fills its properties in place.
            var ownerInfo = new List<OwnerContainer> {new OwnerContainer()};
            var ownerInfoItem = ownerInfo.First();

            this.teamOwners.ItemsSource = ownerInfo;

            // Runs off the UI thread so the owner and picture delegates do not hold up the dialog.
            Task.Run(() => this.InitializeOwnerInfoForItem(ownerInfoItem));
        }


        private void InitializeOwnerInfoForItem(OwnerContainer container)
        {
            // Any exception in the lookup, the picture fetch or the image conversion is swallowed.
            // Properties set before the throw stay set, so the card may be partly or wholly empty.
            try
            {
                var owner = this.getTeamOwner.Invoke();
                var image = this.getTeamOwnerProfilePicture.Invoke(owner.Email);

                container.Image = UIHelper.GetImageFromBytes(image);
                container.Email = owner.Email;
                // Joins first and last name with one space; for example, "A" and "B" give "A B".
                container.Name = owner.FirstName + " " + owner.LastName;
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        private void RefreshClicked(object sender, RoutedEventArgs e)
        {
            // A false result from refresh keeps the dialog open so the user can try again.
            if (!this.refresh.Invoke()) return;

            this.DialogResult = true;
            this.Close();
        }
    }
}
