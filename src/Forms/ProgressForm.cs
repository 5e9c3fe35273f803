using System.Drawing;
using System.Windows.Forms;

namespace DorbeRix.Forms.ProgressForm
{
    /// <summary>
    /// Small modeless progress window shown during the longer set-up steps.
    /// </summary>
    public class ProgressForm : Form
    {
        public enum TextMessageType
        {
            Local,
            Server
        }

        private readonly ProgressBar progressBar;

        public ProgressForm(string title, string message, int maximum, TextMessageType messageType)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ClientSize = new Size(360, 80);
            var label = new Label
            {
                Text = messageType == TextMessageType.Server ? message + "\nÉchange avec le serveur TorbeLor." : message,
                Location = new Point(12, 8),
                Size = new Size(336, 34)
            };
            progressBar = new ProgressBar
            {
                Location = new Point(12, 48),
                Size = new Size(336, 20),
                Maximum = maximum
            };
            Controls.Add(label);
            Controls.Add(progressBar);
            Show();
            Refresh();
        }

        public void Increment(int step)
        {
            progressBar.Value = System.Math.Min(progressBar.Maximum, progressBar.Value + step);
            Refresh();
        }
    }
}
