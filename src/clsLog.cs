/*
 * Writes timestamped messages to the console and to a per-step text file in the Logs folder under
 * SERVER_SARV_MONO in the user's home. Start must run first to choose and reset the file; WriteLog
 * appends to whichever file the last Start chose.
 */
using System;
using System.IO;

namespace libsarvmono
{
    public class clsLog
    {
        /// <summary>
        /// Shared by every caller and null until Start runs.
        /// </summary>
        static string ArchivoLog;
        public clsLog()
        {
        }

        public static void Start(string paso)
        {
            try
            {
                string strDirGeneral = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SERVER_SARV_MONO");
                string strDirLogs = Path.Combine(strDirGeneral, "Logs");
                // For example, paso "3" gives Log-3.txt.
                ArchivoLog = Path.Combine(strDirLogs, "Log-" + paso + ".txt");
                if (File.Exists(ArchivoLog))
                {
                    File.Delete(ArchivoLog);
                }
                // Start does not create the Logs folder. If the folder is missing, the write fails
                // and the exception is dropped.
                File.WriteAllText(ArchivoLog, "Iniciado");
            }
            catch (Exception)
            {

            }
        }

        public static void WriteLog(string Mensaje)
        {
            try
            {
                // The leading newline puts each entry on its own line after "Iniciado".
                string strLog = string.Format("\n{0}-{1} : {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), Mensaje);
                Console.WriteLine(strLog);
                File.AppendAllText(ArchivoLog, strLog);
            }
            catch (Exception exlog)
            {

                Console.WriteLine("Error escribiendo a Log: {0}", exlog.Message);
            }
        }
    }
}
