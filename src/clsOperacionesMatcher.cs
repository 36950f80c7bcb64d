/*
 * Compares one recording's fingerprint list with the fingerprint file of each version still
 * pending for that recording, and gathers the monitoring records found. Compare loads the
 * recording CSV, takes the registration ID from the file name and asks the matcher server which
 * version IDs to search. It then handles the versions in parallel. Each version gets its own
 * clsMatcherV15, which is given that version's hashes and the shared recording hashes, and its
 * results are merged into one list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace libsarvmono
{
    public class clsOperacionesMatcher
    {
        public clsOperacionesMatcher() {

        }
        public static List<clsMonitoreo> Compare(string ArchivoHuellasProgramacion, string strDirHuellasVersiones)
        {
            List<clsHashColor> lista_huellasP = clsHashColorOperations.GetListFromCSV(File.ReadAllText(ArchivoHuellasProgramacion));
            // An unparseable file or one with fewer than 60000 fingerprints returns null after a
            // 5-second pause, so callers must handle null as well as an empty list.
            if (lista_huellasP == null)
            {
                Console.WriteLine("Este archivo no sirve {0}", ArchivoHuellasProgramacion);
                Thread.Sleep(5000);
                return null;
            }
            if (lista_huellasP.Count < 60000)
            {
                Console.WriteLine("Este archivo no sirve {0}", ArchivoHuellasProgramacion);
                Thread.Sleep(5000);
                return null;
            }
            FileInfo ArchivoInfo = new FileInfo(ArchivoHuellasProgramacion);
            // The ID comes from the file name with "_all8.txt" removed, so "123_all8.txt" gives
            // 123. Any other name makes Convert.ToUInt64 throw.
            UInt64 IDRegistro = Convert.ToUInt64(ArchivoInfo.Name.Replace("_all8.txt", string.Empty));

            clsGrabacion g = clsGrabacion.GetFromIDRegistro(IDRegistro);

            List<int> listaVersionesBuscar = get_ListaVersionesBuscarTotal(IDRegistro.ToString());


            List<clsMonitoreo> lista_analisis_insert = new List<clsMonitoreo>();

            // Every iteration reads the same lista_huellasP, but each builds its own matcher, so
            // no matcher state is shared between threads.
            Parallel.ForEach(listaVersionesBuscar, IDVersion => {
                clsMatcherV15 v15 = new clsMatcherV15(IDRegistro, 80, 80, 75);

                List<clsHashColor> lista_huellasVersion = get_HuellasVersion(g.IDPais, IDVersion, strDirHuellasVersiones);

                v15.SetHuellasVersion(IDVersion, lista_huellasVersion);
                v15.SetHuellasProgramacion(lista_huellasP);
                v15.get_Monitoreo();
                if (v15.lstMonitoreo.Count > 0)
                {
                    // List<T> is not thread-safe for concurrent Add, so parallel iterations
                    // serialize their appends here.
                    lock (lista_analisis_insert)
                    {
                        foreach (clsMonitoreo m in v15.lstMonitoreo)
                        {
                            lista_analisis_insert.Add(m);
                        }
                    }
                }
            }
           );

            return lista_analisis_insert;
        }
        public static List<int> get_ListaVersionesBuscarTotal(string IDRegistro)
        {
            string Url = clsVariables.strServidorMatcher + "/DatosParaMatcher/get_PendientesAProcesar?IDRegistro=" + IDRegistro;

            string strListaVersiones = clsUtilidades.DownloadString(Url);

            // The server reply is comma-separated. For example, "5,x,7" splits into three tokens,
            // and TryParse drops "x" without throwing, giving [5, 7].
            string[] ListaVersiones = strListaVersiones.Split(',');

            List<int> lista_int = new List<int>();

            foreach (string str in ListaVersiones)
            {
                try
                {
                    int i = 0;
                    if (Int32.TryParse(str, out i))
                    {
                        lista_int.Add(i);
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("No puedo convertir " + str + " a entero " + ex.Message);
                    continue;
                }
            }
            Console.WriteLine("\tya tenemos la lista de versiones pendientes, son " + lista_int.Count + " . procedemos a procesar estas en la programacion");
            if (lista_int.Count == 0)
            {
                Console.WriteLine("Como no hay versiones nuevas que buscar para este IDRegistro, no vamos a revisar el archivo de texto local");
            }
            return lista_int;
        }

        public static List<clsHashColor> get_HuellasVersion(int IDPais, int IDVersion, string strDirHuellasVersiones)
        {
            // Returns an empty list when the file is missing, unreadable or unparseable. IO errors
            // are logged and any other exception is ignored.
            List<clsHashColor> l = new List<clsHashColor>();
            
            try
            {
                // Version files are stored per country, as
                // strDirHuellasVersiones/IDPais/IDVersion_all8.txt.
                string ArchivoLocal = Path.Combine(strDirHuellasVersiones,IDPais.ToString(), IDVersion + "_all8.txt");

                if (File.Exists(ArchivoLocal))
                {
                    string contenido = File.ReadAllText(ArchivoLocal);
                    l = clsHashColorOperations.GetListFromCSV(contenido) ?? l;
                }
            }

            catch (IOException IOex)
            {
                Console.WriteLine("No puedo leer las huellas de la version {0} por {1}", IDVersion, IOex.Message);
            }
            catch (Exception)
            {
            }
            return l;
        }
    }
}
