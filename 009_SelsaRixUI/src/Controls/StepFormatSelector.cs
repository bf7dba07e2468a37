/*
 * Offers AP203 and AP214 in a drop-down list and maps the choice to Configuration.StepType.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.UI.Properties;

namespace SelsaRix.UI.Controls
{   
    public partial class StepFormatSelector : BaseControl
    {
        public StepFormatSelector()
        {
            InitializeComponent();
        }
       
        public override void FillFormData()
        {
            var stepOptionList = new List<StepType>() 
            { 
                StepType.AP203, 
                StepType.AP214, 
            };

            // A new list is bound on each fill, which replaces the previous items before the
            // configured value is selected.
            cbStepOptions.DataSource = stepOptionList;

            cbStepOptions.SelectedItem = Configuration.StepType;
        }

        public override bool SaveFormData()
        {            
            // SelectedItem holds a boxed StepType, which is read through an int cast and converted
            // back to the enum.
            int index = (int)cbStepOptions.SelectedItem;

            Configuration.StepType = (StepType)index;
            
            return true;
        }
    }
}
