/*
 * Serializes a bill of materials through a caller-supplied delegate, sends the JSON to the
 * SelsaRix web service and reports the result. Import() is the single entry point: it loads the
 * configuration store and starts logging, checks the configuration, calls the thumbnail serializer
 * if one is set or else the plain one, and pushes the document and any thumbnails. It then runs
 * the optional file uploader for each returned BOM and builds spreadsheet links for the message
 * shown to the user. The progress dialog is opened and messages are shown only when IsUIShown is
 * true; otherwise failures are logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.UI;
using SelsaRix.UI.Properties;

namespace SelsaRix.Importer
{
    /// <summary>
    /// T must have a parameterless constructor because the default store is built as
    /// ConfigurationStore&lt;T&gt;, and T is the model type passed to the serializer delegates.
    /// </summary>
    public class Importer<T> where T : ConfigurationModel, new()
    {
        /// <summary>
        /// Replaced by a new store on every Import call through Init, so the members that read it
        /// are only used after Init has run.
        /// </summary>
        private SelsaRix.ConfigurationStore.ConfigurationStore<T> _configurationStore;

        /// <summary>
        /// On a successful run with UI, non-empty text from this provider replaces the default
        /// success message, and the box then uses the warning icon. The provider is invoked twice:
        /// once for the test and once for the text.
        /// </summary>
        public Func<String> CustomMsgProvider { get; set; }

        public delegate String DocumentSerializer(T configurationModel);

        /// <summary>
        /// Besides the JSON, fills a map from string keys to image bytes; PushJSONToSelsaRix sends
        /// the whole map to every BOM the server creates.
        /// </summary>
        public delegate String DocumentThubnailSerializer(T configurationModel, out IDictionary<string, byte[]> thumbnails);

        /// <summary>
        /// Consulted only when DocumentThubnailSerializerHandler is null, so the thumbnail handler
        /// wins when both are set.
        /// </summary>
        protected Importer<T>.DocumentSerializer DocumentSerializerHandler { get; set; }

        protected Importer<T>.DocumentThubnailSerializer DocumentThubnailSerializerHandler { get; set; }

        /// <summary>
        /// Called once per imported BOM with the server id first and the name second, after the
        /// JSON push has succeeded.
        /// </summary>
        public delegate void FilesUploader(String bomDocumentId, String bomDocumentName);

        public Importer<T>.FilesUploader FilesUploaderHandler { get; set; }

        /// <summary>
        /// Control of usage UI-components. Default value - false
        /// </summary>
        public bool IsUIShown { get; set; }

        /// <summary>
        /// Each pair holds the BOM name in Item1 and the server id in Item2. Reset to null at the
        /// start of every Import and stays null when the server returns no BOMs.
        /// </summary>
        public List<Tuple<String, String>> ImportedIds { get; private set; }

        /// <summary>
        /// Passed unchanged to ImportBOM; only derived classes can set it.
        /// </summary>
        public string ImportRequestQueryParams { get; protected set; }

        /// <summary>
        /// Instance constructor
        /// </summary>
        /// <param name="showUI">Control usage UI. Default value - false</param>
        protected Importer(bool showUI)
        {
            IsUIShown = showUI;
            FilesUploaderHandler = null;
        }

        public Importer(Importer<T>.DocumentSerializer serealizerHandler)
          : this(serealizerHandler, false)
        {
        }

        public Importer(Importer<T>.DocumentSerializer serealizerHandler, bool showUI)
          : this(showUI)
        {
            DocumentSerializerHandler = serealizerHandler;
        }

        public Importer(Importer<T>.DocumentThubnailSerializer serealizerHandler, bool showUI) : this(showUI)
        {
            DocumentThubnailSerializerHandler = serealizerHandler;
        }

        /// <summary>
        /// The configuration is read before Log.Init, which takes its folder and log level from the
        /// same store.
        /// </summary>
        private void Init()
        {
            _configurationStore = LoadConfigurationStore();

            _configurationStore.GetConfiguration();

            Log.Init(_configurationStore.ConfigurationFolder, _configurationStore.LogLevel);
        }

        /// <summary>
        /// Derived importers can override this to supply another store; the base creates a default
        /// ConfigurationStore&lt;T&gt;.
        /// </summary>
        protected virtual SelsaRix.ConfigurationStore.ConfigurationStore<T> LoadConfigurationStore()
        {
            return new SelsaRix.ConfigurationStore.ConfigurationStore<T>();
        }

        /// <summary>
        /// Builds a one-line description of the build version, process, OS and UI culture for the
        /// logs. Any exception stops further appending and returns the text gathered so far, so
        /// this never throws.
        /// </summary>
        private String getSystemInfo()
        {
            var result = new StringBuilder();
            try
            {
                var version = Assembly.GetExecutingAssembly();
                result.AppendFormat("Build version:'{0}'. ", version.GetName().Version);

                var process = Process.GetCurrentProcess();
                result.AppendFormat("Process name:'{0}'. Process title:'{1}'. ", process.ProcessName, process.MainWindowTitle);

                var osVersion = Environment.OSVersion;
                result.AppendFormat("Platform (OS):'{0}'. Version:'{1}'. ", osVersion.Platform, osVersion.VersionString, osVersion.Version);

                var culture = System.Globalization.CultureInfo.CurrentUICulture;
                result.AppendFormat("Culture name:'{0}'. Culture display name:'{1}' cultureISO:'{2}'.",
                    culture.EnglishName, culture.DisplayName, culture.TwoLetterISOLanguageName);
            }
            catch
            {
                //skip issue
            }

            return result.ToString();
        }

        /// <summary>
        /// Do import actions with UI control
        /// </summary>
        /// <returns></returns>
        public bool Import()
        {
            // Init runs outside the try block, so its failures reach the caller whatever IsUIShown
            // is, and no progress dialog has been opened yet.
            Init();

            var isExportSuccess = false;
            ImportedIds = null;
            var systemInfo = getSystemInfo();
            Log.Debug("ValvoNor. Import(). Start. {0}", systemInfo);

            if (IsUIShown)
            {
                UIHelper.ShowProgressDialog();
                UIHelper.SetMouseDefaultCursor();
            }

            // Starts empty so that every catch block can log it, even when serialization never
            // ran.
            String bomDocument = String.Empty;

            try
            {
                //Check Configuration
                if (!ConfigurationHelper.CheckConfiguration(_configurationStore.Configuration))
                {
                    // An incomplete configuration is raised as APIUnauthorizedException so it
                    // lands in the handler that opens the configuration error UI.
                    throw new APIUnauthorizedException(Resources.msg_AuthDetailsNotFulfilled);
                }

                UIHelper.UpdateProgressDialog("Preparing to export...", 30);

                UIHelper.UpdateProgressDialog("Preparing to export...", 40);
                UIHelper.UpdateProgressDialog("Export...", 50);
                // Stays null when only the plain serializer is used, and PushJSONToSelsaRix then
                // skips the thumbnail upload.
                IDictionary<string, byte[]> thumbnails = null;
                if (DocumentThubnailSerializerHandler != null)
                {
                    Log.Trace("ValvoNor. Import(). DocumentThubnailSerializerHandler()");
                    bomDocument = DocumentThubnailSerializerHandler(_configurationStore.Configuration, out thumbnails);
                }
                else if (DocumentSerializerHandler != null)
                {
                    Log.Trace("ValvoNor. Import(). DocumentSerializerHandler()");
                    bomDocument = DocumentSerializerHandler(_configurationStore.Configuration);
                }

                // Also reached when neither serializer handler is set, because bomDocument keeps
                // its empty starting value.
                if (String.IsNullOrEmpty(bomDocument))
                {
                    throw new ArgumentException("Bill of Materials can not be extracted");
                }

                Log.Debug(string.Format("ValvoNor. Import(). DocumentSerializerHandler(). Serialized json: {0}", bomDocument));

                UIHelper.UpdateProgressDialog("Export...", 80);

                Log.Debug("ValvoNor. Import(). PushJSONToSelsaRix()");
                ImportedIds = PushJSONToSelsaRix(bomDocument, thumbnails);

                if (IsUIShown)
                {
                    UIHelper.UpdateProgressDialog("Send BOM...", 80);

                    //In case there are no additional - complete progress dialog
                    if (FilesUploaderHandler == null)
                    {
                        UIHelper.UpdateProgressDialog("Send BOM...", 99);
                        UIHelper.UpdateProgressDialog("Send BOM...", 100);
                        UIHelper.CloseProgressDialog();
                    }
                }

                if (FilesUploaderHandler != null)
                {
                    if (IsUIShown)
                    {
                        UIHelper.UpdateProgressDialog("Upload files...", 90);
                    }
                    if (ImportedIds != null)
                    {
                        foreach (var id in ImportedIds)
                        {
                            // Item2 is the id and Item1 the name, which matches the FilesUploader
                            // parameter order (bomDocumentId, bomDocumentName).
                            FilesUploaderHandler(id.Item2, id.Item1);
                        }
                    }

                    if (IsUIShown)
                    {
                        UIHelper.UpdateProgressDialog("Upload files...", 99);
                        UIHelper.UpdateProgressDialog("Upload files...", 100);
                        UIHelper.CloseProgressDialog();
                    }
                }

                // The run counts as successful only when at least one BOM came back. A push that
                // returns none ends without an error, shows no message and returns false.
                if (ImportedIds != null && 0 < ImportedIds.Count)
                {
                    Log.Debug("ValvoNor. Import(). GenerationImportedBoMExtLinks()");
                    List<Tuple<String, String>> extLinksForImportedBoMs = GenerationImportedBoMExtLinks(ImportedIds);

                    // Any warning, error or fatal message counted by Log switches the outcome to
                    // the warning message, with the links list passed through GetLogFilePath.
                    if (0 != Log.WarnMessageCount + Log.ErrorMessageCount + Log.FatalMessageCount)
                    {
                        // show path to log file
                        extLinksForImportedBoMs = Log.GetLogFilePath(extLinksForImportedBoMs);

                        Log.Debug("ValvoNor. Import(). BOM was exported, but there are errors during export");
                        if (IsUIShown)
                        {
                            UIHelper.ShowMessage("BOM was exported, but there are errors during export. Click the links below to open your BOMs:",
                                                 "Export of Bill of Materials", EMessageBoxIcon.Warning,
                                                 extLinksForImportedBoMs);
                        }
                    }
                    else
                    {
                        Log.Debug("ValvoNor. Import(). BOM was exported successfully");

                        if (IsUIShown)
                        {
                            if (!string.IsNullOrEmpty(CustomMsgProvider?.Invoke()))
                            {
                                UIHelper.ShowMessage(CustomMsgProvider(),
                                                     "Export of Bill of Materials", EMessageBoxIcon.Warning,
                                                     extLinksForImportedBoMs);
                            }
                            else
                            {
                                UIHelper.ShowMessage("BOM was exported successfully! Click the links below to open your BOMs:",
                                                     "Export of Bill of Materials", EMessageBoxIcon.Information,
                                                     extLinksForImportedBoMs);
                            }
                        }
                    }

                    isExportSuccess = true;
                }
            }
            catch (APIUnauthorizedException exAPI)
            {
                Log.Warn("SystemInfo:{0}", systemInfo);
                Log.Warn("bomDocument:'{0}'", bomDocument);
                Log.Error(exAPI, "BOM export failed with API Unauthorized Exception.");
                if (!IsUIShown) throw;
                UIHelper.ShowConfigurationError(Resources.msg_AuthTitle, exAPI.Message, _configurationStore.Configuration);
            }
            catch (APIException exAPIFault)
            {
                Log.Warn("SystemInfo:{0}", systemInfo);
                Log.Warn("bomDocument:'{0}'", bomDocument);
                Log.Error(exAPIFault, "BOM export failed with API Exception.");
                if (!IsUIShown) throw;
                UIHelper.ShowMessage("Command was rejected by server with message:\n'" + exAPIFault.Message + "'", EMessageBoxIcon.Error);
            }
            catch (WebException exAPIWeb)
            {
                Log.Warn("SystemInfo:{0}", systemInfo);
                Log.Warn("bomDocument:'{0}'", bomDocument);
                Log.Error(exAPIWeb, "BOM export failed with Web Exception.");
                if (!IsUIShown) throw;
                UIHelper.ShowErrorMessage(exAPIWeb.Message, "Web Error", Log.GetLogFilePath());
            }
            catch (Exception exApp)
            {
                Log.Warn("SystemInfo:{0}", systemInfo);
                Log.Warn("bomDocument:'{0}'", bomDocument);
                Log.Error(exApp, "BOM export failed with application Exception");
                if (!IsUIShown) throw;
                UIHelper.ShowErrorMessage(exApp.Message, "Application Error", Log.GetLogFilePath());
            }
            finally
            {
                // Runs on every path, including the success paths where the dialog has already
                // been closed above.
                UIHelper.CloseProgressDialog();
            }

            Log.Trace("ValvoNor. Import(). Finish");
            return isExportSuccess;
        }

        /// <summary>
        /// Returns (name, link) pairs. For example, with app URL A, id 42 and the EngineeringView
        /// type, it gives "A/#/spreadsheet/bom/42?multipleMode=true"; for other types the link ends
        /// with a bare "?". Returns null when the configuration, API URL, IDs or derived app URL is
        /// missing.
        /// </summary>
        private List<Tuple<String, String>> GenerationImportedBoMExtLinks(List<Tuple<String, String>> IDs)
        {
            if (_configurationStore.Configuration == null ||
                string.IsNullOrEmpty(_configurationStore.ApiUrl) ||
                IDs == null)
            {
                return null;
            }

            String appUrl = Utils.GetAppUrlByApiUrl(_configurationStore.ApiUrl);
            if (string.IsNullOrEmpty(appUrl))
            {
                return null;
            }

            var multipleModeParam = (EBOMType.EngineeringView == _configurationStore.BOMtype
                                        ? "multipleMode=true"
                                        : string.Empty);

            List<Tuple<String, String>> result = new List<Tuple<String, String>>();
            foreach (var item in IDs)
            {
                result.Add(new Tuple<String, String>(item.Item1,
                                                     String.Format("{0}/#/spreadsheet/bom/{1}?{2}",
                                                                   appUrl, item.Item2, multipleModeParam)));
            }

            return result;
        }

        /// <summary>
        /// Creates a new service client and requests a token on each call, then imports the JSON
        /// and maps the returned BOMs to (Name, Id) pairs. Returns null for empty JSON or an empty
        /// server result. Exceptions are logged and rethrown unchanged, so Import's typed catch
        /// blocks still see the original type.
        /// </summary>
        private List<Tuple<String, String>> PushJSONToSelsaRix(String json, IDictionary<string, byte[]> thumbnails)
        {
            if (String.IsNullOrEmpty(json)) return null;
            List<Tuple<String, String>> resultTmp = null;

            try
            {
                Log.Debug(string.Format("ValvoNor. Import(). PushJSONToSelsaRix(). Start"));
                SelsaRixWebService service = new SelsaRixWebService(_configurationStore.UserLogin, _configurationStore.UserPassword, _configurationStore.ApiUrl);
                service.GetToken(true);
                var resultBomList = service.ImportBOM(json, ImportRequestQueryParams);
                Log.Debug(string.Format("ValvoNor. Import(). PushJSONToSelsaRix(). JSON was sent"));
                if (resultBomList != null && 0 < resultBomList.Count)
                {
                    resultTmp = resultBomList.Select(x => new Tuple<String, String>(x.Name, x.Id)).ToList();

                    if (thumbnails != null && thumbnails.Count() != 0)
                    {
                        foreach (var bom in resultBomList)
                        {
                            Log.Debug(string.Format("ValvoNor. Import(). PushJSONToSelsaRix(). Start sending thumbnails. bomId:'{0}'. bomName:'{1}'", bom.Id, bom.Name));
                            service.ImportBOMThumbnails(bom.Id, thumbnails);
                            Log.Debug(string.Format("ValvoNor. Import(). PushJSONToSelsaRix(). Finish sending thumbnails. bomId:'{0}'. bomName:'{1}'", bom.Id, bom.Name));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, string.Format("ValvoNor. Import(). PushJSONToSelsaRix(). Error"));
                throw;
            }
            Log.Debug(string.Format("ValvoNor. Import(). PushJSONToSelsaRix(). Finish"));
            return resultTmp;
        }
    }
}
