using System;
using System.Collections.Generic;

namespace libsarvmono
{
    /// <summary>
    /// What the server does with the library: this machine's settings (asked on the first run),
    /// the working folders, the step log, then Compare on each fingerprint file given.
    /// </summary>
    public class clsEjemplo
    {
        public static void Main(string[] args)
        {
            clsVariables.param = clsParametrosComputadora.Get();
            clsVariables.Start();
            clsLog.Start("Matcher");
            foreach (string ArchivoHuellas in args)
            {
                List<clsMonitoreo> lst = clsOperacionesMatcher.Compare(ArchivoHuellas, clsVariables.strDirHuellasVersiones);
                if (lst == null)
                {
                    continue;
                }
                foreach (clsMonitoreo m in lst)
                {
                    clsLog.WriteLog(m.IDVersion + " , " + m.IDFrame + " , " + m.FechaHora + " , " + m.Cuadrante + " , " + m.Similitud + " , " + m.Similitud2);
                }
            }
        }
    }
}
