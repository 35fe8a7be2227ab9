/*
 * Appends timestamped lines to a per-day log file in a Logs folder under the application's startup
 * path. Error, Info and Debug each add a level prefix and pass the text to GravarArquivo.
 * GravarArquivo derives the file name from today's date and appends one line to it. A file with
 * that name whose last write falls in an earlier month is deleted first, so stale content is not
 * appended to.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Beltaro.FastSeller.Gerador.Util
{
    public class ArqLog
    {
        #region Campos Privados
        private string m_strPathArq;
        #endregion

        #region Construtores
        public ArqLog()
        {
            m_strPathArq = String.Format(Application.StartupPath + "{0}", "\\Logs");
            // The folder path must end in a backslash, because GeraNomeArquivo concatenates the
            // file name directly onto it.
            if (!m_strPathArq.EndsWith("\\"))
                m_strPathArq += "\\";
        }
        #endregion

        #region Propriedades Públicas
        public string PathArq
        {
            get
            {
                return m_strPathArq;
            }
            set
            {
                // Adds the trailing backslash the same way; a null value throws here.
                m_strPathArq = (value.EndsWith("\\") ? value : value + "\\");
            }
        }
        #endregion

        #region Métodos Privados
        private void GravarArquivo(string strInfo)
        {
            DateTime dtArq;
            int intMes = 0;
            int intAno = 0;
            string strTextoLog;

            string strNomeArquivo = GeraNomeArquivo(ref intMes, ref intAno);

            if (File.Exists(strNomeArquivo))
            {
                dtArq = File.GetLastWriteTime(strNomeArquivo);
                // Both dates become year*100+month, so December of one year (…12) compares lower
                // than January of the next (year+1, …01).
                if (dtArq.Year * 100 + dtArq.Month < intAno * 100 + intMes)
                    File.Delete(strNomeArquivo);
            }

            // The level prefixes close the bracket, so Info("x") at 14:05:09 writes "[14:05:09 -
            // INFO] - x" followed by CRLF.
            strTextoLog = DateTime.Now.ToString("[HH:mm:ss - ") + strInfo + "\r\n";

            try
            {
                // AppendText creates the file if it is missing but not the Logs folder, which must
                // already exist.
                using (StreamWriter swLog = File.AppendText(strNomeArquivo))
                {
                    swLog.Write(strTextoLog);
                    swLog.Flush();
                    swLog.Close();
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only the message; the original type and stack
                // trace are not kept.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the current month and year through the ref parameters so GravarArquivo can
        /// compare them with the file's last write time.
        /// </summary>
        private string GeraNomeArquivo(ref int Mes, ref int Ano)
        {
            DateTime hoje;

            hoje = DateTime.Now;
            Mes = hoje.Month;
            Ano = hoje.Year;
            // One file per day, named day_month_year, for example
            // BeltaroFastSeller_05_03_2024.LOG.
            return string.Format("{0}BeltaroFastSeller_{1}_{2}_{3}.LOG", m_strPathArq, hoje.Day.ToString("00"), hoje.Month.ToString("00"), hoje.Year.ToString("0000"));
        }
        #endregion

        #region Métodos Públicos

        public void Error(string error)
        {
            GravarArquivo(String.Format("ERROR] - {0}", error));
        }

        public void Info(string info)
        {
            GravarArquivo(String.Format("INFO] - {0}", info));
        }

        public void Debug(string debug)
        {
            GravarArquivo(String.Format("DEBUG] - {0}", debug));
        }
        #endregion
    }
}
