/*
 * Shows a WPF dialog whose content comes entirely from a StructureCreatedDialogViewModel built by
 * one of two constructors: one takes a critical message, exception and log file path, the other
 * takes creation details, counts and lists of skipped and failed components. Each constructor
 * loads the XAML, then sets the view model as DataContext. The two read-only properties read the
 * user's choices back from that same view model. The window can be dragged by its top strip and is
 * re-centred vertically whenever its size changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.UI.WPF.Dialogs;

namespace SelsaRix.UI.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for StructureCreatedDialog.xaml
    /// </summary>
    public partial class StructureCreatedDialog : Window
    {
        /// <summary>
        /// Check if user unchecked when to want selsaRix in inner browser.
        /// </summary>
        public bool SelsaRixInInnerBrowser
        {
            get
            {
                // The `as` cast yields null if DataContext holds another type, so this throws
                // NullReferenceException rather than returning false.
                return (this.DataContext as StructureCreatedDialogViewModel).ShowBOMInTaskPane;
            }
        }

        /// <summary>
        /// Check if user selected retry operation.
        /// </summary>
        public bool RetryOperation
        {
            get
            {
                return (this.DataContext as StructureCreatedDialogViewModel).TryRetryOperation;
            }
        }

        public StructureCreatedDialog(EBOMType bomType, string criticalMessage, Exception exception, string fileName, string logFilePath)
        {
            InitializeComponent();
            DataContext = new StructureCreatedDialogViewModel(bomType, criticalMessage, exception, fileName, logFilePath);
        }
   

        public StructureCreatedDialog(EBOMType bomType, bool created, bool selsaRixInInnerBrowser, string url, 
            string fileName, string partNumber, string description, int partsCount, 
            int assembliesCount, int fileForUploadCount, int imagesForUploadCount,
            List<SkippedComponent> skippedComponents,
            List<SkippedComponent> failedToProcessComponents,
            List<ItemViewModel> items)
        {
            InitializeComponent();
            DataContext = new StructureCreatedDialogViewModel(bomType, created, selsaRixInInnerBrowser, url,fileName,partNumber,description, 
                partsCount, assembliesCount, fileForUploadCount,
                imagesForUploadCount, skippedComponents, failedToProcessComponents, items);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click at Y=40 starts a drag; a click at Y=60 is ignored by this handler.
            const double dragAreaHeight = 52;

            Point position = Mouse.GetPosition(this);

            if (position.Y < dragAreaHeight)
            {
                // DragMove needs the left button held down, which this handler's event ensures.
                DragMove();
            }
        }

        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            // Only the vertical position changes: with a 1080-high primary screen and a 600-high
            // window, Top becomes 240.
            Top = (screenHeight - this.ActualHeight) / 2;
        }
    }
}
