/*
 * Holds process-wide static settings: working folder paths under SERVER_SARV_MONO in the user's
 * home, tool locations, the current computer parameters and the base addresses of two servers.
 * Start fills the paths, picks the software folder by operating system, creates the folders and
 * downloads param_llaves.txt once if it is missing. Until Start runs, the folder fields are empty
 * strings and the file fields are null, so code reading them depends on Start having run.
 * clsParametrosComputadora.Set calls Start and then assigns param.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace libsarvmono
{
    public class clsVariables
    {
        public static string strDirGeneral = string.Empty;
        public static string strDirGrabacion = string.Empty;
        public static string strDirComprimidos = string.Empty;
        public static string strDirProcesados = string.Empty;
        public static string strDirImagenesP90 = string.Empty;
        public static string strDirImagenesP30 = string.Empty;
        public static string strDirParaZIP = string.Empty;
        public static string strDirUploads = string.Empty;
        public static string strDirHuellas = string.Empty;
        public static string strDirHuellasVersiones = string.Empty;
        public static string strDirHuellasProgramacion = string.Empty;
        public static string strDirMonitoreoInsert = string.Empty;
        public static string strDirJobs = string.Empty;
        public static string strDirVideosVersiones = string.Empty;
        public static string strDirTrabajoVersiones = string.Empty;
        public static string strDirBackUpMP4 = string.Empty;
        public static string strDirRespaldo = string.Empty;
        public static string strDirPendienteMonitoreo = string.Empty;
        public static string strDirLogs = string.Empty;
        public static string strDirTemporales = string.Empty;
        public static string strDirReproceso = string.Empty;
        public static string strDirVersionesMPG = string.Empty;
        public static string strDirYaCargadasP90 = string.Empty;
        public static string strDirYaCargadasHuellasP = string.Empty;
        /// <summary>
        /// A bare program name with no folder.
        /// </summary>
        public static string strArchivoFFMPEG = "ffmpeg";
        public static string strVersionHuellas = "8"; 
        public static string strDirSoftware = string.Empty;
        public static string NombrePrograma = "SERVER_SARV_MONO_V_1.1.0";
        /// <summary>
        /// Null until assigned. clsParametrosComputadora.Set assigns it right after calling Start.
        /// </summary>
        public static clsParametrosComputadora param;
        /// <summary>
        /// These three have no initializer, so they stay null until Start runs.
        /// </summary>
        public static string strArchivoParametros;
        public static string strArchivoPaso1220;
        public static string strArchivoJava1230;
        /// <summary>
        /// The matcher's data server and the storage server: SARV_SERVIDOR_MATCHER and
        /// SARV_SERVIDOR_LLAVES point them elsewhere, with no slash at the end.
        /// </summary>
        public static string strServidorMatcher = Environment.GetEnvironmentVariable("SARV_SERVIDOR_MATCHER") ?? "http://matcher.example";
        /// <summary>
        /// Both values are read once, when the class is first used. Changing the environment
        /// variables later in the process has no effect.
        /// </summary>
        public static string strServidorLlaves = Environment.GetEnvironmentVariable("SARV_SERVIDOR_LLAVES") ?? "https://storage.example";
     

        public clsVariables()
        {

        }

        /// <summary>
        /// Builds every working path under the user's home folder, picks the tool folder for
        /// the operating system and then creates the folders. Paths must be set before the
        /// CreateDirectory calls, because those calls read them.
        /// </summary>
        public static void Start()
        {
            // For example, a home of /home/sarv gives /home/sarv/SERVER_SARV_MONO as the root of
            // every folder below.
            strDirGeneral = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SERVER_SARV_MONO");
            strDirGrabacion = Path.Combine(strDirGeneral, "VideosBase");
            strArchivoParametros = Path.Combine(strDirGeneral, "parametros_sarv_java.txt");
            // Nested inside VideosBase, giving .../SERVER_SARV_MONO/VideosBase/MPG.
            strDirProcesados = Path.Combine(strDirGrabacion, "MPG");
            strDirComprimidos = Path.Combine(strDirGeneral, "Comprimidos");
            strDirImagenesP90 = Path.Combine(strDirGeneral, "ImagenesP90");
            strDirImagenesP30 = Path.Combine(strDirGeneral, "ImagenesP30");
            strDirParaZIP = Path.Combine(strDirGeneral, "ParaZIP");
            strDirUploads = Path.Combine(strDirGeneral, "Uploads");
            strDirHuellas = Path.Combine(strDirGeneral, "Huellas_Locales");
            strDirHuellasVersiones = Path.Combine(strDirGeneral, "Huellas_Versiones");
            strDirHuellasProgramacion = Path.Combine(strDirGeneral, "Huellas_Programacion");
            strDirVideosVersiones = Path.Combine(strDirGeneral, "Videos_Versiones");
            // Nested inside Huellas_Versiones, like the two YaCargadas folders inside ImagenesP90
            // and Huellas_Locales. Each is created after its parent.
            strDirTrabajoVersiones = Path.Combine(strDirHuellasVersiones, "Trabajo");
            strDirMonitoreoInsert = Path.Combine(strDirGeneral, "MonitoreoInsert");
            strDirBackUpMP4 = Path.Combine(strDirGeneral, "BackUpMP4");
            strDirLogs = Path.Combine(strDirGeneral, "Logs");
            strDirRespaldo = Path.Combine(strDirGeneral, "Respaldo");
            strDirPendienteMonitoreo = Path.Combine(strDirGeneral, "PendienteMonitoreo");
            strDirTemporales = Path.Combine(strDirGeneral, "Temporales");
            strDirReproceso = Path.Combine(strDirGeneral, "Reproceso");
            strDirYaCargadasP90 = Path.Combine(strDirImagenesP90, "YaCargadas");
            strDirYaCargadasHuellasP = Path.Combine(strDirHuellas, "YaCargadas");
            // The .exe name is used on every operating system.
            strArchivoPaso1220 = Path.Combine(strDirGeneral, "paso_1220_parajava.exe");
            strDirJobs = Path.Combine(strDirGeneral, "Jobs");
            strDirVersionesMPG = Path.Combine(strDirGeneral, "VersionesMPG");
            // The Linux values are set first and replaced below only on Windows.
            strDirSoftware = @"/home/sarv/server-sarv-deploy";
            // Starts with a space and quotes the path, giving ' -jar
            // "/home/sarv/server-sarv-deploy/java/Matcher.jar"'.
            strArchivoJava1230 = " -jar \"" + strDirSoftware + "/java/Matcher.jar\"";
            //Validar si estoy en LINUX
            string OS = Environment.OSVersion.ToString();
            // On Windows the OSVersion string begins with "Microsoft Windows", so both the folder
            // and the jar argument switch to the c:\ form.
            if (OS.ToUpper().Contains("MICROSOFT")) {
                strDirSoftware = @"c:\server-sarv-deploy";
                // Rebuilt with backslashes so the argument matches the Windows folder.
                strArchivoJava1230 = " -jar \"" + strDirSoftware + "\\java\\Matcher.jar\"";
            } 


            // The root is created first. Every other folder except the software one sits beneath
            // it.
            clsUtilidades.CreateDirectory(strDirGeneral);
            clsUtilidades.CreateDirectory(strDirGrabacion);
            clsUtilidades.CreateDirectory(strDirProcesados);
            clsUtilidades.CreateDirectory(strDirComprimidos);
            clsUtilidades.CreateDirectory(strDirImagenesP90);
            clsUtilidades.CreateDirectory(strDirImagenesP30);
            clsUtilidades.CreateDirectory(strDirParaZIP);
            clsUtilidades.CreateDirectory(strDirUploads);
            clsUtilidades.CreateDirectory(strDirHuellas);
            clsUtilidades.CreateDirectory(strDirHuellasVersiones);
            clsUtilidades.CreateDirectory(strDirHuellasProgramacion);
            clsUtilidades.CreateDirectory(strDirVideosVersiones);
            clsUtilidades.CreateDirectory(strDirTrabajoVersiones);
            clsUtilidades.CreateDirectory(strDirBackUpMP4);
            clsUtilidades.CreateDirectory(strDirMonitoreoInsert);
            clsUtilidades.CreateDirectory(strDirPendienteMonitoreo);
            clsUtilidades.CreateDirectory(strDirGrabacion);
            clsUtilidades.CreateDirectory(strDirProcesados);
            clsUtilidades.CreateDirectory(strDirLogs);
            clsUtilidades.CreateDirectory(strDirTemporales);
            clsUtilidades.CreateDirectory(strDirReproceso);
            clsUtilidades.CreateDirectory(strDirJobs);
            clsUtilidades.CreateDirectory(strDirVersionesMPG);
            clsUtilidades.CreateDirectory(strDirYaCargadasP90);
            clsUtilidades.CreateDirectory(strDirYaCargadasHuellasP);
            // The software folder is outside the home tree and is created as well. On Linux
            // this needs write access to /home/sarv.
            clsUtilidades.CreateDirectory(strDirSoftware);

            // The file is kept in the root folder, not in the software folder.
            string ArchivoLlaves = Path.Combine(strDirGeneral, "param_llaves.txt");
            // Downloaded only when absent, so an existing copy is never refreshed. Deleting it
            // forces a new download on the next Start.
            if (!File.Exists(ArchivoLlaves)) {
                Console.WriteLine("Descargando Archivo de Llaves...");
                using (WebClient client = new WebClient())
                {
                    string url = strServidorLlaves + "/config/param_llaves.txt";
                    // A failed download throws out of Start. By then every folder has already been
                    // created.
                    client.DownloadFile(url, ArchivoLlaves);   
                }
               
            }
        

        }


    }
}
