using System;
using System.IO;
using System.Net;

namespace libsarvmono
{
    public class clsUtilidades
    {
        public clsUtilidades()
        {
        }

        public static void CreateDirectory(string Directorio)
        {
            if (!Directory.Exists(Directorio))
            {
                Directory.CreateDirectory(Directorio);
            }
        }

        /// <summary>
        /// Returns the body of the answer. A failed request is written to the console and gives
        /// string.Empty.
        /// </summary>
        public static string DownloadString(string Url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(Url);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("No puedo descargar {0}: {1}", Url, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes this machine's IDComputadora into IDComputadora.txt in the general folder, so
        /// clsVariables.Start and clsVariables.param must be set first.
        /// </summary>
        public static void CrearIDComputadora()
        {
            File.WriteAllText(Path.Combine(clsVariables.strDirGeneral, "IDComputadora.txt"), clsVariables.param.IDComputadora);
        }
    }
}
