// Stand-in for the two servers that libsarvmono calls and that can't be reached here: the
// matcher's data server (/DatosParaMatcher/...) and the storage server (/config/param_llaves.txt).
// It answers from a data file of its own; it is not the real server.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace libsarvmono
{
    /// <summary>
    /// Serves the recordings (IDRegistro, Canal, IDPais, HoraInicio) and the versions (IDVersion,
    /// IDPais) of a data file, and the param_llaves.txt that lies beside it.
    /// </summary>
    public class clsServidorDatosParaMatcher
    {
        private HttpListener listener = new HttpListener();
        private JObject datos;
        private string ArchivoLlaves;

        public clsServidorDatosParaMatcher(string ArchivoDatos, string Prefijo)
        {
            datos = JObject.Parse(File.ReadAllText(ArchivoDatos));
            ArchivoLlaves = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ArchivoDatos)), "param_llaves.txt");
            listener.Prefixes.Add(Prefijo);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext contexto;
                    try
                    {
                        contexto = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Task.Run(() => Responder(contexto));
                }
            });
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// get_PendientesAProcesar gives the IDVersion of every version of the recording's country,
        /// joined with commas, and an empty body for an unknown recording. get_Grabacion gives the
        /// recording as JSON; it and anything else unknown get 404.
        /// </summary>
        private void Responder(HttpListenerContext contexto)
        {
            int Codigo = 200;
            byte[] cuerpo = new byte[0];
            string ruta = contexto.Request.Url.AbsolutePath;
            string IDRegistro = contexto.Request.QueryString["IDRegistro"];
            JObject grabacion = datos["Grabaciones"].Children<JObject>().FirstOrDefault(o => (string)o["IDRegistro"] == IDRegistro);
            if (ruta == "/DatosParaMatcher/get_PendientesAProcesar")
            {
                if (grabacion != null)
                {
                    cuerpo = Encoding.UTF8.GetBytes(string.Join(",", datos["Versiones"].Where(o => (int)o["IDPais"] == (int)grabacion["IDPais"]).Select(o => (int)o["IDVersion"])));
                }
            }
            else if (ruta == "/DatosParaMatcher/get_Grabacion" && grabacion != null)
            {
                cuerpo = Encoding.UTF8.GetBytes(grabacion.ToString());
            }
            else if (ruta == "/config/param_llaves.txt" && File.Exists(ArchivoLlaves))
            {
                cuerpo = File.ReadAllBytes(ArchivoLlaves);
            }
            else
            {
                Codigo = 404;
            }
            contexto.Response.StatusCode = Codigo;
            contexto.Response.OutputStream.Write(cuerpo, 0, cuerpo.Length);
            contexto.Response.Close();
        }

        /// <summary>
        /// dotnet run --project stubs/DatosParaMatcher -- &lt;datos.json&gt; &lt;prefix such as
        /// http://127.0.0.1:8090/&gt;
        /// </summary>
        public static void Main(string[] args)
        {
            clsServidorDatosParaMatcher servidor = new clsServidorDatosParaMatcher(args[0], args[1]);
            servidor.Start();
            Console.WriteLine("DatosParaMatcher escuchando en {0}", args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
