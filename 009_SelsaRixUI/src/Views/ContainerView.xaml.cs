using Newtonsoft.Json;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.User;
using SelsaRix.UI.ViewModels;
using System;
using System.Windows.Controls;

namespace SelsaRix.UI.Views
{
    public sealed class ContainerContext
    {
        /// <summary>
        /// Gets or sets a value indicating whether an operation is in progress.
        /// </summary>
        public bool OperationInProgress { get; set; }
        /// <summary>
        /// Gets a value indicating whether a document or model exists.
        /// </summary>
        public bool DocumentExist { get; }
        /// <summary>
        /// Gets or sets a value indicating whether the model is dirty or not saved.
        /// </summary>
        public bool IsDirty { get; set; }
        /// <summary>
        /// IsPart is not set by the constructor, so it stays false unless assigned.
        /// </summary>
        public bool IsPart { get; set; }
        /// <summary>
        /// Gets a function for resolving the document URL on SelsaRix.
        /// </summary>
        public Func<string> ResolveDocumentUrl { get; }
        /// <summary>
        /// Gets a function for checking if SelsaRix license is available.
        /// </summary>
        public Func<Tuple<bool, string, Profile, SelsaRixWebService>> IsLicenseAvailable { get; }
        /// <summary>
        /// Gets the user configurations.
        /// </summary>
        public ConfigurationModel Configuration { get; }
        /// <summary>
        /// Gets or sets a value indicating whether the view should refresh.
        /// </summary>
        public bool ShouldRefresh { get; set; }
        /// <summary>
        /// true if current context is assembly design; otherwise false.
        /// </summary>
        public bool DesignContext { get; set; }

        public ContainerContext(
            bool documentExist,
            Func<string> resolveDocumentUrl,
            Func<Tuple<bool, string, Profile, SelsaRixWebService>> isLicenseAvailable,
            ConfigurationModel configuration,
            bool isDirty = false)
        {
            DocumentExist = documentExist;
            ResolveDocumentUrl = resolveDocumentUrl;
            IsLicenseAvailable = isLicenseAvailable;
            Configuration = configuration;
            IsDirty = isDirty;
        }
    }

    public partial class ContainerView : UserControl, IDisposable
    {
        private readonly ContainerViewModel vm;
        private readonly WebComponentView webComponentView;
        private readonly TaskPaneTemplate messageView;
        private readonly TaskPaneTemplate partMessageView;
        private readonly TaskPaneTemplate createBoMView;
        private readonly TaskPaneTemplate notSupportedView;
        private readonly TaskPaneTemplate operationInProgress;


        public ContainerView(Action createBoMAction, string configFolderPath, IHighlighManager highlightManager, ConfigurationModel configuration)
        {
            InitializeComponent();
            operationInProgress = new TaskPaneTemplate(new OperationInProgress());
            notSupportedView = new TaskPaneTemplate(new EmbeddedBrowserNotSupportedView());
            messageView = new TaskPaneTemplate(new MessageView());
            partMessageView = new TaskPaneTemplate(new MessageView("Cannot create BOM from the part"));
            createBoMView = new TaskPaneTemplate(new CreateBoMView(createBoMAction));
            // The error callback reads vm, which is assigned below; this works only if the
            // callback runs after the constructor finishes.
            webComponentView = new WebComponentView(configFolderPath,
                (ex) =>
                {
                    vm.CurrentView = notSupportedView;
                    ((notSupportedView.CurrentView) as EmbeddedBrowserNotSupportedView)?.SetStackTraceInfo(ex);
                },
                highlightManager,
                configuration
                );
            vm = new ContainerViewModel();
            this.DataContext = vm;
            vm.CurrentView = messageView;
        }

        public void Dispose()
        {
            this.webComponentView.Dispose();
        }

        /// <summary>
        /// Checks run in priority order: operation in progress, then no document outside design
        /// context, then license, then BOM URL, then part, with the create view as the fallback.
        /// </summary>
        public void SetCurrentView(ContainerContext context)
        {
            if (context == null)
            {
                return;
            }
            if (context.OperationInProgress)
            {
                vm.CurrentView = operationInProgress;
                return;
            }
            if (!context.DocumentExist && !context.DesignContext)
            {
                vm.CurrentView = messageView;
                return;
            }

            // IsLicenseAvailable must not be null and must return a non-null tuple, since it is
            // called and read without checks.
            Tuple<bool, string, Profile, SelsaRixWebService> licenseState = context.IsLicenseAvailable();
            // The license view is shown only when ShouldRefresh is set; otherwise an unavailable
            // license falls through to the normal views.
            if(context.ShouldRefresh && !licenseState.Item1)
            {
                // The refresh callback reruns this method with the same context, so a seat gained
                // on retry leads on to the BOM or create view.
                vm.CurrentView = new TaskPaneTemplate(new LicensingView(licenseState, () => SetCurrentView(context), context.Configuration));
                return;
            }

            string url = context.ResolveDocumentUrl();
            // An empty or null URL means no BOM exists yet for the document.
            if (!string.IsNullOrEmpty(url))
            {
                webComponentView.SetUrl(url, context.IsDirty);
                vm.CurrentView = webComponentView;
                return;
            }
            if (context.IsPart)
            {
                vm.CurrentView = partMessageView;
                return;
            }

            vm.CurrentView = createBoMView;
        }
    }
}
