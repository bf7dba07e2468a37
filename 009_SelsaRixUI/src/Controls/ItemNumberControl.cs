/*
 * Binds one checkbox to the SendBOMItemNumber setting of the inherited Configuration: FillFormData
 * copies the setting in, and SaveFormData writes the box back and returns true.
 */
using System.Windows.Forms;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.UI.Properties;

namespace SelsaRix.UI.Controls
{   
    public partial class ItemNumberControl : BaseControl
    {
        public ItemNumberControl()
        {
            InitializeComponent();
        }
       
        public override void FillFormData()
        {
          
            chbItemNumber.Checked = Configuration.SendBOMItemNumber;
        }

        public override bool SaveFormData()
        { 
            Configuration.SendBOMItemNumber = chbItemNumber.Checked;
            return true;
        }
    }
}
