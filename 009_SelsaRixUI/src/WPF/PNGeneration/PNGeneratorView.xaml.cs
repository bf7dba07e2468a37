/*
 * Code-behind class for a XAML resource dictionary, with an empty constructor.
 */
using System.Windows;

namespace SelsaRix.UI.WPF.PNGeneration
{
    public partial class PNGeneratorView : ResourceDictionary
    {
        public PNGeneratorView()
        {
        }
    }
}
