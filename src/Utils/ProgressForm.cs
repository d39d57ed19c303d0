using System.Drawing;
using System.Windows.Forms;

namespace Utils
{
    /// <summary>
    /// Where a long job shows its step, its range and how far it has come.
    /// </summary>
    public interface IProgressForm
    {
        void Title(string title);
        void Range(int min, int max);
        void Progress(int value);
        void Message(string message);
    }

    /// <summary>
    /// A small window with a message and a progress bar; it repaints on each change, so the job
    /// may run on the window's own thread.
    /// </summary>
    public class ProgressForm : Form, IProgressForm
    {
        private Label lblMessage = new Label();
        private ProgressBar bar = new ProgressBar();

        public ProgressForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ClientSize = new Size(360, 70);
            lblMessage.SetBounds(12, 10, 336, 20);
            bar.SetBounds(12, 36, 336, 22);
            Controls.Add(lblMessage);
            Controls.Add(bar);
        }

        public void Title(string title)
        {
            Text = title;
            Refresh();
        }

        public void Range(int min, int max)
        {
            bar.Minimum = min;
            bar.Maximum = max;
        }

        public void Progress(int value)
        {
            bar.Value = value;
            Application.DoEvents();
        }

        public void Message(string message)
        {
            lblMessage.Text = message;
            Application.DoEvents();
        }
    }
}
