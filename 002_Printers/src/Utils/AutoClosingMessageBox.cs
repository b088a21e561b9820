/*
 * Shows a modal dialog with a label and one button for each result of the requested
 * MessageBoxButtons, and closes it itself when a timer fires. The button set is chosen first. Then
 * a top-down auto-sized form is laid out and a WinForms timer is started. ShowDialog blocks until
 * a button or the timer closes the form, and a timeout returns the caller's default instead of
 * what the form reports.
 */
using System.Windows.Forms;

namespace Utils
{
    //Mensaje que se cierra solo al pasar "timeout" milisegundos y entonces devuelve "defaultResult"
    public class AutoClosingMessageBox
    {
        public static DialogResult Show(string text, string caption, int timeout, MessageBoxButtons buttons, DialogResult defaultResult)
        {
            DialogResult[] botones;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    botones = new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    botones = new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                    break;
                case MessageBoxButtons.YesNoCancel:
                    botones = new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    break;
                case MessageBoxButtons.YesNo:
                    botones = new DialogResult[] { DialogResult.Yes, DialogResult.No };
                    break;
                case MessageBoxButtons.RetryCancel:
                    botones = new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
                    break;
                // OK and any value not listed above get a single OK button.
                default:
                    botones = new DialogResult[] { DialogResult.OK };
                    break;
            }

            // The form and timer are both disposed when the method returns, whether by click or by
            // timeout.
            using (Form ventana = new Form())
            using (Timer reloj = new Timer())
            {
                ventana.Text = caption;
                ventana.StartPosition = FormStartPosition.CenterScreen;
                ventana.AutoSize = true;
                ventana.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                FlowLayoutPanel panel = new FlowLayoutPanel();
                panel.FlowDirection = FlowDirection.TopDown;
                panel.AutoSize = true;
                panel.Controls.Add(new Label { Text = text, AutoSize = true });
                foreach (DialogResult boton in botones)
                {
                    // Giving each button a DialogResult makes a click close the modal form and
                    // return that value; the enum name is the button text.
                    panel.Controls.Add(new Button { Text = boton.ToString(), DialogResult = boton });
                }
                ventana.Controls.Add(panel);

                // Only the tick handler sets this flag. A click before the interval returns the
                // clicked result, while a tick closes the form, which ShowDialog reports as Cancel
                // and which is then replaced by defaultResult.
                bool vencido = false;
                // The WinForms Timer rejects an interval below 1 ms, so timeout must be positive.
                reloj.Interval = timeout;
                reloj.Tick += (sender, e) =>
                {
                    vencido = true;
                    ventana.Close();
                };
                reloj.Start();
                DialogResult resultado = ventana.ShowDialog();
                return vencido ? defaultResult : resultado;
            }
        }
    }
}
