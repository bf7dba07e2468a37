/*
 * Opens SelsaRix web pages and shows BOM and catalog pickers on behalf of a host CAD window, using
 * one authorized SelsaRixWebService client built in the constructor. The constructor fetches a
 * token and throws if authorization fails, so every later call can use _api. The BOM and catalog
 * pickers first gather documents through the service, logging failures and falling back to empty
 * lists. They then pass the combined list to ShowBOMSelectionForm, which builds a grouped link
 * list and returns the document whose link was clicked. The part-number catalog pickers pre-fill
 * their default catalog from a CAD category property through the configuration's mapping table,
 * and ShowBOMSelectionForm writes a checkbox result back into the shared ConfigurationModel.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using SelsaRix.UI;
using SelsaRix.UI.WPF.Dialogs;
using SelsaRix.UI.WPF.PNGeneration;
using Application = System.Windows.Forms.Application;

#endregion

namespace SelsaRix.Dashboard
{
    public class UIDashboard
    {
        #region Fields

        /// <summary>
        /// Native handle of the host window; it becomes the owner of the WPF dialog and of the
        /// hyperlink form, so those dialogs stay tied to it.
        /// </summary>
        private readonly nint _parentWindow;
        /// <summary>
        /// Created and authorized in the constructor before any other member runs.
        /// </summary>
        private readonly SelsaRixWebService _api;
        /// <summary>
        /// Base address of the web application, derived from the API address; every browser link is
        /// built from it.
        /// </summary>
        private readonly string _appUrl;
        private readonly ConfigurationModel _configuration;
        /// <summary>
        /// Passed unchanged to MessageBoxHyperLinkForm.
        /// </summary>
        private readonly bool _displayOption;
        /// <summary>
        /// Optional handler attached to the Shown event of the WinForms dialogs and passed to
        /// UIHelper.ShowMessage; null means nothing is attached.
        /// </summary>
        private readonly EventHandler _onWindowShown;

        #endregion

        #region Properies

        /// <summary>
        /// Passed to every document query, so results are scoped to this source product.
        /// </summary>
        public string SourceProductName { get; private set; }
        /// <summary>
        /// Runs when the user accepts the "Create BOM" prompt in SelectBomOrCatalog; if it is null,
        /// that choice does nothing.
        /// </summary>
        public Action ExportBOM { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// A failed authorization never yields an instance: the constructor shows a configuration
        /// error, logs it and throws.
        /// </summary>
        public UIDashboard(
            nint hwnd,
            string sourceProduct, 
            ConfigurationModel configuration, 
            bool displayOption = false,
            EventHandler onWindowsShown = null)
        {
            _parentWindow = hwnd;
            SourceProductName = sourceProduct;
            _configuration = configuration;
            _displayOption = displayOption;
            _onWindowShown = onWindowsShown;
            UIHelper.SetMouseWaitCursor();

            // Derived before authorization, so it is set even though the object may not survive
            // construction.
            _appUrl = Utils.GetAppUrlByApiUrl(configuration.UrlApi);
            _api = new SelsaRixWebService(configuration);
            _api.GetToken(false);

            // The short-circuit means the interactive auth flow callback runs only when the token
            // just fetched is not valid; the exception follows only if both checks fail.
            if(!_api.IsTokenValid() && !Utils.CheckConnectionByAuth(_api, configuration, Importer.Helpers.Utils.AuthFlowCallback))
            {
                string message = "Failed to authorize into selsarix integration.";

                UIHelper.ShowConfigurationError(
                    UI.Properties.Resources.msg_AuthTitle,
                    message, 
                    configuration);

                Log.Warn("UIDashboard. ctor(). APIException: {0}", message);

                throw new Exception(message);
            }

            UIHelper.SetMouseDefaultCursor();
        }

        /// <summary>
        /// Wraps the numeric handle in an IntPtr and keeps the defaults: displayOption false and no
        /// Shown handler.
        /// </summary>
        public UIDashboard(
            long hwnd,
            string sourceProduct,
            ConfigurationModel configuration) : this(new IntPtr(hwnd), sourceProduct, configuration)
        {
        }

        /// <summary>
        /// The BOM type is found by matching the name of the document's BomType against the
        /// EBOMType names. bomDocument.Id is read directly, so the document must not be null;
        /// NavigateToSelsaRix checks for that first.
        /// </summary>
        public string GetBOMDocumentLink(SelsaRixDocument bomDocument)
        {
            EBOMType type = EBOMType.EBOM;
            EnumHelper<EBOMType>.TryGetByName(bomDocument?.GenerationParams?.BomType.ToString(), out type);
            return Utils.PrepareBOMDocumentLink(_appUrl, bomDocument.Id, type);
        }

        public void NavigateToSelsaRix(SelsaRixDocument bomDocument)
        {
            if(bomDocument == null)
            {
                return;
            }

            string url = GetBOMDocumentLink(bomDocument);

            // UseShellExecute lets the operating system open the URL in the default browser; the
            // using block disposes only the Process object.
            using(Process p = new Process { StartInfo = new ProcessStartInfo(url) { UseShellExecute = true } })
            {
                p.Start();
            }
        }

        public void NavigateToDashboard()
        {
            // The dashboard page is _appUrl followed by "/dashboard".
            string url = $"{_appUrl}/dashboard";

            using (Process p = new Process { StartInfo = new ProcessStartInfo(url) { UseShellExecute = true } })
            {
                p.Start();
            }
        }

        /// <summary>
        /// Wraps the single id in a one-element array; fileName is not forwarded, so the "No BOM
        /// exists" prompt shows an empty assembly name.
        /// </summary>
        public SelsaRixDocument SelectBomOrCatalog(
            string modelSourceId, 
            string message = "", 
            string title = "Select BOM or Catalog to be opened:",
            string btnTitle = "Ok",
            bool enableButton = true)
        {
            return SelectBomOrCatalog(new[] { modelSourceId }, message, title, btnTitle, enableButton);
        }

        /// <summary>
        /// Queries each id one after another and concatenates the results. Unlike
        /// GetBomOrCatalogDocuments, exceptions from the service are not caught here.
        /// </summary>
        public List<SelsaRixDocument> GetBOMDocuments(IEnumerable<string> modelSourceIds)
        {
            List<SelsaRixDocument> doc = new List<SelsaRixDocument>();

            foreach (var id in modelSourceIds)
            {
                doc.AddRange(_api.GetBOMDocuments(SourceProductName, id, null));
            }

            return doc;
        }
        
        /// <summary>
        /// Looks up BOMs and catalogs for all ids and, if none exist, either warns or offers to
        /// create a BOM, returning null in both cases. Otherwise it adapts the message and shows
        /// the picker, returning the clicked document or null.
        /// </summary>
        public SelsaRixDocument SelectBomOrCatalog(
            IEnumerable<string> modelSourceIds,
            string message = "",
            string title = "Select BOM or Catalog to be opened:",
            string btnTitle = "Ok",
            bool enableButton = true, string fileName = "")
        {
            List<SelsaRixDocument> openDocuments = new List<SelsaRixDocument>();
            List<SelsaRixDocument> openCatalogs = new List<SelsaRixDocument>();

            try
            {
                UIHelper.SetMouseWaitCursor();
                GetBomOrCatalogDocuments(modelSourceIds, out openDocuments, out openCatalogs);
            }
            catch(Exception e) 
            {
                Log.Warn(e, "BOM document was not found on www.selsarix.com");
            }
            finally
            {
                // The finally block restores the cursor even if the lookup throws.
                UIHelper.SetMouseDefaultCursor();
            }

            // BOMs come before catalogs in the combined sequence handed to the picker.
            IEnumerable<SelsaRixDocument> documents = Enumerable.Empty<SelsaRixDocument>()
                                                        .Concat(openDocuments)
                                                        .Concat(openCatalogs);

            if(!documents.Any()) 
            {
                // Only the exact button title "Import properties" takes this warning path; the
                // shared resource text has "Locate" replaced to fit that action.
                if (string.Equals(btnTitle,"Import properties"))
                {
                    UIHelper.ShowMessage(
                        UI.Properties.Resources.msg_LocateNoBOMorCatalog.Replace("Locate", "Update CAD Properties"), 
                        SelsaRix.UI.EMessageBoxIcon.Warning, 
                        _onWindowShown);
                    return null;
                }
                else
                {
                    // A Yes answer starts ExportBOM; the method returns null whatever the answer,
                    // so the caller never receives the new BOM from here.
                    if (UIHelper.ShowYesNoDialog(
                            null,
                            "No BOM exists for assembly " + fileName + "\n\nWould you like to create one?",
                            "[SelsaRix]: BOM not found",
                            "Create BOM",
                            "Cancel",
                            "Create BOM for current assembly "))
                    {
                        this.ExportBOM?.Invoke();
                    }

                    return null;
                }
            }

            // The message text is trimmed to the kinds actually found: "Open BOM or Catalog"
            // becomes "Open BOM" with no catalogs, or "Open Catalog" with no BOMs. The default
            // empty message is left unchanged.
            if(!openCatalogs.Any()) 
            {
                message = message.Replace(" or Catalog", "");
            }

            if(!openDocuments.Any()) 
            {
                message = message.Replace(" BOM or", "");
            }
            
            return ShowBOMSelectionForm(documents, message, title, btnText: btnTitle, enableButton: enableButton);
        }


        /// <summary>
        /// Finds catalogs that contain the part number and shows them with a header giving the part
        /// number and its Description value. A blank part number is logged and returns null without
        /// calling the service.
        /// </summary>
        public SelsaRixDocument SelectCatalog(
            string partNumber,
            string displayPartNumber = "",
            string message = "",
            string title = "Select Catalog to be opened:")
        {
            if(string.IsNullOrEmpty(partNumber))
            {
                Log.Warn("Part Number was blank during selecting catalog.");
                return null;
            }

            List<SelsaRixDocument> catalogs = new List<SelsaRixDocument>();
            
            try
            {
                UIHelper.SetMouseWaitCursor();
                GetCatalogsByPartNumber(partNumber, out catalogs);
            }
            catch(Exception e) 
            {
                Log.Warn(e, "BOM document was not found on www.selsarix.com");
            }
            finally
            {
                UIHelper.SetMouseDefaultCursor();
            }

            if(!catalogs.Any()) 
            {
                // The shared "not found" text has "BOM or" removed, because only catalogs are
                // searched here.
                UIHelper.ShowMessage(
                    UI.Properties.Resources.msg_LocateNoBOMorCatalog.Replace("BOM or", string.Empty), 
                    SelsaRix.UI.EMessageBoxIcon.Warning, 
                    _onWindowShown);
                return null;
            }

            string description = string.Empty;
            // Only the first catalog's inventory is read to find the description.
            SelsaRixDocument inventoryDocument = _api.GetInventoryDocument(catalogs.First().Id, false);
            var properties = GetProperties(inventoryDocument, partNumber);

            // The description stays null when no row matches the part number or when the row has
            // no Description column.
            description = properties?.FirstOrDefault(p => p.Key.Equals("Description")).Value;


            return ShowBOMSelectionForm(catalogs, message, title, displayPartNumber, description);
        }
        
        /// <summary>
        /// Returns the catalogs whose Permission equals 7, as name/id pairs sorted by name. An API
        /// failure or an empty list from the service gives null, while a non-empty list with no
        /// match gives an empty list.
        /// </summary>
        public List<NameValuePair<string>> GetCatalogs()
        {
            List<SelsaRix.GarmeTia.Models.SelsaRixGraph.GraphNode> catalogs;

            try
            {
                catalogs = _api.GetCatalogList(false);
            }
            catch(APIException)
            {
                catalogs = null;
            }

            if(catalogs == null || catalogs.Count == 0)
            {
                return null;
            }

            return catalogs.Where(c => c.Permission == 7).Select(c => new NameValuePair<string>(c.Name, c.Id)).OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Converts each catalog returned for the part number into a document marked with the
        /// Catalog BomType, so ShowBOMSelectionForm lists it under "Catalogs:". On failure it logs
        /// the error and leaves the list empty.
        /// </summary>
        public void GetCatalogsByPartNumber(string prtNumber, out List<SelsaRixDocument> catalogs)
        {
            catalogs = new List<SelsaRixDocument>();

            try
            {
                var graphCatalogs = _api.GetCatalogListByPartNumber(prtNumber);
                catalogs = graphCatalogs.Select(c =>
                {
                    SelsaRixDocument document = new SelsaRixDocument
                    {
                        Id = c.ItemsId,
                        Name = c.Name,
                        GenerationParams = new GenerationParams { BomType = GenerationParamsBOMType.Catalog }
                    };

                    return document;
                }).ToList();
            }
            catch (Exception e)
            {
                Log.Warn(e, "BOM document was not found on www.selsarix.com");
            }
        }

        /// <summary>
        /// For each non-empty id, the BOM query and the inventory query run in parallel. The out
        /// lists are assigned at the start, so they are set even when a query fails. A failure is
        /// logged and stops the loop, keeping whatever was gathered before it.
        /// </summary>
        public void GetBomOrCatalogDocuments(
            IEnumerable<string> modelSourceIds, 
            out List<SelsaRixDocument> documents, 
            out List<SelsaRixDocument> catalogs)
        {
            documents = new List<SelsaRixDocument>();
            catalogs = new List<SelsaRixDocument>();
            var openDocuments = new List<SelsaRixDocument>();
            var openCatalogs = new List<SelsaRixDocument>(); 

            try
            {
                foreach(var sourceId in modelSourceIds)
                {
                    if (string.IsNullOrEmpty(sourceId))
                    {
                        continue;
                    }

                    // Each lambda appends to its own list, so the two concurrent AddRange calls
                    // never touch the same List. Parallel.Invoke rethrows their failures as one
                    // AggregateException, which the outer catch logs.
                    Parallel.Invoke(
                        () => {
                                openDocuments.AddRange(_api.GetBOMDocuments(SourceProductName, sourceId, null));
                        },
                        () => {
                                openCatalogs.AddRange(_api.GetInventoryDocuments(SourceProductName, sourceId));
                        });
               }
            }
            catch (Exception e)
            {
                Log.Warn(e, "BOM document was not found on www.selsarix.com");
            }

            documents = openDocuments;
            catalogs = openCatalogs;
        }
        
        /// <summary>
        /// Returned by SelectCatalogSW only when the dialog is confirmed. VM is the same
        /// part-number generation view model the dialog edited, so the caller can read the user's
        /// choices from it.
        /// </summary>
        public class SelectionResult
        {
            public PNGeneratorViewModel VM { get; set; }
            public string CatalogId { get; set; }
            public string CatalogName { get; set; }
            public bool ShouldGeneratePNs { get; set; }
            public bool ShouldSaveMultipleItems { get; set; }
        }

        /// <summary>
        /// entity must not be null, because its Type and Name are read when the view model and
        /// dialog are built. When a category mapping matches, the caller's defaultCatalog object is
        /// changed in place.
        /// </summary>
        public SelectionResult SelectCatalogSW(
            string partNumber, NameValuePair<string> defaultCatalog, ICADEntity entity, IPropertyWriter propertyWriter, List<string> entities, Action selectComponents)
        {
            if(this._api == null)
            {
                return null;
            }

            if(_configuration.UseCategories && entity != null && propertyWriter != null)
            {
                var defCatalog = GetDefaultCatalog(entity, propertyWriter);

                if(defCatalog != null)
                {
                    defaultCatalog.Name = defCatalog.Item1;
                    defaultCatalog.Value = defCatalog.Item2;
                }
            }

            // The generator is used only by the callback that builds the "overwrite existing part
            // number" message for a chosen storage target.
            var pNGenerator = new PnGenerator(_configuration, propertyWriter);
            var pNGenerationVM = new PNGeneratorViewModel(
                _configuration,
                _api,
                defaultCatalog.Name,
                new List<PartNumberStorage>() { PartNumberStorage.To_Name, PartNumberStorage.To_Description, PartNumberStorage.To_Custom },
                entity.Type == CADEntityType.Part,
                _configuration.PartNumberProperty,
                entity.Name,
                (storage) => pNGenerator.GetOverwritePartNumberIfExistMessage(entity, storage));
            var dlg = new CatalogSelectionDialog(_api, defaultCatalog, partNumber, this._configuration?.UseCategories ?? false, entity.Type.ToString(), entities);

            // Make the dialog child window of the CAD application
            System.Windows.Interop.WindowInteropHelper interop = new System.Windows.Interop.WindowInteropHelper(dlg);
            interop.Owner = this._parentWindow;
            // selectComponents runs once the dialog content has rendered, so the host can select
            // components while the dialog is visible.
            dlg.ContentRendered += (sender, args) => {
                selectComponents?.Invoke();
            };
            dlg.PNGenerationVM = pNGenerationVM;
            // ShowDialog returns a nullable bool, and only true counts as a confirmation; false or
            // null both give a null result.
            if (dlg.ShowDialog() == true)
            {
                return new SelectionResult() 
                { 
                    CatalogId = dlg.CatalogId, 
                    CatalogName = dlg.CatalogName, 
                    ShouldGeneratePNs = dlg.ShouldGeneratePartNumbers,
                    ShouldSaveMultipleItems = dlg.ShouldPerformSaveForSelectedItems,
                    VM = pNGenerationVM
                };
            }

            return null;
        }

        /// <summary>
        /// WinForms counterpart of SelectCatalogSW: it applies the same category-based default,
        /// returns only the chosen catalog id, and returns null unless the form closes with OK.
        /// </summary>
        public string SelectCatalog(string partNumber, NameValuePair<string> defaultCatalog, ICADEntity entity = null, IPropertyWriter _propertyWriter = null)
        {
            if(this._api == null)
            {
                return null;
            }

            if(_configuration.UseCategories && entity != null && _propertyWriter != null)
            {
                var defCatalog = GetDefaultCatalog(entity, _propertyWriter);

                if(defCatalog != null)
                {
                    defaultCatalog.Name = defCatalog.Item1;
                    defaultCatalog.Value = defCatalog.Item2;
                }
            }

            var form = new SelsaRix.UI.Forms.CatalogSelectionForm(_api, defaultCatalog, partNumber, this._configuration?.UseCategories ?? false);
            if (this._onWindowShown != null)
            {
                form.Shown += this._onWindowShown;
            }
            form.ShowDialog();
            

            return DialogResult.OK == form.DialogResult ? form.CatalogId : null;
        }

        #region Private Methods

        /// <summary>
        /// Builds a grouped list of links and blocks until the form closes. It returns the document
        /// whose link was last clicked, or null if nothing matching was clicked.
        /// </summary>
        private SelsaRixDocument ShowBOMSelectionForm(
            IEnumerable<SelsaRixDocument> documents, 
            string windowText, 
            string windowTitle, 
            string partNumber = null,
            string description = null,
            string btnText = "Ok",
            bool enableButton = true)
        {
            string selectedBoMId = string.Empty;

            var msgBox = new MessageBoxHyperLinkForm(EMessageBoxIcon.Information, _displayOption, false, enableButton, ConfigurationHelper.GetSourceProductName(_configuration));
            msgBox.WindowTitle = windowTitle;
            msgBox.TopMost = UIHelper.KeepTopmost;
            msgBox.ShowInTaskbar = UIHelper.ShowInTaskbar;
            msgBox.MainLabelText = windowText;

            List<Tuple<string, string>> links = new List<Tuple<string, string>>();
            
            // Documents whose BomType is Catalog go under "Catalogs:"; every other document,
            // including one with no GenerationParams, goes under "BOMs:".
            IEnumerable<Tuple<string, string>> cataogs = documents.Where(d => GenerationParamsBOMType.Catalog == d.GenerationParams?.BomType).Select(d => new Tuple<string, string>(d.Name, d.Id));
            IEnumerable<Tuple<string, string>> boms = documents.Where(d => GenerationParamsBOMType.Catalog != d.GenerationParams?.BomType).Select(d => new Tuple<string, string>(d.Name, d.Id));

            bool hasCatalogs = cataogs.Any();
            bool hasBoMs = boms.Any();

            // The part number and description rows are added only when a part number is given;
            // they carry an empty id, while the group headers carry a null id.
            if ((hasCatalogs || hasBoMs) && !string.IsNullOrEmpty(partNumber))
            {
                links.Add(new Tuple<string, string>("Part Number: " + partNumber, ""));
                links.Add(new Tuple<string, string>("Description: " + description, ""));
            }
            if (hasCatalogs)
            {
                links.Add(new Tuple<string, string>("Catalogs:", null));
                links.AddRange(cataogs);
            }
            if (hasBoMs)
            {
                links.Add(new Tuple<string, string>("BOMs:", null));
                links.AddRange(boms);
            }

            msgBox.LinkFactory(links);
            msgBox.OkBtnText = btnText;

            // A click records the id; the form closes only when enableButton is true, otherwise it
            // stays open and the last click wins.
            msgBox.OnLinkClicked += (name, id) =>
            {
                selectedBoMId = id;
                if (enableButton)
                {
                    msgBox.Close();
                }
            };

            msgBox.Refresh();

            if(_onWindowShown != null)
            {
                msgBox.Shown += _onWindowShown;
            }
            
            msgBox.ShowDialog(new WindowWrapper(this._parentWindow));

            // The checkbox state is written back to the shared configuration after every display,
            // so other users of _configuration see it.
            this._configuration.AllowPropertyCreationIfNotExist = msgBox.AllowPropertyCreation;

            // With no click, selectedBoMId stays empty, so the result is null unless some document
            // has an empty id.
            return documents.FirstOrDefault(d => d.Id.Equals(selectedBoMId));
        }

        /// <summary>
        /// Reads the category property from the entity's own configuration first, then from the
        /// empty configuration name. It looks for a PropertyCatalogMapping row whose first cell
        /// equals that value and returns (row[2], row[1]) as name and id. For example, value
        /// "Fasteners" and row ["Fasteners","c1","Hardware"] give ("Hardware","c1").
        /// </summary>
        private Tuple<string, string> GetDefaultCatalog(ICADEntity entity, IPropertyWriter _propertyWriter)
        {
            if(!_propertyWriter.PropertyExist(
                entity,
                _configuration.CategoryProperty,
                entity.ConfigurationName,
                out string propertyValue))
            {
                _propertyWriter.PropertyExist(
                    entity,
                    _configuration.CategoryProperty,
                    string.Empty,
                    out propertyValue);
            }

            if(!string.IsNullOrEmpty(propertyValue))
            {
                var mapping = _configuration.PropertyCatalogMapping?.FirstOrDefault(p => p[0].Equals(propertyValue));
                return mapping != null ? new Tuple<string, string>(mapping[2], mapping[1]) : null;
            }

            return null;
        }

        /// <summary>
        /// Finds the column named "Part Number", then the first row whose cell in that column
        /// equals partNumber. It returns that row's cells keyed by column name. Null is returned
        /// when nothing matches or when any exception occurs during the search.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> GetProperties(SelsaRixDocument inventoryDocument, string partNumber)
        {
            try 
            {
                var pnColumn = inventoryDocument.Columns.FirstOrDefault(p => p.Value.Name.Equals("Part Number"));

                foreach(var row in inventoryDocument.Data)
                {
                    foreach(var rowColumn in row.Value)
                    {
                        if(rowColumn.Key.Equals(pnColumn.Key) && rowColumn.Value.Equals(partNumber))
                        {
                            return row.Value.Select(p => new KeyValuePair<string, string>(inventoryDocument.Columns[p.Key].Name, p.Value));
                        }
                    }
                }
            }
            catch(Exception)
            {
            }

            return null;
        }
        
        #endregion

        #endregion
    }
}
