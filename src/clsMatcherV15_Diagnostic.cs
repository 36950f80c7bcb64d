/*
 * Finds where a version's fingerprints appear inside a recording's fingerprints and scores each
 * airing found. SetHuellasVersion has to run before get_Monitoreo, because get_Monitoreo reads
 * lstV and the anchor frames that SetHuellasVersion sets; SetHuellasProgramacion supplies the
 * recording fingerprints that are searched. For each anchor, get_Monitoreo runs a whole-frame
 * pass: one version fingerprint is compared with every recording fingerprint, the strongest
 * candidates are evaluated frame by frame over the version's length, and overlapping hits are
 * thinned. Each surviving hit is re-scored on quadrants 2, 3, 4, 6 and 7. All records are then
 * grouped, reduced to one per start, deduplicated by distance and given a per-second score, and
 * the intermediate lists stay readable in AnalisisInicial, AnalisisMedio and AnalisisFinal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace libsarvmono
{
    /// <summary>
    /// State is filled in order: constructor, then the two setters, then get_Monitoreo.
    /// get_Monitoreo writes AnalisisInicial, AnalisisMedio, AnalisisFinal and lstMonitoreo as side
    /// results besides its return value, except when lstV is empty.
    /// </summary>
    public class clsMatcherV15_Diagnostic
    {
        //Inicializacion de listas de trabajo
        List<int> lstCuadrantes = new List<int>();
        /// <summary>
        /// Fingerprints of the recording being searched. The code filters them on ID to pick a
        /// quadrant and reads IDFrame and the Red, Green and Blue values.
        /// </summary>
        List<clsHashColor> lstP = null;
        /// <summary>
        /// Fingerprints of the version being looked for, with the same layout as lstP; their count
        /// also sets Duracion.
        /// </summary>
        List<clsHashColor> lstV = null;
        /// <summary>
        /// Every record gathered by get_Monitoreo before grouping: whole-frame hits and quadrant
        /// re-scores, or the single placeholder. It is the same list object the grouping reads, not
        /// a copy.
        /// </summary>
        public List<clsMonitoreo> AnalisisInicial;
        /// <summary>
        /// One clsItemI per group of anchor frame and IDFrame, in ascending order of average
        /// similarity.
        /// </summary>
        public List<clsItemI> AnalisisMedio;
        /// <summary>
        /// One record per distinct start, before distance deduplication. The records are shared
        /// with the final list, so Similitud2 is set on those that survive deduplication.
        /// </summary>
        public List<clsMonitoreo> AnalisisFinal;


        //Umbrales de Busqueda
        double SimilitudI = 80;
        /// <summary>
        /// Threshold a frame-by-frame average must pass to count as a hit in the whole-frame pass;
        /// the same value serves as the per-frame verdict threshold there and as the cut for the
        /// per-second count behind Similitud2.
        /// </summary>
        double SimilitudG = 80;
        /// <summary>
        /// Verdict threshold handed to the quadrant re-scoring; quadrant records are kept whatever
        /// their similarity.
        /// </summary>
        double SimilitudP = 75;
        /// <summary>
        /// Recording ID. In the whole-frame pass, 0 makes timestamps count from the current time
        /// instead of the recording's start.
        /// </summary>
        ulong IDRegistro;
        int IDVersion;
        /// <summary>
        /// Version length in seconds, set by SetHuellasVersion; it chooses the anchor frames and
        /// sets the deduplication window of Duracion*30 frames.
        /// </summary>
        int Duracion = 0;
        /// <summary>
        /// Three version frame positions used as anchors. The field is null until SetHuellasVersion
        /// runs, and that call always sets it, because its three ranges cover every integer.
        /// </summary>
        List<int> lstFramesIniciales = null;
        /// <summary>
        /// Recording metadata loaded once in the constructor; only the placeholder record reads it,
        /// while the other stamping paths load the recording again.
        /// </summary>
        clsGrabacion g;

        /// <summary>
        /// Quadrant ID used for the whole-frame pass.
        /// </summary>
        int CuadranteBase = 0;
        /// <summary>
        /// Final result of the last get_Monitoreo call, kept after it returns.
        /// </summary>
        public List<clsMonitoreo> lstMonitoreo;

        public clsMatcherV15_Diagnostic(ulong _IDRegistro, double _SimilitudI, double _SimilitudG, double _SimilitudP)
        {


            // The threshold parameters replace the field defaults of 80, 80 and 75.
            IDRegistro = _IDRegistro;
            SimilitudI = _SimilitudI;
            SimilitudG = _SimilitudG;
            SimilitudP = _SimilitudP;


            lstCuadrantes = new List<int>();

            // Quadrant IDs re-scored for each whole-frame hit, in this order; their records are
            // appended in the same order.
            lstCuadrantes.Add(2);
            lstCuadrantes.Add(3);
            lstCuadrantes.Add(4);
            lstCuadrantes.Add(6);
            lstCuadrantes.Add(7);

            // Lookup by recording ID; the result feeds only the placeholder in get_Monitoreo.
            g = clsGrabacion.GetFromIDRegistro(IDRegistro);
        }
        public void SetHuellasProgramacion(List<clsHashColor> _lstP)
        {

            // Stored by reference, so later changes to the caller's list are seen by the next
            // search.
            lstP = _lstP;
        }
        public void SetHuellasVersion(int _IDVersion, List<clsHashColor> _lstV)
        {

            IDVersion = _IDVersion;
            lstV = _lstV;
            // The formula treats the list as one entry per quadrant per frame, so dividing by the
            // distinct IDs gives a frame count.
            int CantidadCuadrantes = lstV.Select(o => o.ID).Distinct().Count();
            if (lstV.Count == 0)
            {
                // An empty version gets 30 seconds, which selects anchors 30, 45 and 60, although
                // get_Monitoreo then returns an empty list.
                Duracion = 30;
            }
            else
            {
                // Integer division runs first, then division by 29.970 fps, then rounding up.
                // Example: 4500 fingerprints over 5 distinct IDs gives 900 frames, 900 / 29.970 =
                // 30.03, so Duracion is 31. The Count == 0 branch above keeps CantidadCuadrantes
                // from being zero here.
                Duracion = Convert.ToInt32(Math.Ceiling(lstV.Count / CantidadCuadrantes / 29.970));
            }
            // Example: Duracion 31 gives anchors 30, 45 and 60; Duracion 10 gives 15, 25 and 35;
            // Duracion 3 gives 5, 15 and 60.
            if (Duracion >= 15)// comerciales de 15 segundos en adelante Busca frames  a los 30,45,60 frames
            {
                lstFramesIniciales = new List<int>();
                lstFramesIniciales.Add(30);
                lstFramesIniciales.Add(45);
                lstFramesIniciales.Add(60);
            }
            if (Duracion >= 5 & Duracion < 15) // comerciales menores a 15 segundos Busca frames  a los 15,25,35 frames
            {
                lstFramesIniciales = new List<int>();
                lstFramesIniciales.Add(15);
                lstFramesIniciales.Add(25);
                lstFramesIniciales.Add(35);
            }
            if (Duracion < 5)  // comerciales "cortos" o promos Busca frames   a los 5,15,60  frames
            {
                lstFramesIniciales = new List<int>();
                lstFramesIniciales.Add(5);
                lstFramesIniciales.Add(15);
                lstFramesIniciales.Add(60);
            }
        }

        /// <summary>
        /// Requires SetHuellasVersion first, because lstV and lstFramesIniciales are read without
        /// null checks.
        /// </summary>
        public List<clsMonitoreo> get_Monitoreo()
        {

            //Analisis Inicial
            //Preprocesamiento
            List<clsMonitoreo> ListaFinal = new List<clsMonitoreo>();

            // With no version fingerprints nothing is searched, and the Analisis fields and
            // lstMonitoreo keep their earlier values.
            if (lstV.Count == 0)
            {
                return ListaFinal;
            }

            // Each anchor is a separate search, so one airing can be found once per anchor; the
            // grouping below merges those hits, because IDFrame minus the anchor gives the same
            // start.
            foreach (int FrameAMuestrear in lstFramesIniciales)
            {
                Stopwatch cwt = new Stopwatch();
                cwt.Start();
                List<clsMonitoreo> Monitoreo = ProcesarMonitoreoTotal(CuadranteBase, SimilitudI, SimilitudG, IDRegistro, IDVersion, FrameAMuestrear);
                Console.WriteLine("Monitoreo Total para Frame {0} en  :{1} ", FrameAMuestrear, cwt.ElapsedMilliseconds);
                // The records come back with IDFrame, scores, AnalisisSegundos and recording
                // metadata already set; this loop adds the start, the anchor and the length.
                foreach (clsMonitoreo m in Monitoreo)
                {
                    // The start of the airing in the recording is the matched frame minus the
                    // anchor offset. An airing that started before the recording starts at 0.
                    m.IDentificador = Convert.ToUInt64(Math.Max(0, m.IDFrame - FrameAMuestrear));//Este es el inicio
                    m.FrameVI = FrameAMuestrear;//El inicio de la version
                    m.Duracion = Duracion;
                    ListaFinal.Add(m);
                    // Each quadrant is evaluated only at this hit's IDFrame and anchor, so its
                    // records share the hit's IDFrame, FrameVI and start.
                    foreach (int Cuadrante in lstCuadrantes)
                    {
                        List<clsMonitoreo> ListaCuadrante = ProcesarMonitoreoParcial(Cuadrante, SimilitudP, IDRegistro, IDVersion, FrameAMuestrear, m);
                        foreach (clsMonitoreo mp in ListaCuadrante)
                        {
                            ListaFinal.Add(mp);
                        }
                    }
                }
            }
            // When nothing was found, one placeholder with Cuadrante -1 and zero scores is added,
            // so the grouping below still has a record carrying the recording's channel, country
            // and start time.
            if (ListaFinal.Count == 0)
            {
                clsMonitoreo m = new clsMonitoreo();
                m.AnalisisSegundos = string.Empty;
                m.Duracion = Duracion;
                m.Cuadrante = -1;
                m.IDRegistro = IDRegistro;
                m.IDVersion = IDVersion;
                m.Similitud = 0;
                m.Red = 0;
                m.Blue = 0;
                m.Green = 0;
                m.IDCanal = g.Canal;
                m.IDPais = g.IDPais;
                m.FechaHora = g.HoraInicio;
                ListaFinal.Add(m);
            }



            //procesamiento
            AnalisisInicial = ListaFinal;
            //postprocesamiento

            List<clsItemI> lstItemI = new List<clsItemI>();

            // Groups are keyed by anchor (FrameVI) and IDFrame, so a whole-frame hit and its
            // quadrant re-scores at the same anchor fall into one group.
            List<int> frames_vi = ListaFinal.Select(o => o.FrameVI).Distinct().ToList();
            List<int> ids = ListaFinal.Select(o => o.IDFrame).Distinct().ToList();


            foreach (int frame_iv in frames_vi)
            {
                foreach (int IDFrame in ids)
                {
                    // ListaFinal is rescanned for every pair, so the cost grows with anchors times
                    // distinct IDFrames times records.
                    List<clsMonitoreo> lstFrame = ListaFinal.Where(o => o.FrameVI == frame_iv & o.IDFrame == IDFrame).ToList();
                    if (lstFrame.Count > 0)
                    {
                        clsItemI oItemI = new clsItemI();
                        oItemI.Item1 = IDFrame;
                        // Item2 counts the group's records above a fixed 75, not SimilitudP.
                        // Example: a whole-frame 90 with quadrants at 80, 70, 78, 60 and 85 gives
                        // 4.
                        oItemI.Item2 = lstFrame.Where(o => o.Similitud > 75.00).Count();
                        oItemI.Item3 = lstFrame.Average(o => o.Similitud);
                        oItemI.Item4 = lstFrame.Average(o => o.Red);
                        oItemI.Item5 = lstFrame.Average(o => o.Blue);
                        oItemI.Item6 = lstFrame.Average(o => o.Green);
                        // Item7 holds the start frame narrowed to int; all records in a group
                        // share it, since the start is IDFrame minus the anchor.
                        oItemI.Item7 = Convert.ToInt32(lstFrame[0].IDentificador);
                        lstItemI.Add(oItemI);
                    }
                }
            }


            //Creacion de datos medios
            AnalisisMedio = lstItemI.OrderBy(o => o.Item3).ToList();

            // Distinct starts; each one becomes at most one record below.
            List<int> lstIFrames = lstItemI.Select(o => o.Item7).Distinct().ToList();


            // Escoger el cuadrante de mayor prioridad
            List<clsMonitoreo> listaitms = new List<clsMonitoreo>();

            foreach (int ID in lstIFrames)
            {
                // Descending order puts the entry with the highest average similarity at index 0,
                // and that entry supplies the scores.
                List<clsItemI> items1 = lstItemI.Where(o => o.Item7 == ID).OrderByDescending(o => o.Item3).ToList();
                if (items1.Count == 0) { continue; }
                clsItemI dato = items1[0];
                // The copied metadata comes from the first ListaFinal record with this start,
                // which can belong to a different anchor than the group chosen for the scores.
                List<clsMonitoreo> listamo = ListaFinal.Where(o => o.IDentificador == Convert.ToUInt64(dato.Item7)).ToList();
                if (listamo.Count == 0) { continue; }
                clsMonitoreo oMonitoreo = listamo[0];
                clsMonitoreo nuevo = new clsMonitoreo();
                nuevo.AnalisisSegundos = oMonitoreo.AnalisisSegundos;
                nuevo.Duracion = oMonitoreo.Duracion;
                nuevo.FechaHora = oMonitoreo.FechaHora;
                nuevo.FrameVI = oMonitoreo.FrameVI;
                nuevo.IDCanal = oMonitoreo.IDCanal;
                nuevo.IDentificador = oMonitoreo.IDentificador;
                nuevo.IDFrame = oMonitoreo.IDFrame;
                nuevo.IDPais = oMonitoreo.IDPais;
                nuevo.IDRegistro = oMonitoreo.IDRegistro;
                nuevo.IDVersion = oMonitoreo.IDVersion;
                // Cuadrante here receives the chosen group's count of records above 75, not a
                // quadrant ID; lstF below selects on this count.
                nuevo.Cuadrante = dato.Item2;
                // IDRegistro and IDVersion are set again from the instance fields, replacing the
                // copied values.
                nuevo.IDRegistro = IDRegistro;
                nuevo.IDVersion = IDVersion;
                nuevo.Similitud = dato.Item3;
                nuevo.Red = dato.Item4;
                nuevo.Blue = dato.Item5;
                nuevo.Green = dato.Item6;
                listaitms.Add(nuevo);
            }
            //se asigna el nuevo monitoreo
            AnalisisFinal = new List<clsMonitoreo>();
            // AnalisisFinal is a new list filled before deduplication, so the removals below do
            // not shrink it.
            foreach (clsMonitoreo m in listaitms)
            {
                AnalisisFinal.Add(m);
            }
            //FILTRO DEFINITIVO
            listaitms = get_SimplificadoFromDuplicados(listaitms.OrderBy(o => o.IDentificador).ToList());

            // Deduplication ran on a copy sorted by start, so listaitms now holds only records
            // whose neighbouring starts are at least Duracion*30 frames apart.
            foreach (clsMonitoreo m in listaitms)
            {
                // AnalisisSegundos ends with ';', so Split leaves a trailing empty entry. That
                // entry is skipped and not counted in conteo.
                string[] lst = m.AnalisisSegundos.Split(';');
                // An empty AnalisisSegundos splits into one empty entry, which gives conteo 1,
                // sucesos 0 and Similitud2 0.
                int conteo = Math.Max(1, lst.Length - 1);
                int sucesos = 0;
                foreach (string s in lst)
                {
                    if (s.Length == 0) { continue; }
                    string[] dat = s.Split(':');
                    // Each entry is second:average, with the average already cut to an int; the
                    // test is strict, so 80 does not count at the default threshold.
                    double sim = double.Parse(dat[1]);
                    if (sim > SimilitudG)
                    {
                        sucesos++;
                    }
                }
                // Percentage of per-second entries above SimilitudG. Example: "0:85;1:70;" gives 2
                // seconds and 1 above 80, so 50.
                m.Similitud2 = sucesos * 100.0 / conteo;
                // Rounding to two decimals goes through the current culture's N2 text and back
                // through double.Parse with the same culture.
                m.Similitud2 = double.Parse(m.Similitud2.ToString("N2"));
            }

            lstMonitoreo = listaitms;
            // Logs records whose chosen group had at least five records above 75.
            List<clsMonitoreo> lstF = lstMonitoreo.Where(p => p.Cuadrante > 4).ToList();
            foreach (clsMonitoreo p in lstF)
            {
                Console.WriteLine(p.IDVersion + " , " + p.IDFrame + " , " + p.FechaHora + " , " + p.Cuadrante + " , " + p.Similitud);
            }
            return listaitms;
        }

        #region para el monitoreo total
        /// <summary>
        /// Metodo que busca candidatos en duplas para el cuadrante general
        /// </summary>
        /// <param name="Cuadrante"></param> El cuadrante de referencia. 0 es el generico
        /// <param name="SimilitudI"></param> La similitud inicial
        /// <param name="SimilitudG"></param> La Similitud General
        /// <param name="IDRegistro"></param> EL id de la grabacion
        /// <returns></returns>
        List<clsMonitoreo> ProcesarMonitoreoTotal(int Cuadrante, double SimilitudI, double SimilitudG, ulong IDRegistro, int IDVersion, int FrameInicialV)
        {
            // Collects the step times printed at the end.
            List<double> lstT = new List<double>();
            Stopwatch cronometro = new Stopwatch();
            cronometro.Start();

            if (lstP == null)
            {
                List<clsMonitoreo> lista = get_MonitoreoInterno(lstP, lstV, Cuadrante, FrameInicialV, SimilitudI, SimilitudG, IDRegistro);
                foreach (clsMonitoreo m in lista)
                {
                    m.IDVersion = IDVersion;
                    m.Duracion = Duracion;
                }
                return lista;
            }
            else
            {
                // Both lists are narrowed to one quadrant and sorted by IDFrame. Positions in l2
                // are then the version frame indexes the anchor refers to, and positions in l1 are
                // the keys of get_GrupoALL_U's dictionary.
                List<clsHashColor> l1 = lstP.Where(o => o.ID == Cuadrante).OrderBy(o => o.IDFrame).ToList();
                lstT.Add(cronometro.ElapsedMilliseconds);
                List<clsHashColor> l2 = lstV.Where(o => o.ID == Cuadrante).OrderBy(o => o.IDFrame).ToList();
                lstT.Add(cronometro.ElapsedMilliseconds);

                // If either side has no fingerprints for this quadrant, there is nothing to
                // compare.
                if (l1.Count == 0 | l2.Count == 0) { return new List<clsMonitoreo>(); }
                List<clsMonitoreo> ldo = get_MonitoreoInterno(l1, l2, Cuadrante, FrameInicialV, SimilitudI, SimilitudG, IDRegistro);
                lstT.Add(cronometro.ElapsedMilliseconds);
                // IDVersion and Duracion are stamped here because the static pipeline below
                // receives neither.
                foreach (clsMonitoreo m in ldo)
                {
                    m.IDVersion = IDVersion;
                    m.Duracion = Duracion;
                }

                foreach (double t in lstT)
                {
                    Console.WriteLine("Tiempos : " + t);
                }
                Console.WriteLine("\tMonitoreo Total 2 : " + cronometro.ElapsedMilliseconds);
                return ldo;
            }

        }
        /// <summary>
        /// Metodo que busca candidatos en duplas para el cuadrante general
        /// </summary>
        /// <param name="HuellasP"></param> Las huellas de la programacion
        /// <param name="HuellasV"></param> Las huellas de la version
        /// <param name="SimilitudI"></param> La similitud inicial
        /// <param name="SimilitudG"></param> La Similitud General
        /// <param name="Cuadrante"></param> El cuadrante de referencia. 0 es el generico
        /// <returns></returns>
        static List<clsMonitoreo> get_MonitoreoInterno(List<clsHashColor> HuellasP, List<clsHashColor> HuellasV, int Cuadrante, int FrameInicialVersion, double SimilitudI, double SimilitudG, ulong IDRegistro)
        {
            Stopwatch cronometro = new Stopwatch();
            cronometro.Start();

            List<clsTuple2> Candidatos = get_Candidates_Ampliado(HuellasP, HuellasV, FrameInicialVersion);
            Console.WriteLine("Tiempo Candidatos Ampliado {0}", cronometro.ElapsedMilliseconds);
            cronometro.Restart();
            List<clsTuple2> CandidatosArriba = get_CandidatosArriba(Candidatos, SimilitudI);
            Console.WriteLine("Tiempo Candidatos Arriba {0}", cronometro.ElapsedMilliseconds);
            cronometro.Restart();
            List<int> Iniciales = CandidatosArriba.Select(o => o.Item1).ToList();
            Console.WriteLine("Tiempo Candidatos Arriba Select {0}", cronometro.ElapsedMilliseconds);
            cronometro.Restart();
            // The returned hits are already filtered by SimilitudG, thinned by distance and
            // time-stamped.
            List<clsMonitoreo> ldo = get_MonitoreoByCuadrante_U_Filtrado(HuellasP, HuellasV, FrameInicialVersion, SimilitudI, SimilitudG, Cuadrante, IDRegistro);
            Console.WriteLine("Tiempo get monitoreo cuadrante {0}", cronometro.ElapsedMilliseconds);
            cronometro.Restart();

            return ldo;

        }
        /// <summary>
        /// Metodo para filtrar de un conjunto de candidatos solo los que tienen la similitud por mayor: 80%
        /// </summary>
        /// <param name="Candidatos"></param>
        /// <param name="SimilitudG"></param>
        /// <returns></returns>
        static List<clsTuple2> get_CandidatosArriba(List<clsTuple2> CandidatosAmpliado, double SimilitudI)
        {
            // Item3 is a candidate's whole-frame Similarity score; the test is strict, so a score
            // equal to SimilitudI is dropped.
            List<clsTuple2> CandidatosArriba = CandidatosAmpliado.Where(o => o.Item3 > SimilitudI).ToList();

            // Up to 2000 candidates pass unchanged, with no color test.
            if (CandidatosArriba.Count() <= 2000) { return CandidatosArriba; }

            double similitud = SimilitudI;
            // Example: with SimilitudI 80 and 5000 candidates above it, the next try keeps those
            // above 81 whose red, blue and green scores all exceed 70, then above 82, and so on
            // until at most 2000 remain. The loop also stops once the threshold passes 100, or
            // when a step keeps none; the last non-empty list is then returned and can still hold
            // more than 2000.
            while (CandidatosArriba.Count() > 2000)
            {
                similitud = similitud + 1;
                if (similitud > 100) { break; }
                double similitud_sincambio = similitud;

                List<clsTuple2> lstA = CandidatosAmpliado.Where(o => o.Item3 > similitud_sincambio & o.Item4 > 70 & o.Item5 > 70 & o.Item6 > 70).ToList();
                if (lstA.Count() == 0)
                {
                    break;
                }
                CandidatosArriba = lstA;
            }
            return CandidatosArriba;
        }

        /// <summary>
        /// Esta en el espacio 8400000
        /// 
        /// </summary>
        /// <param name="HuellasP"></param>
        /// <param name="HuellasV"></param>
        /// <returns></returns>
        static List<clsTuple2> get_Candidates_Ampliado(List<clsHashColor> lstP, List<clsHashColor> lstV, int FrameMuestra)
        {
            List<clsTuple2> lst = new List<clsTuple2>();
            try
            {
                // FrameMuestra is a position in lstV, which in the whole-frame pass is the
                // quadrant-filtered, sorted version list; an index past the end throws and is
                // caught below, giving an empty list.
                clsHashColor Muestra = lstV[FrameMuestra];
                double sim = 0;
                double red = 0;
                double blue = 0;
                double green = 0;
                // One candidate is built per recording fingerprint, so on success the result is as
                // long as lstP.
                var cuenta = lstP.Count();
                for (int i = 0; i < cuenta; i++)
                {
                    sim = clsHashColor.Similarity(Muestra, lstP[i]);

                    // Each color score maps the absolute channel difference onto 100 down to 0: a
                    // difference of 51 gives 100 - 20 = 80, and a difference of 255 gives 0.
                    red = 100.00 - Math.Abs(Muestra.Red - lstP[i].Red) * 100.0 / 255.0;
                    blue = 100.00 - Math.Abs(Muestra.Blue - lstP[i].Blue) * 100.0 / 255.0;
                    green = 100.00 - Math.Abs(Muestra.Green - lstP[i].Green) * 100.0 / 255.0;

                    clsTuple2 oPropuesta = new clsTuple2();
                    // Item1 is the recording frame that lines up with the anchor frame, not yet
                    // the airing's start.
                    oPropuesta.Item1 = lstP[i].IDFrame;
                    oPropuesta.Item2 = TimeSpan.FromSeconds(lstP[i].IDFrame / 30);
                    oPropuesta.Item3 = sim;
                    oPropuesta.Item4 = red;
                    oPropuesta.Item5 = blue;
                    oPropuesta.Item6 = green;
                    lst.Add(oPropuesta);
                }
            }
            catch (Exception e)
            {
                // Failures are logged, and the entries built so far are returned.
                Console.WriteLine("Error en el Frame " + FrameMuestra + ": " + e.Message);
            }

            return lst;

        }

        /// <summary>
        /// Obtiene los Monitoreos de un Cuadrante Dado del U
        /// </summary>
        /// <param name="HuellasP"></param>
        /// <param name="HuellasV"></param>
        /// <param name="FrameInicialV"></param>
        /// <param name="SimilitudI"></param>
        /// <param name="SimilitudG"></param>
        /// <param name="Cuadrante"></param>
        /// <param name="IDRegistro"></param>
        /// <returns></returns>
        static List<clsMonitoreo> get_MonitoreoByCuadrante_U_Filtrado(List<clsHashColor> HuellasP, List<clsHashColor> HuellasV, int FrameInicialV, double SimilitudI, double SimilitudG, int Cuadrante, ulong IDRegistro)
        {
            Stopwatch cwt = new Stopwatch();
            cwt.Start();
            // Keeps evaluations whose frame-by-frame average Similarity is strictly above
            // SimilitudG; the color averages play no part in this cut.
            List<clsMonitoreo> listado = get_MonitoreoByCuadrante_U(HuellasP, HuellasV, FrameInicialV, SimilitudI, SimilitudG, Cuadrante).Where(o => o.Similitud > SimilitudG).ToList();
            Console.WriteLine("\t\t\tCuadranteByU {0}", cwt.ElapsedMilliseconds);
            cwt.Restart();
            // The version length used to separate hits is the count of the version list passed in,
            // which in the whole-frame pass is its quadrant-0 frame count.
            int FramesDuracion = HuellasV.Count;
            listado = get_Simplificado(listado, FramesDuracion);
            Console.WriteLine("\t\t\tSimplificado {0}", cwt.ElapsedMilliseconds);
            cwt.Restart();
            // procesar la fecha y hora: es asi de manera recursiva porque las versiones dentro de el vi son de tamaño variable
            if (IDRegistro == 0)
            {
                // Frame numbers become whole seconds by integer division by 30; for example,
                // IDFrame 95 gives 3 seconds.
                foreach (clsMonitoreo m in listado)
                {
                    m.FechaHora = DateTime.Now.AddSeconds(m.IDFrame / 30);
                }
            }
            else
            {
                // Loaded on each call; every hit gets the recording's start plus its offset, along
                // with the channel, country and recording ID.
                clsGrabacion g = clsGrabacion.GetFromIDRegistro(IDRegistro);

                foreach (clsMonitoreo m in listado)
                {
                    TimeSpan ts = TimeSpan.FromSeconds(m.IDFrame / 30);
                    m.FechaHora = g.HoraInicio.AddSeconds(ts.TotalSeconds);
                    m.IDCanal = g.Canal;
                    m.IDPais = g.IDPais;
                    m.IDRegistro = IDRegistro;
                }
            }
            return listado;
        }

        /// <summary>
        /// Scores each surviving candidate frame by frame and turns each non-null tuple into a
        /// record tagged with Cuadrante.
        /// </summary>
        static List<clsMonitoreo> get_MonitoreoByCuadrante_U(List<clsHashColor> HuellasP, List<clsHashColor> HuellasV, int FrameInicialV, double SimilitudI, double SimilitudG, int Cuadrante)
        {
            Stopwatch cwt = new Stopwatch();
            cwt.Start();
            List<clsMonitoreo> Lista = new List<clsMonitoreo>();
            List<clsTuple2> Candidatos = get_Candidates_Ampliado(HuellasP, HuellasV, FrameInicialV);
            Console.WriteLine("\t\t\t\tCandidatos Ampliado {0}", cwt.ElapsedMilliseconds);
            cwt.Restart();
            List<clsTuple2> CandidatosArriba = get_CandidatosArriba(Candidatos, SimilitudI);
            Console.WriteLine("\t\t\t\tCandidatos Arriba {0}", cwt.ElapsedMilliseconds);
            cwt.Restart();
            List<int> Iniciales = CandidatosArriba.Select(o => o.Item1).ToList();
            Console.WriteLine("\t\t\t\tCandidatos Arriba Select {0}", cwt.ElapsedMilliseconds);
            cwt.Restart();
            List<clsTuple3> lstT3 = get_ResultadosPromediosPorIDFrameInicio(Iniciales, SimilitudG, HuellasP, HuellasV, FrameInicialV);
            Console.WriteLine("\t\t\t\tResumen de Todos {0}", cwt.ElapsedMilliseconds);
            cwt.Restart();
            foreach (clsTuple3 t in lstT3)
            {
                // Null marks an evaluation that threw, such as a candidate too close to the end of
                // the recording fingerprints.
                if (t == null) { continue; }
                clsMonitoreo m = new clsMonitoreo();
                m.IDFrame = t.Item1;
                m.Similitud = t.Item2;
                m.AnalisisSegundos = t.Item7;
                m.Red = t.Item3;
                m.Blue = t.Item4;
                m.Green = t.Item5;
                m.Cuadrante = Cuadrante;
                Lista.Add(m);
            }
            return Lista;
        }
        #endregion
        //Desde aqui todos con los datos anteriores
        static List<clsTuple3> get_ResultadosPromediosPorIDFrameInicio(List<int> lstIDsIniciales, double Similitud, List<clsHashColor> lstP, List<clsHashColor> lstV, int FrameInicialVersion)
        {


            // Each initial is a recording IDFrame taken from the candidate list.
            Console.WriteLine("\t\t\t\tiniciales : {0}", lstIDsIniciales.Count);

            Stopwatch cronometro = new Stopwatch();
            cronometro.Start();


            List<clsTuple3> lstResultados = new List<clsTuple3>();
            Stopwatch cronoCalculo = new Stopwatch();


            double todo = 0;
            int cuantosTodo = 0;
            int lstV_Conteo = lstV.Count;
            // Keeps the version from the anchor on, capped at count − 30 frames. Example: 900
            // frames with anchor 30 keeps all 870 remaining; with anchor 15 it keeps 870 of the
            // 885 remaining. Below 30 frames the cap is negative, the slice is empty, and every
            // evaluation returns null.
            List<clsHashColor> lstVCortada = lstV.Skip(FrameInicialVersion).Take(lstV_Conteo - 30).ToList();

            // Keys are list positions from 0, while get_GrupoALL_U reads from IDFrameInicial - 1,
            // so lookups line up when IDFrame values count from 1 in list order.
            Dictionary<int, clsHashColor> dicP = new Dictionary<int, clsHashColor>();
            for (int i = 0; i < lstP.Count; i++)
            {
                dicP.Add(i, lstP[i]);
            }


            foreach (int IDFrameInicial in lstIDsIniciales)
            {
                cronoCalculo.Restart();
                clsTuple3 resultado = get_GroupEvaluation_U(IDFrameInicial, Similitud, dicP, lstP, lstV, FrameInicialVersion, lstVCortada);


                long elapsedX = cronoCalculo.ElapsedMilliseconds;
                // Only evaluations slower than 4 ms are logged and summed into the summary line.
                if (elapsedX > 4)
                {
                    Console.WriteLine("{0}:{1}", IDFrameInicial, elapsedX);
                    todo += elapsedX;
                    cuantosTodo++;
                }
                // Null results are kept; the consumers skip them.
                lstResultados.Add(resultado);
            }

            Console.WriteLine("\t\t\t\tTotal Iniciales {0} las cuales se procesaron en {1} milisegundos. Las mas complicadas fueron {2} y duraron {3}", lstIDsIniciales.Count, cronometro.ElapsedMilliseconds, cuantosTodo, todo);
            return lstResultados;



        }


        /// <summary>
        /// identifica el promedio de un calculo.
        /// </summary>
        /// <param name="IDFrame"></param>
        /// <returns></returns>
        public static clsTuple3 get_GroupEvaluation_U(int IDFrameInicial, double Similitud, Dictionary<int, clsHashColor> dic_huellas_p, List<clsHashColor> lstP, List<clsHashColor> lstV, int FrameInicialVersion, List<clsHashColor> lstVCortada)
        {
            try
            {

                Stopwatch cwt = new Stopwatch();
                cwt.Start();
                // lstVCortada is passed as both the version list and its length, so the comparison
                // runs over the sliced version only.
                List<clsTuple1> lstTodos = get_GrupoALL_U(IDFrameInicial, Similitud, dic_huellas_p, ref lstP, lstP.Count, lstVCortada, lstVCortada.Count, FrameInicialVersion);
                long ElapsedX = cwt.ElapsedMilliseconds;
                if (ElapsedX > 4)
                {
                    Console.WriteLine("\t\t\t\tTodos : {0} --> {1}", cwt.ElapsedMilliseconds, lstTodos.Count);
                }


                // An empty comparison list makes Average throw, and the catch turns that into a
                // null result, as it does for a missing dictionary key.
                double similitud = lstTodos.Average(o => o.Item3);
                double red = lstTodos.Average(o => o.Item4);
                double blue = lstTodos.Average(o => o.Item5);
                double green = lstTodos.Average(o => o.Item6);
                // The verdict needs all four averages strictly above the threshold.
                bool Veredicto = (similitud > Similitud & red > Similitud & blue > Similitud & green > Similitud);

                int cuantos = 0;
                string AnalisisSegundos = string.Empty;
                double Suma = lstTodos[0].Item3;
                long Count = lstTodos.Count;
                // Every 30 frames, one "second:average;" entry is written and the sum is reset.
                // Frame 0 is summed before the loop, and a trailing partial window is not written.
                // Example: 95 frames give entries at i = 30, 60 and 90, so three seconds.
                for (int i = 1; i < Count; i++)
                {
                    if (i % 30 == 0)
                    {
                        // The (int) cast truncates the window average: 2385 over 30 is 79.5 and is
                        // written as 79.
                        AnalisisSegundos += string.Format("{0}:{1};", cuantos, (int)(Suma / 30));
                        cuantos++;
                        Suma = 0;
                    }
                    Suma += lstTodos[i].Item3;
                }


                clsTuple3 oTupla = new clsTuple3();
                oTupla.Item1 = IDFrameInicial;
                oTupla.Item2 = similitud;
                oTupla.Item3 = red;
                oTupla.Item4 = blue;
                oTupla.Item5 = green;
                oTupla.Item6 = Veredicto;
                oTupla.Item7 = AnalisisSegundos;
                return oTupla;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Walks detections sorted by frame. When the pair at i and i+1 is closer than the version
        /// length plus 30 frames, the lower-similarity one is removed and the pass starts over. It
        /// repeats until a pass removes nothing. Lists shorter than 2 are returned unchanged, and
        /// any exception returns the list as it stands.
        /// </summary>
        static List<clsMonitoreo> get_Simplificado(List<clsMonitoreo> lista, int FramesDuracion)
        {
            try
            {
                if (lista.Count < 2) { return lista; }
                List<clsMonitoreo> lstSorted = lista.OrderBy(o => o.IDFrame).ToList();
                long cuenta = lstSorted.Count;
                if (cuenta < 2) { return lstSorted; }

                int Procesamientos = 0;
                // The & in the condition ends the loop right after the first removal.
                for (int i = 0; i < cuenta - 1 & Procesamientos == 0; i++)
                {
                    // Example: FramesDuracion 900 and a next hit at 2000 give 1070; a current hit
                    // at 1500 lies past that, so the two overlap and one is dropped.
                    int DistanciaEsperada = lstSorted[i + 1].IDFrame - FramesDuracion - 30;
                    if (lstSorted[i].IDFrame > DistanciaEsperada)
                    {
                        // se hace la supresion
                        if (lstSorted[i].Similitud > lstSorted[i + 1].Similitud)
                        {
                            // Removal works on the caller's list, while indexes follow the sorted
                            // copy; the pass ends at the first removal.
                            lista.Remove(lstSorted[i + 1]);
                            Procesamientos++;

                        }
                        else
                        {
                            // On equal similarity, the earlier hit is the one removed.
                            lista.Remove(lstSorted[i]);
                            Procesamientos++;
                        }
                    }
                }
                if (Procesamientos > 0)
                {
                    // The recursion depth equals the number of removals.
                    return get_Simplificado(lista, FramesDuracion);
                }
                return lista;
            }
            catch (Exception)
            {
                return lista;
            }
        }

        /// <summary>
        /// Re-scores one quadrant at a whole-frame hit's IDFrame and anchor; the threshold only
        /// feeds the tuple's verdict, so the records keep any similarity.
        /// </summary>
        List<clsMonitoreo> ProcesarMonitoreoParcial(int Cuadrante, double SimilitudG, ulong IDRegistro, int IDVersion, int FrameInicialV, clsMonitoreo Candidato)
        {
            List<clsMonitoreo> lstTodos = new List<clsMonitoreo>();
            List<clsTuple3> lst = VeredictoDeUnFramePropuesto(Cuadrante, SimilitudG, Candidato.IDFrame, FrameInicialV);
            foreach (clsTuple3 t in lst)
            {
                if (t == null) { continue; }
                clsMonitoreo m = new clsMonitoreo();
                m.IDFrame = t.Item1;
                m.Similitud = t.Item2;
                m.AnalisisSegundos = t.Item7;
                m.Red = t.Item3;
                m.Blue = t.Item4;
                m.Green = t.Item5;
                m.Cuadrante = Cuadrante;
                // Uses the same start formula as the whole-frame hit, so quadrant records share
                // its start.
                m.IDentificador = Convert.ToUInt64(Math.Max(0, t.Item1 - FrameInicialV));
                lstTodos.Add(m);
            }

            clsGrabacion g = clsGrabacion.GetFromIDRegistro(IDRegistro);

            foreach (clsMonitoreo m in lstTodos)
            {
                // IDFrame / 30 is integer division, giving whole seconds.
                m.FechaHora = g.HoraInicio.AddSeconds(m.IDFrame / 30);
                m.IDCanal = g.Canal;
                m.IDPais = g.IDPais;
                m.IDRegistro = IDRegistro;
                m.IDVersion = IDVersion;
                m.FrameVI = FrameInicialV;//El inicio de la version
                m.Duracion = Duracion;

            }
            return lstTodos;
        }
        List<clsTuple3> VeredictoDeUnFramePropuesto(int Cuadrante, double SimilitudG, int FramePropuestaP, int FrameInicialV)
        {
            List<clsTuple3> lstRetorno = new List<clsTuple3>();
            // Filtered by quadrant but not re-sorted, so positions follow lstP's order.
            List<clsHashColor> lstPx = lstP.Where(o => o.ID == Cuadrante).ToList();
            List<clsHashColor> lstVx = lstV.Where(o => o.ID == Cuadrante).ToList();
            int cuentaV = lstVx.Count;
            // Same slicing as in get_ResultadosPromediosPorIDFrameInicio, applied to this
            // quadrant's version fingerprints.
            List<clsHashColor> lstVCortada = lstVx.Skip(FrameInicialV).Take(cuentaV - 30).ToList();
            // Lookups in get_GrupoALL_U use this dictionary, built from the quadrant's lstPx.
            Dictionary<int, clsHashColor> dicP = new Dictionary<int, clsHashColor>();
            for (int i = 0; i < lstPx.Count; i++)
            {
                dicP.Add(i, lstPx[i]);
            }

            // A failed evaluation yields a single null entry, which ProcesarMonitoreoParcial
            // skips.
            clsTuple3 oTuple = get_GroupEvaluation_U(FramePropuestaP, SimilitudG, dicP, lstPx, lstVx, FrameInicialV, lstVCortada);

            lstRetorno.Add(oTuple);
            return lstRetorno;
        }
        /// <summary>
        /// Metodo que compara un conjunto de Tres listas con las dos primeras. La versionMandante y la versionEmpresa. La comparacion es por frame de la primera lista
        /// </summary>
        /// <returns></returns>
        static List<clsTuple1> get_GrupoALL_U(int IDFrameInicial, double Similitud, Dictionary<int, clsHashColor> dic_huellas_p, ref List<clsHashColor> lstPOriginal, int cuentaPOriginal, List<clsHashColor> lstV, int cuenta_lista, int FrameInicialVersion)
        {

            List<clsTuple1> lstRetorno = new List<clsTuple1>();
            List<clsHashColor> lstDiccionarioAnteriorResult = new List<clsHashColor>();

            double sim = 0;
            double red = 0;
            double blue = 0;
            double green = 0;
            bool Veredicto = false;
            // Example: IDFrameInicial 100 with 870 version frames reads positions 99 to 968; a
            // position missing from the dictionary throws, and the caller returns null.
            for (int i = 0; i < cuenta_lista; i++)
            {
                lstDiccionarioAnteriorResult.Add(dic_huellas_p[i + IDFrameInicial - 1]);
            }
            cuenta_lista = lstDiccionarioAnteriorResult.Count;
            for (int i = 0; i < cuenta_lista; i++)
            {
                // Pair i couples the i-th version fingerprint with the i-th recording fingerprint
                // from the start position, stepping one position at a time on both sides.
                sim = clsHashColor.Similarity(lstV[i], lstDiccionarioAnteriorResult[i]);
                red = 100.00 - Math.Abs(lstV[i].Red - lstDiccionarioAnteriorResult[i].Red) * 100.0 / 255.0;
                blue = 100.00 - Math.Abs(lstV[i].Blue - lstDiccionarioAnteriorResult[i].Blue) * 100.0 / 255.0;
                green = 100.00 - Math.Abs(lstV[i].Green - lstDiccionarioAnteriorResult[i].Green) * 100.0 / 255.0;
                // The per-frame verdict requires Similarity and all three color scores to be above
                // the threshold.
                Veredicto = (sim > Similitud & red > Similitud & blue > Similitud & green > Similitud);
                clsTuple1 oTupla = new clsTuple1();
                // Item1 and Item2 keep the recording and version IDFrame of each pair.
                oTupla.Item1 = lstDiccionarioAnteriorResult[i].IDFrame;
                oTupla.Item2 = lstV[i].IDFrame;
                oTupla.Item3 = sim;
                oTupla.Item4 = red;
                oTupla.Item5 = blue;
                oTupla.Item6 = green;
                oTupla.Item7 = Veredicto;
                lstRetorno.Add(oTupla);
            }


            return lstRetorno;
        }


        /// <summary>
        /// Two records whose starts lie closer than Duracion*30 frames count as one airing. The
        /// lower-similarity record is removed and the scan restarts, until no pair is that close.
        /// Only neighbours in list order are compared, so the caller sorts by IDentificador.
        /// </summary>
        List<clsMonitoreo> get_SimplificadoFromDuplicados(List<clsMonitoreo> lista)
        {
            int cuenta = lista.Count;
            if (lista.Count > 1)
            {
                for (int i = 1; i < cuenta; i++)
                {
                    // Example: Duracion 30 gives a 900-frame window; starts 1000 and 1500 are 500
                    // apart, so they count as one airing.
                    if (Math.Abs(Convert.ToDouble(lista[i].IDentificador) - Convert.ToDouble(lista[i - 1].IDentificador)) < Duracion * 30)// si la distancia entre los dos es la de la duracion
                    {
                        //Repetido
                        if (lista[i].Similitud > lista[i - 1].Similitud)// El actual es mejor
                        {
                            // On equal similarity the else branch runs, so the later record is the
                            // one removed.
                            lista.Remove(lista[i - 1]);
                            // Each removal restarts the scan from the front, which keeps
                            // neighbours adjacent in the shrunken list; the recursion depth equals
                            // the number of removals.
                            return get_SimplificadoFromDuplicados(lista);
                        }
                        else// es el antiguo menor
                        {
                            lista.Remove(lista[i]);
                            return get_SimplificadoFromDuplicados(lista);
                        }
                    }
                }
            }
            return lista;

        }
    }
}
