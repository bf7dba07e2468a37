/*
 * Opens a window for the BOM export message and binds it to a MainWindowViewModel built from the
 * constructor's configuration, properties, message and part number. The view model also receives
 * the window itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalroZo.UI.ViewModels;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.WPF.Converters;

namespace GalroZo.UI;

/// <summary>
/// Interaction logic for BomExportMessage.xaml
/// </summary>
public partial class BomExportMessage : Window
{
    public BomExportMessage(ConfigurationStore<ConfigurationModelAltium> altiumConfig, ConfigurationModelAltium config, IEnumerable<string> properties, string message, string bomPartNumber)
    {
        InitializeComponent();
        // The `as` cast gives null if the conversion does not produce an ImageSource, and in that
        // case the window keeps its default icon.
        var icon = new IconToImageSourceConverter().Convert(SelsaRix.UI.Properties.Resources.selsaRix, typeof(System.Drawing.Icon), null,  System.Globalization.CultureInfo.CurrentCulture) as ImageSource;
        if (icon != null)
        {
            Icon = icon ;
        }

        DataContext = new MainWindowViewModel(this, altiumConfig, config, properties, message, bomPartNumber);
    }
}
