/*
 * Shows a form minimized and then restores it to Normal, either modally or modelessly.
 */
using System.Windows.Forms;

namespace Beltaro.FastSeller.Gerador.Util
{
    internal static class Extension
    {
        #region Métodos Públicos
        public static void ShowInForeground(this Form form, bool showDialog = false)
        {
            if (showDialog)
            {
                form.WindowState = FormWindowState.Minimized;

                // ShowDialog blocks until the form closes, so the restore must run from Shown.
                // Each call adds another handler, so repeated calls on the same form stack them.
                form.Shown += (sender, e) =>
                {
                    ((Form)sender).WindowState = FormWindowState.Normal;
                };

                form.ShowDialog();
            }
            else
            {
                form.WindowState = FormWindowState.Minimized;

                form.Show();
                // Show returns at once, so the state is restored directly. SelectNextControl then
                // moves focus to the next tab stop after ActiveControl, wrapping around and
                // searching nested containers.
                form.WindowState = FormWindowState.Normal;
                form.SelectNextControl(form.ActiveControl, true, true, true, true);
            }
        }
        #endregion
    }
}
