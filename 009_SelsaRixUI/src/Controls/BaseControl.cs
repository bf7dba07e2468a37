using System;
using System.Linq;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;

namespace SelsaRix.UI.Controls
{
    /// <summary>
    /// A settings panel. The hosting settings form sets Configuration and Api, calls FillFormData
    /// to load the panel and SaveFormData when the user saves; a false result keeps the form open.
    /// </summary>
    public class BaseControl : UserControl
    {
        public ConfigurationModel Configuration { get; set; }

        public SelsaRixWebService Api { get; set; }

        /// <summary>
        /// Hands a newly signed-in service to the host, which passes it on to the other panels.
        /// </summary>
        public Action<SelsaRixWebService> setter;

        /// <summary>
        /// Raised after the panel wrote its values into Configuration.
        /// </summary>
        public Action<ConfigurationModel> OnConfigChanged;

        /// <summary>
        /// Asks the host to fill every panel again, for instance after the login changed.
        /// </summary>
        public Action RefreshAllControls;

        public Action LoginChanged;

        public virtual void FillFormData()
        {
        }

        public virtual bool SaveFormData()
        {
            return true;
        }

        /// <summary>
        /// Visibility comes from ConfigurationControlVisibilityAttribute on the configuration's
        /// runtime type; a control with no attribute is hidden.
        /// </summary>
        protected bool GetControlVisibility(ConfigurationControls control)
        {
            return UIHelper.GetControlVisibility(Configuration, control);
        }

        protected void ShowValidationErrorMessage(string fieldName, string message)
        {
            UIHelper.ShowErrorMessage($"{fieldName.TrimEnd(':', ' ')}: {message}", "Validation error", showTechSupportLabel: false);
        }
    }
}
