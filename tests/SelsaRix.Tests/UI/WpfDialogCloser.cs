using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaRix.Tests.UI
{
    /// <summary>
    /// The view models report through UIHelper's WinForms message boxes, which are modal. This runs
    /// an action on the test thread and, like a user, reads and dismisses every dialog it opens
    /// (closing answers "No" to a question), but leaves forms of type keep (a progress dialog that
    /// closes itself when its work ends). Returns "title: texts" of each dialog seen.
    /// </summary>
    internal static class WpfDialogCloser
    {
        public static List<string> Run(Action action, Type keep = null)
        {
            var seen = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType() != keep).ToList())
                    {
                        seen.Add(form.Text + ": " + Texts(form));
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return seen;
        }

        private static string Texts(Control control)
        {
            return string.Join(" ", control.Controls.Cast<Control>().Select(c => (c.Text + " " + Texts(c)).Trim()).Where(t => t.Length > 0));
        }
    }
}
