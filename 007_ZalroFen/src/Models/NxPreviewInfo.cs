/*
 * Builds the key/value summary shown before an export, so the user can check what will be sent.
 * Configuration and part number are read through delegates at each call, so the preview shows
 * current values. Create or Update is fixed at construction from the document count. The
 * Environment row appears only in debug mode 1, and the storage rows only when cloud settings are
 * enabled.
 */
using System;
using System.Collections.Generic;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.Previews;
using Utils = SelsaRix.GarmeTia.Utils;

namespace ZalroFen.Models
{
    internal class NxPreviewInfo:IPreviewInfo
    {
        private readonly Func<ConfigurationModel> configProvider;
        private readonly Func<string> partNumberProvider;
        private readonly bool _bomExist;
        public NxPreviewInfo(Func<ConfigurationModel> configProvider, Func<string> partNumberProvider, int documentCount)
        {
            this.configProvider = configProvider;
            this.partNumberProvider = partNumberProvider;
            // Any count above zero means an existing BOM, shown as Update.
            this._bomExist = documentCount > 0;
        }

        public IDictionary<string, object> GetPreviewAsDictionary()
        {
            
            // The provider must return a ConfigurationModelNX. Any other model makes the as-cast
            // yield null, and the next line then throws.
            var model = configProvider() as ConfigurationModelNX;
            Dictionary<string, object> preview = new Dictionary<string, object>();
            preview.Add("Action", _bomExist ? "Update" : "Create");
            if (model.DebugMode == 1)
            {
                  preview.Add("Environment", Utils.GetApiEnvironment(model.UrlApi).ToString());
            }
            preview.Add("Part Number", partNumberProvider());
            preview.Add("Part Number property", model.PartNumberProperty);
            preview.Add("User Name", model.UserLogin);
            preview.Add("Default catalog", ConfigurationHelper.GetSelectedCatalogName(model));
            // A null or empty template name is shown as None.
            preview.Add("BOM Template", string.IsNullOrEmpty(model.SelsaRixTemplate.Name)? "None":model.SelsaRixTemplate.Name);
            preview.Add("BOM Type", model.BOMtype.GetDisplayName());
            // Booleans are stored here as boolean objects, unlike the PDF row below, which stores
            // text.
            preview.Add("Send images", model.SendThumbnails);
            if (model.CloudSettingsEnabled)
            {
                preview.Add("Selected storage", model.CloudType.GetDisplayName());

                preview.Add("Send CAD files", model.CloudSendCadFiles);
                // Any PDF generation type other than None is shown as True.
                preview.Add("Send CAD files as PDF", model.CloudPDFType == EPDFGenerationType.None? "False":"True");
                preview.Add("Send Drawings as PDF", model.CloudSendDrawingFiles);

                preview.Add("Send Parts as STL", model.CloudSendStlPartFiles);
                preview.Add("Send Assemblies as STL", model.CloudSendStlAssembliesFiles);
                preview.Add("Send Assemblies as STEP", model.CloudSendStepAssemblyFiles);
                preview.Add("Send Parts as STEP", model.CloudSendStepPartFiles);
                preview.Add("Send Drawings as DWG", model.CloudSendDwgDrawingFile);
            }
                     
            return preview;
        }
        public string GetCadToolName()
        {
            return ConfigurationHelper.GetCadSystemDisplayName(configProvider());
        }

        public string GetCadToolVersion()
        {
            // The extractor version string must parse as a Version, such as 1.2.3; otherwise the
            // constructor throws.
            return new Version(Utils.GetExtractorVersion()).ToString();
        }
    }
}
