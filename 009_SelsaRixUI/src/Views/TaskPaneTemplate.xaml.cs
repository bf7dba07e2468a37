/*
 * Frames a content control with a footer whose text depends on whether that content is the
 * create-BOM view.
 */
using System.Windows.Controls;

namespace SelsaRix.UI.Views
{
    public partial class TaskPaneTemplate : UserControl
    {
        public UserControl CurrentView { get; set; }
        public string FooterText { get; set; }

        public TaskPaneTemplate(UserControl currentView)
        {
            this.CurrentView = currentView;
            // The footer is computed once here from the initial content; assigning CurrentView
            // later does not change it.
            FooterText = GetFooterText();
            InitializeComponent();
        }

        private string GetFooterText()
        {
            if (CurrentView is CreateBoMView)
                return "After creating, your BOM will appear here for instant access without opening a browser";
            else
                return "In assembly context your BOM will appear here for instant access without opening a browser";
        }
    }
}
