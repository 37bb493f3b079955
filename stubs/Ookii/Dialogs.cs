// Stand-in for Ookii.Dialogs.WinForms (not served by NuGet): a task dialog as a small Windows
// Forms window and the folder dialog over Windows Forms' FolderBrowserDialog.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    public enum TaskDialogIcon { Custom, Warning, Error, Information, Shield }

    public class TaskDialogButton
    {
        public TaskDialogButton(string text) { Text = text; }
        public string Text { get; }
    }

    public class TaskDialog
    {
        public Collection<TaskDialogButton> Buttons { get; } = new Collection<TaskDialogButton>();
        public string WindowTitle { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// MainIcon is stored but this stub never shows it, while Ookii's task dialog displays the
        /// chosen icon.
        /// </summary>
        public TaskDialogIcon MainIcon { get; set; }

        /// <summary>Shows the dialog and returns the button the user pressed.</summary>
        public TaskDialogButton ShowDialog()
        {
            TaskDialogButton pressed = null;
            using (var form = new Form { Text = WindowTitle, Width = 360, Height = 180, StartPosition = FormStartPosition.CenterScreen })
            {
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                foreach (var b in Buttons)
                {
                    var button = new Button { Text = b.Text, DialogResult = DialogResult.OK };
                    button.Click += (s, e) => pressed = b;
                    panel.Controls.Add(button);
                }
                form.Controls.Add(new Label { Text = Content, Dock = DockStyle.Fill, Padding = new Padding(8) });
                form.Controls.Add(panel);
                form.ShowDialog();
            }
            return pressed;
        }
    }

    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; } = "";
        public string Description { get; set; }

        public DialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = SelectedPath, Description = Description })
            {
                var result = dialog.ShowDialog();
                if (result == DialogResult.OK) SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
