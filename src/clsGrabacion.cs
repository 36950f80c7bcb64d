using System;
using Newtonsoft.Json;

namespace libsarvmono
{
    /// <summary>
    /// One recording: the channel and country it was recorded from and when it started.
    /// </summary>
    public class clsGrabacion
    {
        public clsGrabacion()
        {
        }
        public int Canal { get; set; }
        public int IDPais { get; set; }
        public DateTime HoraInicio { get; set; }

        /// <summary>
        /// Reads the recording from the matcher's data server. Returns null when the answer is
        /// empty.
        /// </summary>
        public static clsGrabacion GetFromIDRegistro(ulong IDRegistro)
        {
            string strJSON = clsUtilidades.DownloadString(clsVariables.strServidorMatcher + "/DatosParaMatcher/get_Grabacion?IDRegistro=" + IDRegistro);
            if (strJSON.Length == 0)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<clsGrabacion>(strJSON);
        }
    }
}
