/*
 * Holds one mutable set of tool settings that can be written to XML under the root element
 * BoMImportConfiguration and to JSON through Newtonsoft, and that a UI can bind to through
 * INotifyPropertyChanged. Most properties wrap a private field, and their setters raise
 * PropertyChanged with their own name on every assignment; the auto-properties raise nothing.
 * JsonIgnore takes credentials, session data and some UI flags out of JSON, and XmlIgnore takes
 * PartNumberDefault out of XML. Field initializers set the defaults, and deserialization then
 * overwrites only the members found in the input. Clone returns a shallow copy that shares its
 * lists and its event subscribers with the source.
 */
using Newtonsoft.Json;
using SelsaRix.ConfigurationStore.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    // XmlSerializer reads and writes the root element under this name instead of the class name,
    // so renaming the class leaves stored files readable, while changing the string would stop
    // existing XML from matching the root.
    [XmlRoot("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMtype, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendImages, true)]
    [ConfigurationControlVisibility(ConfigurationControls.CloudConfiguration, false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMTemplate, false)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDrawingToCloud, false)]
    [ConfigurationControlVisibility(ConfigurationControls.Viewer3D, false)]
    [ConfigurationControlVisibility(ConfigurationControls.DefaultCatalog, false)]
    [ConfigurationControlVisibility(ConfigurationControls.GroupAllConfigurations, false)]
    [ConfigurationControlVisibility(ConfigurationControls.IncludeWeldment, false)]
    [ConfigurationControlVisibility(ConfigurationControls.SavePartOption, false)]
    [ConfigurationControlVisibility(ConfigurationControls.UseCategories, false)]
    [ConfigurationControlVisibility(ConfigurationControls.UseDefaultCatalogMapping, false)]
    [ConfigurationControlVisibility(ConfigurationControls.ViewsGeneration, false)]
    [ConfigurationControlVisibility(ConfigurationControls.PartNumberSelector, false)]
    [ConfigurationControlVisibility(ConfigurationControls.IncluceImportExportButtons, false)]
    [ConfigurationControlVisibility(ConfigurationControls.GeneratePartNumberForAssyStructure, true)]
    [ConfigurationControlVisibility(ConfigurationControls.RecurseIntoAllSubAssemblies, true)]
    [ConfigurationControlVisibility(ConfigurationControls.CreateNewPartNumbers, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UpdatePropertiesEnabled, false)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDrwDrawings, false)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowStepAssembliesExport, false)]
    [ConfigurationControlVisibility(ConfigurationControls.FlattenSheetmetalPartsOnExport, false)]
    [ConfigurationControlVisibility(ConfigurationControls.BomOrdering, false)]
    [ConfigurationControlVisibility(ConfigurationControls.EnableCrossHighlighting, false)]
    [ConfigurationControlVisibility(ConfigurationControls.WeldmentLength, false)]
    [ConfigurationControlVisibility(ConfigurationControls.SendBomItemNumber, false)]
    [ConfigurationControlVisibility(ConfigurationControls.CategoryAdvancedFeatures, false)]
    [ConfigurationControlVisibility(ConfigurationControls.WorkspaceManagerOptions, false)]
    [ConfigurationControlVisibility(ConfigurationControls.ForceRecalculateThumbnails, false)]
    [ConfigurationControlVisibility(ConfigurationControls.BringBomItemNumber, false)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowQuickStartMode, false)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowStepFormatSelection, false)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowSmartSync, false)]
    public class ConfigurationModel : ICloneable, INotifyPropertyChanged
    {
        // Each backing field below is changed within the class only through its property, so
        // assigning a field directly would skip the PropertyChanged notification that bound views
        // depend on.
        bool allowPropertyCreationIfNotExist;
        bool ignoreFilesNotInDesign;
        string urlApi;
        string userLogin;
        string userPassword;
        bool runWorkspaceManagerSeparately;
        string selectedPropertyForCustomTypeValue;
        // These initializers run for every new or deserialized instance, so a file that has no
        // BOMtype or LogLevel entry still loads as MultiLevelBOM with log level 1, because both
        // serializers overwrite only the members they find.
        EBOMType bomType = EBOMType.MultiLevelBOM;
        int logLevel = 1;
        int debugMode;
        int expanderState;
        bool expandersInitialized;
        bool enableBetaMode;
        bool enableBomOrdering;
        ECloudType cloudType;
        bool cloudSettingsEnabled;
        string selectedCatalog;
        string cloudConfiguration;
        bool cloudSendCadFiles;
        bool cloudSendDrawingFiles;
        // A single declaration creates fifteen bool fields, all false by default, and each one has
        // its own property below that raises its own notification.
        bool cloudSendDXFDrawingFiles,
                cloudSendDRWDrawingFiles,
                cloudSendIdwDrawingFiles,
                cloudSendDxfCadFiles,
                cloudSendStepModelFiles,
                cloudSendStepPartFiles,
                cloudSendDwgDrawingFile,
                sendBOMItemNumber,
                cloudSendStepAssemblyFiles,
                cloudSendStlPartFiles,
                cloudSendStlAssembliesFiles,
                cloudSendParasolidFiles,
                cloudSendEDrawingAssemblies,
                cloudSendSTLModelFiles,
                cloudSend3DViews;
        // Unlike most of the bools here this one starts true, and so do _viewsGeneration and
        // _sendThumbnails, so input has to set them to false explicitly to turn them off.
        bool _useDefaultCatalogMapping = true;
        EPDFGenerationType cloudPDFType;
        bool _groupAllConfigurations;
        bool _includeWeldment;
        bool _viewsGeneration = true;
        bool _sendThumbnails = true;
        string _pnStorage;
        string _categoeyProperty;
        bool _useCategories;
        string _serviceUserName;
        StepType _stepType;
        bool _allowFeatureManagerSelection;
        bool _allowBrowserSelection;
        bool _sendCadRevision;
        bool _sendCadType;

        // This is a public field, not a property. XmlSerializer and Json.NET both serialize public
        // fields, but assigning it raises no PropertyChanged, so a bound view is not told about
        // the change.
        public NameValuePair<string> SelsaRixCatalog;

        public NameValuePair<string> SelsaRixTemplate;

        #region Accessor Methods

        // JsonIgnore keeps this value out of Newtonsoft reads and writes, and as an auto-property
        // it sends no change notification.
        [JsonIgnore]
        public bool SSOSignIn { set; get; }

        [JsonIgnore]
        public string SsoUrl { set; get; }

        public bool AllowPropertyCreationIfNotExist
        {
            // Every field-backed property follows this pattern: the getter returns the field, and
            // the setter stores the value and then raises PropertyChanged with a literal name.
            // There is no equality check, so assigning the same value again still notifies, and
            // because the literal replaces CallerMemberName, renaming a property also means
            // updating its string.
            get => allowPropertyCreationIfNotExist;
            set
            {
                allowPropertyCreationIfNotExist = value;
                NotifyPropertyChanged("AllowPropertyCreationIfNotExist");
            }
        }

        [JsonIgnore]
        public bool IgnoreFilesNotInDesign
        {
            get => ignoreFilesNotInDesign;
            set
            {
                ignoreFilesNotInDesign = value;
                NotifyPropertyChanged("IgnoreFilesNotInDesign");
            }
        }

        [JsonIgnore]
        public string UrlApi
        {
            get => urlApi;
            set
            {
                urlApi = value;
                NotifyPropertyChanged("UrlApi");
            }
        }

        [JsonIgnore]
        public string UserLogin
        {
            get => userLogin;
            set
            {
                // The login is stored lowercased using the current culture's rules, so assigning
                // "UserA" stores "usera" and the getter never returns the original casing; the ?.
                // keeps a null assignment as null instead of throwing.
                userLogin = value?.ToLower();
                NotifyPropertyChanged("UserLogin");
            }
        }

        [JsonIgnore]
        public string UserPassword
        {
            get => userPassword;
            set
            {
                // The password is stored exactly as given, with no case change, unlike UserLogin
                // above.
                userPassword = value;
                NotifyPropertyChanged("UserPassword");
            }
        }

        // A virtual auto-property with no notification; a derived model can override both
        // accessors.
        public virtual bool EnableSmartSync { get; set; }

        // The notification string "BOMtype" matches the property's exact spelling, which is also
        // the spelling of the ConfigurationControls.BOMtype member named in the class attributes.
        public EBOMType BOMtype
        {
            get => bomType;
            set
            {
                bomType = value;
                NotifyPropertyChanged("BOMtype");
            }
        }

        // The setter stores any int without a range check; a new instance starts at 1.
        public int LogLevel
        {
            get => logLevel;
            set
            {
                logLevel = value;
                NotifyPropertyChanged("LogLevel");
            }
        }

        public bool RunWorkspaceManagerSeparately
        {
            get => runWorkspaceManagerSeparately;
            set
            {
                runWorkspaceManagerSeparately = value;
                NotifyPropertyChanged("RunWorkspaceManagerSeparately");
            }
        }

        public string SelectedPropertyForCustomTypeValue
        {
            get => selectedPropertyForCustomTypeValue;
            set
            {
                selectedPropertyForCustomTypeValue = value;
                NotifyPropertyChanged("SelectedPropertyForCustomTypeValue");
            }
        }

        public int DebugMode
        {
            get => debugMode;
            set
            {
                debugMode = value;
                NotifyPropertyChanged("DebugMode");
            }
        }

        // The property name ExpandersState differs from the field expanderState, and the
        // notification and the serialized name both use the plural property name.
        public int ExpandersState
        {
            get => expanderState;
            set
            {
                expanderState = value;
                NotifyPropertyChanged("ExpandersState");
            }
        }

        public bool ExpandersInitialized
        {
            get => expandersInitialized;
            set
            {
                expandersInitialized = value;
                NotifyPropertyChanged("ExpandersInitialized");
            }
        }

        public bool EnableBetaMode
        {
            get => enableBetaMode;
            set
            {
                enableBetaMode = value;
                NotifyPropertyChanged("EnableBetaMode");
            }
        }

        public bool EnableBomOrdering
        {
            get => enableBomOrdering;
            set
            {
                enableBomOrdering = value;
                NotifyPropertyChanged("EnableBomOrdering");
            }
        }

        public ECloudType CloudType
        {
            get => cloudType;
            set
            {
                cloudType = value;
                NotifyPropertyChanged("CloudType");
            }
        }

        public bool CloudSettingsEnabled
        {
            get => cloudSettingsEnabled;
            set
            {
                cloudSettingsEnabled = value;
                NotifyPropertyChanged("CloudSettingsEnabled");
            }
        }

        public string SelectedCatalog
        {
            get => selectedCatalog;
            set
            {
                selectedCatalog = value;
                NotifyPropertyChanged("SelectedCatalog");
            }
        }

        public string CloudConfiguration
        {
            get => cloudConfiguration;
            set
            {
                cloudConfiguration = value;
                NotifyPropertyChanged("CloudConfiguration");
            }
        }

        public bool CloudSendCadFiles
        {
            get => cloudSendCadFiles;
            set
            {
                cloudSendCadFiles = value;
                NotifyPropertyChanged("CloudSendCadFiles");
            }
        }

        public bool CloudSendDrawingFiles
        {
            get => cloudSendDrawingFiles;
            set
            {
                cloudSendDrawingFiles = value;
                NotifyPropertyChanged("CloudSendDrawingFiles");
            }
        }

        public bool CloudSendDXFDrawingFiles
        {
            get => cloudSendDXFDrawingFiles;
            set
            {
                cloudSendDXFDrawingFiles = value;
                NotifyPropertyChanged("CloudSendDXFDrawingFiles");
            }
        }

        public bool CloudSendDRWDrawingFiles
        {
            get => cloudSendDRWDrawingFiles;
            set
            {
                cloudSendDRWDrawingFiles = value;
                NotifyPropertyChanged("CloudSendDRWDrawingFiles");
            }
        }

        // The field is spelled cloudSendIdwDrawingFiles while the property and its notification
        // use the IDW casing; listeners have to match on "CloudSendIDWDrawingFiles".
        public bool CloudSendIDWDrawingFiles
        {
            get => cloudSendIdwDrawingFiles;
            set
            {
                cloudSendIdwDrawingFiles = value;
                NotifyPropertyChanged("CloudSendIDWDrawingFiles");
            }
        }

        public bool CloudSendDxfCadFiles
        {
            get => cloudSendDxfCadFiles;
            set
            {
                cloudSendDxfCadFiles = value;
                NotifyPropertyChanged("CloudSendDxfCadFiles");
            }
        }

        public bool CloudSendStepModelFiles
        {
            get => cloudSendStepModelFiles;
            set
            {
                cloudSendStepModelFiles = value;
                NotifyPropertyChanged("CloudSendStepModelFiles");
            }
        }

        public bool CloudSendStepPartFiles
        {
            get => cloudSendStepPartFiles;
            set
            {
                cloudSendStepPartFiles = value;
                NotifyPropertyChanged("CloudSendStepPartFiles");
            }
        }

        public bool CloudSendDwgDrawingFile
        {
            get => cloudSendDwgDrawingFile;
            set
            {
                cloudSendDwgDrawingFile = value;
                NotifyPropertyChanged("CloudSendDwgDrawingFile");
            }
        }

        public bool SendBOMItemNumber
        {
            get => sendBOMItemNumber;
            set
            {
                sendBOMItemNumber = value;
                NotifyPropertyChanged("SendBOMItemNumber");
            }
        }

        public bool CloudSendStepAssemblyFiles
        {
            get => cloudSendStepAssemblyFiles;
            set
            {
                cloudSendStepAssemblyFiles = value;
                NotifyPropertyChanged("CloudSendStepAssemblyFiles");
            }
        }

        public bool CloudSendStlPartFiles
        {
            get => cloudSendStlPartFiles;
            set
            {
                cloudSendStlPartFiles = value;
                NotifyPropertyChanged("CloudSendStlPartFiles");
            }
        }

        public bool CloudSendStlAssembliesFiles
        {
            get => cloudSendStlAssembliesFiles;
            set
            {
                cloudSendStlAssembliesFiles = value;
                NotifyPropertyChanged("CloudSendStlAssembliesFiles");
            }
        }

        public bool CloudSendParasolidFiles
        {
            get => cloudSendParasolidFiles;
            set
            {
                cloudSendParasolidFiles = value;
                NotifyPropertyChanged("CloudSendParasolidFiles");
            }
        }

        public bool CloudSendEDrawingAssemblies
        {
            get => cloudSendEDrawingAssemblies;
            set
            {
                cloudSendEDrawingAssemblies = value;
                NotifyPropertyChanged("CloudSendEDrawingAssemblies");
            }
        }

        public bool CloudSendSTLModelFiles
        {
            get => cloudSendSTLModelFiles;
            set
            {
                cloudSendSTLModelFiles = value;
                NotifyPropertyChanged("CloudSendSTLModelFiles");
            }
        }

        public bool CloudSend3DViews
        {
            get => cloudSend3DViews;
            set
            {
                cloudSend3DViews = value;
                NotifyPropertyChanged("CloudSend3DViews");
            }
        }

        public EPDFGenerationType CloudPDFType
        {
            get => cloudPDFType;
            set
            {
                cloudPDFType = value;
                NotifyPropertyChanged("CloudPDFType");
            }
        }

        public bool GroupAllConfigurations
        {
            get => _groupAllConfigurations;
            set
            {
                _groupAllConfigurations = value;
                NotifyPropertyChanged("GroupAllConfigurations");
            }
        }

        public bool IncludeWeldment
        {
            get => _includeWeldment;
            set
            {
                _includeWeldment = value;
                NotifyPropertyChanged("IncludeWeldment");
            }
        }

        // PartNumberStorage is backed by _pnStorage and is null until it is assigned or
        // deserialized.
        public string PartNumberStorage
        {
            get => _pnStorage;
            set
            {
                _pnStorage = value;
                NotifyPropertyChanged("PartNumberStorage");
            }
        }

        public string CategoryProperty
        {
            get => _categoeyProperty;
            set
            {
                _categoeyProperty = value;
                NotifyPropertyChanged("CategoryProperty");
            }
        }

        public bool UseCategories
        {
            get => _useCategories;
            set
            {
                _useCategories = value;
                NotifyPropertyChanged("UseCategories");
            }
        }

        public bool UseDefaultCatalogMapping
        {
            get => _useDefaultCatalogMapping;
            set
            {
                _useDefaultCatalogMapping = value;
                NotifyPropertyChanged("UseDefaultCatalogMapping");
            }
        }

        public bool ViewsGeneration
        {
            get => _viewsGeneration;
            set
            {
                _viewsGeneration = value;
                NotifyPropertyChanged("ViewsGeneration");
            }
        }

        public bool SendThumbnails
        {
            get => _sendThumbnails;
            set
            {
                _sendThumbnails = value;
                NotifyPropertyChanged("SendThumbnails");
            }
        }

        // This auto-property defaults to true and, unlike the field-backed properties, raises no
        // notification when it changes.
        public bool KeepExistingPartNumbers { get; set; } = true;

        // This getter-only virtual property returns "Part Number" unless a subclass overrides it.
        // XmlIgnore keeps it out of XML, but without JsonIgnore Json.NET still writes it, and with
        // no setter the value cannot be read back from JSON.
        [XmlIgnore]
        public virtual string PartNumberDefault => "Part Number";

        [JsonIgnore]
        public string ServiceUserName
        {
            get => _serviceUserName;
            set
            {
                _serviceUserName = value;
                NotifyPropertyChanged("ServiceUserName");
            }
        }

        public StepType StepType
        {
            get => _stepType;
            set
            {
                _stepType = value;
                NotifyPropertyChanged("StepType");
            }
        }

        // Because this property starts true and is left out of JSON, a JSON round trip always
        // comes back true, whatever the saved instance held.
        [JsonIgnore]
        public bool SelsaRixInInnerBrowser { get; set; } = true;

        public bool AllowFeatureManagerSelection
        {
            get => _allowFeatureManagerSelection;
            set
            {
                _allowFeatureManagerSelection = value;
                NotifyPropertyChanged("AllowFeatureManagerSelection");
            }
        }

        public bool AllowBrowserSelection
        {
            get => _allowBrowserSelection;
            set
            {
                _allowBrowserSelection = value;
                NotifyPropertyChanged("AllowBrowserSelection");
            }
        }

        public bool SendCadRevision
        {
            get => _sendCadRevision;
            set
            {
                _sendCadRevision = value;
                NotifyPropertyChanged("SendCadRevision");
            }
        }

        public bool SendCadType
        {
            get => _sendCadType;
            set
            {
                _sendCadType = value;
                NotifyPropertyChanged("SendCadType");
            }
        }

        // QuickStartEnabled and QuickStartInitialized are plain auto-properties that start false
        // and raise no notification.
        public bool QuickStartEnabled { get; set; }

        public bool QuickStartInitialized { get; set; }

        // Like SelsaRixInInnerBrowser, this property is excluded from JSON and comes back as true
        // after any JSON load.
        [JsonIgnore]
        public bool WMEnableSettings { get; set; } = true;

        public bool ShowCategoryAdvancedFeatures { get; set; }

        #endregion

        #region Archived settings

        // Its default text equals PartNumberDefault's value, but the two are independent, so
        // overriding one in a subclass does not change the other.
        public virtual string PartNumberProperty { get; set; } = "Part Number";

        public bool CloudExportOptionSelected { get; set; }

        // These nested lists are null until assigned or deserialized, so code that reads them has
        // to handle null.
        public List<List<string>> PropertyCatalogMapping { get; set; }

        public List<List<string>> CatalogPropertyFilterMapping { get; set; }

        [JsonIgnore]
        public string FpId { get; set; }

        [JsonIgnore]
        public bool LicenseSessionEnabled { get; set; }

        // BomTemplate and CatalogTemplate both carry XmlAlternativeName("ActiveTemplate"), so both
        // properties point at the same alternative element name.
        [XmlAlternativeName("ActiveTemplate")]
        public string BomTemplate { get; set; }


        [XmlAlternativeName("ActiveTemplate")]
        public string CatalogTemplate { get; set; }
        // Templates, PropertyTemplate and PropertiesTemplate start as null, unlike
        // SemanticTemplates below.
        public List<BOMTemplate> Templates { get; set; }
        public string PropertyTemplate { get; set; }
        public List<BOMTemplate> PropertiesTemplate { get; set; }

        // This is the only collection created up front, so SemanticTemplates is an empty list on a
        // new instance, although a deserializer may replace the reference.
        public List<SemanticTemplate> SemanticTemplates { get; set; } = new List<SemanticTemplate>();

        // XmlSerializer needs this public parameterless constructor to create the instance before
        // it sets members; the field initializers above run before this empty body.
        public ConfigurationModel()
        {
        }

        #endregion

        #region Methods

        // MemberwiseClone makes a shallow copy. Value fields and string references are copied, but
        // reference-type members such as the List properties and the PropertyChanged delegate are
        // shared, so adding to the clone's Templates changes the original's list, and the clone
        // notifies the original's subscribers with itself as sender.
        public object Clone()
        {
            return MemberwiseClone();
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The ?. skips raising the event when there are no subscribers. CallerMemberName fills
            // in the name only when a caller leaves it out, and every setter in this class passes
            // it explicitly.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // This is a field-like event, so its delegate is stored as an ordinary field of the object
        // and is carried over by Clone.
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
