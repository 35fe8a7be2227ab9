/*
 * Entry point that stops a second copy from running and otherwise starts the UtilityCsv form as
 * the main window.
 */
using System;
using System.Linq;

namespace Beltaro.FastSeller.Gerador
{
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    static class Program
    {
        ///
        /// O ponto principal para a aplicação.
        /// 
        [STAThread]
        static void Main()
        {
            // The count includes this process, and matching is by executable file name only, so
            // two or more means another copy, or any process with the same name, is already
            // running.
            var aNumberOfProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count();

            if (aNumberOfProcesses > 1)
            {
                var aMessage = "Já existe uma versão deste aplicativo sendo executada.\nVerifique se o aplicativo não está minimizado na bandeja de ícones do windows próximo ao relógio.";
                // The alert is shown before EnableVisualStyles, and Main returns right after it
                // closes.
                var aMsgBox = new MsgBox("Alerta", aMessage, false);
                aMsgBox.ShowDialog();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new UtilityCsv());
        }
    }
}
