using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace libsarvmono
{
    /// <summary>
    /// Son los parametros generales del servidor
    /// </summary>
    public class clsParametrosGenerales
    {
        /// <summary>
        /// Lives directly in the home folder, not under SERVER_SARV_MONO.
        /// clsParametrosComputadora uses a different file name, so the two settings sets never
        /// overwrite each other.
        /// </summary>
        public static string ArchivoParamGenerales = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "param_generales.txt");
        public string IDComputadora { get; set; }
        public int IDPais { get; set; }
        public string TipoServer { get; set; }
        public int DiasAtrasMPG { get; set; }
        public int DiasAtrasMP4 { get; set; }
        public string ServerFTPHuellasP { get; set; }
        public string ServerMaestro { get; set; }
        public string IPLocal { get; set; }
        /// <summary>
        /// Each Tuple is written by Newtonsoft.Json as Item1..Item4 and must be read back with the
        /// same shape.
        /// </summary>
        public List<Tuple<int, int, int, string>> lista_medios_canales { get; set; }
        
        /// <summary>
        /// Archivo de DB de Grabacion
        /// </summary>
        public string ArchivoDBGrabacion { get; set; }

        /// <summary>
        /// Directorio donde el programa de grabacion guarda los mpg
        /// </summary>
        public string DirectorioGrabacionVideos { get; set; }

        /// <summary>
        /// Directorio donde se guardan los mpg para efectos de BackUp
        /// </summary>
        public string DirectorioBackUpMPG { get; set; }

        

        /// <summary>
        /// Returns null both when the file is missing and when it cannot be read or parsed. Callers
        /// have to treat null as "no parameters".
        /// </summary>
        public static clsParametrosGenerales get_ParametrosGeneralesFromFileObsoleto()
        {
            try
            {
                clsParametrosGenerales param1 = null;
                if (File.Exists(ArchivoParamGenerales))
                {
                    string strParametros = File.ReadAllText(ArchivoParamGenerales);
                    param1 = JsonConvert.DeserializeObject<clsParametrosGenerales>(strParametros);
                }

                return param1;
            }
            catch (Exception)
            {
                Console.WriteLine("NO puedo leer el archivo de parametros generales");
                return null;
            }
          

        }

        /// <summary>
        /// Start runs first so that strArchivoParametros is set before the download below. It needs
        /// clsVariables.param to be non-null already, or the first assignment throws.
        /// </summary>
        public static void StartObsoleto()
        {
            clsVariables.Start();

            Console.WriteLine("Indique el IDPais que este server procesa");
            // On non-numeric input the setup starts over from the beginning.
            int intValor = 0;
            if (!Int32.TryParse(Console.ReadLine(), out intValor))
            {
                Console.WriteLine("Su opcion no es permitida!!");
                StartObsoleto();
                return;
            }
            clsVariables.param.IDPais = intValor;

            Console.WriteLine("Indique el tipo de server que esta configurando:");
            Console.WriteLine("1-) Server Huellas de versiones");
            Console.WriteLine("2-) Server de Procesamiento General");

            


            Console.WriteLine("Coloque el IDComputadora");
            clsVariables.param.IDComputadora = Console.ReadLine();

            Console.WriteLine("Cual es el IP de esta Maquina ( Virtual Machine )");

            Console.WriteLine("por Cuantos dias debe mantenerse los archivos MPG? ");
            Console.WriteLine("Por cuantos dias debe mantenerse los archivos MP4?");
            Console.WriteLine("Cual es el Directorio donde el programa de Grabacion guarda los videos?");
            Console.WriteLine("Cual es el Directorio donde se guardaran los videos MPG para efectos de BackUp?");
            Console.WriteLine("Cual es la direccion del servidor donde se guardan las huellas de Programacion?");

            // Only the values actually read above (IDPais, IDComputadora) differ from what param
            // already held. The other prompts read no answers.
            string strJSON = JsonConvert.SerializeObject(clsVariables.param);
            File.WriteAllText(ArchivoParamGenerales, strJSON);

           
            using (System.Net.WebClient client = new System.Net.WebClient())
            {           
                string url = clsVariables.strServidorLlaves + "/config/param_llaves.txt";     
                // The file is downloaded before the existing one is deleted, so a failed download
                // leaves the old parameter file in place.
                byte[] llaves = client.DownloadData(url);
                if (File.Exists(clsVariables.strArchivoParametros))
                {
                    File.Delete(clsVariables.strArchivoParametros);
                }
                File.WriteAllBytes(clsVariables.strArchivoParametros, llaves);
            }

        }


    }
}
