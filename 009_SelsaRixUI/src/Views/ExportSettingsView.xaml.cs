/*
 * Builds a settings-export window whose checkbox list comes from the view model's property and
 * field members, one unchecked box per member name, with properties first and then fields. The
 * view model receives the window itself, and the two internal helpers let it map checkboxes back
 * to members by name. GetDataToExport keeps only checked boxes, while GetExportData takes every
 * box. ExportSettings just forwards the path to the view model.
 */
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SelsaRix.UI.Views
{
    public partial class ExportSettingsView : Window
    {
        private readonly StackPanel _propertiesContainer;

        public ExportSettingsView(ConfigurationModel configuration)
        {
            InitializeComponent();
            ExportWindowViewModel exportWindowViewModel = new ExportWindowViewModel(this, configuration);
            this.DataContext = exportWindowViewModel;

            _propertiesContainer = this.FindName("PropertiesContainer") as StackPanel;

            // Property boxes are added before field boxes, so the helpers below return members in
            // that order.
            foreach (PropertyInfo info in exportWindowViewModel.Properties)
            {
                _propertiesContainer.Children.Add(BuildCheckBox(info.Name));
            }

            foreach (FieldInfo info in exportWindowViewModel.Fields)
            {
                _propertiesContainer.Children.Add(BuildCheckBox(info.Name));
            }
        }

        public void ExportSettings(string path)
        {
            (this.DataContext as ExportWindowViewModel).ExportSettings(path);
        }

        /// <summary>
        /// Walks the boxes in order and keeps each checked one whose label equals a member name in
        /// the given list. For example, boxes A (checked), B (unchecked) and C (checked) with a
        /// property list holding A and B give [A], since C matches nothing there. Two boxes with
        /// the same name would add the same member twice.
        /// </summary>
        internal List<T> GetDataToExport<T>(List<T> collection) where T : MemberInfo
        {
            List<T> result = new List<T>();
            foreach (CheckBox checkBoxControl in _propertiesContainer.Children)
            {
                if (checkBoxControl.IsChecked ?? false)
                {
                    T info = collection.Find(p => p.Name.Equals(checkBoxControl.Content));
                    if (null != info)
                    {
                        result.Add(info);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same matching as GetDataToExport but ignores the check state, so it yields every listed
        /// member that has a box.
        /// </summary>
        internal List<T> GetExportData<T>(List<T> collection) where T : MemberInfo
        {
            List<T> result = new List<T>();
            foreach (CheckBox checkBoxControl in _propertiesContainer.Children)
            {
                T info = collection.Find(p => p.Name.Equals(checkBoxControl.Content));
                if (null != info)
                {
                    result.Add(info);
                }
            }
            return result;
        }

        /// <summary>
        /// Forces every generated box to one state, so both handlers below act as check-all and
        /// uncheck-all.
        /// </summary>
        private void SetCheckboxStatus(bool isChecked)
        {
            foreach (CheckBox checkBox in _propertiesContainer.Children)
            {
                checkBox.IsChecked = isChecked;
            }
        }

        private CheckBox BuildCheckBox(string content)
        {
            CheckBox checkBox = new CheckBox()
            {
                Content = content,
                Margin = new Thickness(0, 0, 0, 4)
            };

            return checkBox;
        }

        private void OnCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            SetCheckboxStatus(isChecked: true);
        }

        private void OnCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            SetCheckboxStatus(isChecked: false);
        }
    }
}
