/*
 * Finds where a short clip, whose colour fingerprints are in lstV, appears inside a longer stream,
 * whose fingerprints are in lstP. Call SetHuellasVersion and SetHuellasProgramacion before
 * get_Monitoreo, because get_Monitoreo reads lstV, lstP, Duracion and lstFramesIniciales. For each
 * of a few sample positions in the clip, the stream is searched for similar frames in the
 * CuadranteBase quadrant. The whole clip is then scored at each candidate start, and that same
 * start is scored again in each quadrant of lstCuadrantes. Rows are then grouped by the stream
 * frame where the clip would begin, the best group per start is kept, near-duplicate starts are
 * merged, and each result gets a per-second hit rate. Intermediate lists stay readable in
 * AnalisisInicial, AnalisisMedio and AnalisisFinal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace libsarvmono
{
    public class clsMatcherV15
    {
        /// <summary>
        /// Quadrant IDs scored a second time at every start found in CuadranteBase. They are
        /// compared against the ID field of each fingerprint.
        /// </summary>
        private List<int> lstCuadrantes = new List<int>();
        /// <summary>
        /// SimilitudI selects candidate starts from single-frame scores. SimilitudG filters
        /// averaged clip scores and counts per-second entries. SimilitudP is passed to the
        /// second-stage quadrant scoring.
        /// </summary>
        private double SimilitudI = 80;
        private double SimilitudG = 80;
        private double SimilitudP = 75;
        /// <summary>
        /// Filled by get_Monitoreo: every raw row; then the per-group averages sorted ascending;
        /// then the best row per aligned start before near-duplicates are merged.
        /// </summary>
        public List<clsMonitoreo> AnalisisInicial;
        public List<clsItemI> AnalisisMedio;
        public List<clsMonitoreo> AnalisisFinal;
        /// <summary>
        /// Result of the last get_Monitoreo call, after merging and per-second scoring.
        /// </summary>
        public List<clsMonitoreo> lstMonitoreo = new List<clsMonitoreo>();
        /// <summary>
        /// Both lists mix all quadrants, and ID tells them apart. After filtering by quadrant, the
        /// lists are indexed by position.
        /// </summary>
        private List<clsHashColor> lstP;
        private List<clsHashColor> lstV;
        private UInt64 IDRegistro;
        private int IDVersion;
        /// <summary>
        /// Clip length in whole seconds, rounded up. It chooses the sample positions and sets the
        /// merge window in get_SimplificadoFromDuplicados (Duracion * 30 frames).
        /// </summary>
        private int Duracion;
        /// <summary>
        /// Positions in the clip's per-quadrant list used as search samples. SetHuellasVersion sets
        /// them according to Duracion.
        /// </summary>
        private List<int> lstFramesIniciales;
        /// <summary>
        /// Recording looked up once from IDRegistro. Its channel, country and start time fill the
        /// placeholder row when nothing matches.
        /// </summary>
        private clsGrabacion g;

        private int CuadranteBase;
        /// <summary>
        /// The thresholds passed in replace the field initialisers. The recording lookup runs here,
        /// so IDRegistro must resolve when the object is built.
        /// </summary>
        public clsMatcherV15(UInt64 _IDRegistro, double _SimilitudI, double _SimilitudG, double _SimilitudP)
        {
            IDRegistro = _IDRegistro;
            SimilitudI = _SimilitudI;
            SimilitudG = _SimilitudG;
            SimilitudP = _SimilitudP;
            lstCuadrantes = new List<int>();
            lstCuadrantes.Add(2);
            lstCuadrantes.Add(3);
            lstCuadrantes.Add(4);
            lstCuadrantes.Add(6);
            lstCuadrantes.Add(7);
            g = clsGrabacion.GetFromIDRegistro(IDRegistro);
        }

        /// <summary>
        /// Must be called before get_Monitoreo, which searches this list in every quadrant.
        /// </summary>
        public void SetHuellasProgramacion(List<clsHashColor> _lstP)
        {
            lstP = _lstP;
        }

        /// <summary>
        /// Must be called before get_Monitoreo, because it fixes Duracion and lstFramesIniciales,
        /// which the search reads.
        /// </summary>
        public void SetHuellasVersion(int _IDVersion, List<clsHashColor> _lstV)
        {
            IDVersion = _IDVersion;
            lstV = _lstV;

            // Counts the distinct quadrant IDs in the version. Dividing the entry count by it gives
            // frames per quadrant.
            int CantidadCuadrantes = lstV.Select(o => o.ID).Distinct().Count();
            // An empty clip gets 30 seconds, so lstFramesIniciales is still set. get_Monitoreo
            // then returns an empty list before using it.
            if (lstV.Count == 0)
            {
                Duracion = 30;
            }
            else
            {
                // lstV.Count / CantidadCuadrantes is integer division, done before the division by 29.97.
                // Example: 4500 entries over 5 quadrants gives 900 frames, 900 / 29.97 = 30.03,
                // and Ceiling makes it 31 seconds.
                Duracion = (int)Math.Ceiling(lstV.Count / CantidadCuadrantes / 29.97);
            }

            // The three ranges cover every Duracion, so exactly one branch runs. Example: Duracion
            // 10 falls in the middle range and samples positions 15, 25 and 35.
            if (Duracion >= 15)
            {
                lstFramesIniciales = new List<int>();
                lstFramesIniciales.Add(30);
                lstFramesIniciales.Add(45);
                lstFramesIniciales.Add(60);
            }
            if (Duracion >= 5 & Duracion < 15)
            {
                lstFramesIniciales = new List<int>();
                lstFramesIniciales.Add(15);
                lstFramesIniciales.Add(25);
                lstFramesIniciales.Add(35);
            }
            if (Duracion < 5)
            {
                lstFramesIniciales = new List<int>();
                lstFramesIniciales.Add(5);
                lstFramesIniciales.Add(15);
                lstFramesIniciales.Add(60);
            }
        }

        /// <summary>
        /// Runs both search stages, groups the rows by aligned start, keeps the best group for each
        /// start, merges starts closer than Duracion, and fills Similitud2 with the share of
        /// seconds above SimilitudG.
        /// </summary>
        public List<clsMonitoreo> get_Monitoreo()
        {
            List<clsMonitoreo> lst = new List<clsMonitoreo>();
            if (lstV.Count == 0)
            {
                return lst;
            }
            // Each sample position runs its own search. Hits that agree land on the same
            // IDentificador and are combined later.
            foreach (int Frame_iv in lstFramesIniciales)
            {
                // These rows already have Similitud above SimilitudG and have been merged within
                // the clip's length in frames by get_Simplificado.
                List<clsMonitoreo> lstIniciales = ProcesarMonitoreoTotal(CuadranteBase, SimilitudI, SimilitudG, IDRegistro, IDVersion, Frame_iv);
                foreach (clsMonitoreo o in lstIniciales)
                {
                    // Programme frame minus version sample frame: the programme frame where the
                    // spot's start would line up. Hits from different sample frames that agree
                    // share this value. A spot that started before the recording lines up at 0.
                    o.IDentificador = Convert.ToUInt64(Math.Max(0, o.IDFrame - Frame_iv));
                    o.FrameVI = Frame_iv;
                    o.Duracion = Duracion;
                    lst.Add(o);

                    // The clip is scored in each other quadrant at the same stream frame. These
                    // rows are not filtered by similarity, so weak quadrants still reach the
                    // grouping below.
                    foreach (int Cuadrante in lstCuadrantes)
                    {
                        List<clsMonitoreo> lst2 = ProcesarMonitoreoParcial(Cuadrante, SimilitudP, IDRegistro, IDVersion, Frame_iv, o);
                        foreach (clsMonitoreo p in lst2)
                        {
                            lst.Add(p);
                        }
                    }
                }
            }
            // With no hits at all, one placeholder row with Cuadrante -1 and similarity 0 carries
            // the recording's start time. The returned list is therefore not empty once lstV has
            // entries.
            if (lst.Count == 0)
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
                lst.Add(m);
            }
            AnalisisInicial = lst;

            List<clsItemI> lstInicial2 = new List<clsItemI>();
            // A group is one sample position plus one stream frame: a base-quadrant hit together
            // with the rows scored for it in the other quadrants.
            List<int> lstFrames = (lst.Select(o => o.FrameVI)).Distinct().ToList();
            List<int> lstFrameIDs = (lst.Select(o => o.IDFrame)).Distinct().ToList();
            foreach (int frame_iv in lstFrames)
            {
                foreach (int IDFrame in lstFrameIDs)
                {
                    List<clsMonitoreo> lst3 = lst.Where(o => (o.FrameVI == frame_iv & o.IDFrame == IDFrame)).ToList();
                    if (lst3.Count > 0)
                    {
                        clsItemI item = new clsItemI();
                        item.Item1 = IDFrame;
                        // This counts rows above a fixed 75, whatever the thresholds are. Example:
                        // the base row plus five quadrant rows, four of which score over 75, gives
                        // 4.
                        item.Item2 = lst3.Where(o => (o.Similitud > 75)).Count();
                        item.Item3 = lst3.Average(o => o.Similitud);
                        item.Item4 = lst3.Average(o => o.Red);
                        item.Item5 = lst3.Average(o => o.Blue);
                        item.Item6 = lst3.Average(o => o.Green);
                        // Every row in a group has the same IDentificador, because the partial
                        // rows use the base row's frame and sample position, so reading it from
                        // the first row is enough.
                        item.Item7 = Convert.ToInt32(lst3[0].IDentificador);
                        lstInicial2.Add(item);
                    }
                }
            }
            // This sorted copy is only exposed. The loop below works on lstInicial2 in insertion
            // order.
            AnalisisMedio = lstInicial2.OrderBy(o => o.Item3).ToList();
            List<int> lstIDInicialCounts = lstInicial2.Select(o => o.Item7).Distinct().ToList();
            List<clsMonitoreo> lstfinal = new List<clsMonitoreo>();

            foreach (int ID in lstIDInicialCounts)
            {
                // Descending order by average similarity, so dato is the best-scoring group for
                // this aligned start.
                List<clsItemI> listaitems = lstInicial2.Where(o => (o.Item7 == ID)).OrderByDescending(o => o.Item3).ToList();
                if (listaitems.Count == 0)
                {
                    continue;
                }
                clsItemI dato = listaitems[0];
                // This picks the first row in lst with this start, which may come from another
                // sample position than dato. Its IDFrame, FrameVI and AnalisisSegundos are copied,
                // while the scores come from dato.
                List<clsMonitoreo> lsted = lst.Where(o => (o.IDentificador == Convert.ToUInt64(dato.Item7))).ToList();
                if (lsted.Count == 0)
                {
                    continue;
                }
                clsMonitoreo m = lsted[0];

                clsMonitoreo m2 = new clsMonitoreo();
                m2.AnalisisSegundos = m.AnalisisSegundos;
                m2.Duracion = m.Duracion;
                m2.FechaHora = m.FechaHora;
                m2.FrameVI = m.FrameVI;
                m2.IDCanal = m.IDCanal;
                m2.IDentificador = m.IDentificador;
                m2.IDFrame = m.IDFrame;
                m2.IDPais = m.IDPais;
                m2.IDRegistro = m.IDRegistro;
                m2.IDVersion = m.IDVersion;

                // From here on, Cuadrante holds the count of rows above 75 from dato.Item2, not a
                // quadrant ID.
                m2.Cuadrante = dato.Item2;
                m2.IDRegistro = IDRegistro;
                m2.IDVersion = IDVersion;
                m2.Similitud = dato.Item3;
                m2.Red = dato.Item4;
                m2.Blue = dato.Item5;
                m2.Green = dato.Item6;
                lstfinal.Add(m2);
            }
            // AnalisisFinal gets its own list, so the merge below, which removes from a sorted
            // copy, leaves it whole.
            AnalisisFinal = new List<clsMonitoreo>();
            foreach (clsMonitoreo o in lstfinal)
            {
                this.AnalisisFinal.Add(o);
            }

            // get_SimplificadoFromDuplicados only compares neighbours, so the list is sorted by
            // IDentificador first.
            lstfinal = get_SimplificadoFromDuplicados(lstfinal.OrderBy(o => o.IDentificador).ToList());

            foreach (clsMonitoreo p in lstfinal)
            {
                // AnalisisSegundos ends with ';', so Split yields an empty last element. That
                // element is skipped and not counted in segundos. Example: "0:90;1:70;" gives 2
                // seconds; with SimilitudG 80 the result is 1 * 100 / 2 = 50.
                string[] arr = p.AnalisisSegundos.Split(';');
                // The placeholder's empty AnalisisSegundos splits into one empty element: segundos
                // becomes Max(1, 0) = 1, sucesos stays 0, and Similitud2 is 0.
                int segundos = Math.Max(1, arr.Length - 1);
                int sucesos = 0;
                foreach (string linea in arr)
                {
                    if (linea.Length == 0)
                    {
                        continue;
                    }
                    string[] datos = linea.Split(':');
                    double sim = double.Parse(datos[1]);
                    if (sim > this.SimilitudG)
                    {
                        sucesos++;
                    }
                }
                p.Similitud2 = (sucesos * 100d) / segundos;
                // Rounds to two decimals by formatting and parsing in the current culture. Both
                // steps use the same culture, so they agree.
                p.Similitud2 = double.Parse(p.Similitud2.ToString("N2"));


            }



            lstMonitoreo = lstfinal;
            // Rows whose group had more than four rows above 75 are written to the console.
            List<clsMonitoreo> lstpruebas = lstMonitoreo.Where(p => p.Cuadrante > 4).ToList();
            foreach (clsMonitoreo m in lstpruebas)
            {
                Console.WriteLine(m.IDVersion + " , " + m.IDFrame + " , " + m.FechaHora + " , " + m.Cuadrante + " , " + m.Similitud);
            }
            return lstfinal;
        }
        /// <summary>
        /// Filters both lists to one quadrant. Only the stream side is read at positions taken from
        /// IDFrame values, and the OrderBy on IDFrame keeps each position in frame order. If either
        /// side has no entries in this quadrant, the result is empty.
        /// </summary>
        private List<clsMonitoreo> ProcesarMonitoreoTotal(int Cuadrante, double SimilitudI, double SimilitudG, UInt64 IDRegistro, int IDVersion, int FrameInicialV)
        {
            if (lstP == null)
            {
                List<clsMonitoreo> lst = get_MonitoreoInterno(lstP, lstV, Cuadrante, FrameInicialV, SimilitudI, SimilitudG, IDRegistro);
                foreach (clsMonitoreo m in lst)
                {
                    m.IDVersion = IDVersion;
                    m.Duracion = this.Duracion;
                }
                return lst;
            }
            List<clsHashColor> prog = lstP.Where(o => o.ID == Cuadrante).OrderBy(o => o.IDFrame).ToList();
            List<clsHashColor> ver = lstV.Where(o => o.ID == Cuadrante).OrderBy(o => o.IDFrame).ToList();
            if (prog.Count == 0 | ver.Count == 0)
            {
                return new List<clsMonitoreo>();
            }
            List<clsMonitoreo> lstmon = get_MonitoreoInterno(prog, ver, Cuadrante, FrameInicialV, SimilitudI, SimilitudG, IDRegistro);
            foreach (clsMonitoreo m in lstmon)
            {
                m.IDVersion = IDVersion;
                m.Duracion = this.Duracion;
            }
            return lstmon;
        }

        /// <summary>
        /// The returned rows come from get_MonitoreoByCuadrante_U_Filtrado, which runs the
        /// candidate search and scoring itself.
        /// </summary>
        private static List<clsMonitoreo> get_MonitoreoInterno(List<clsHashColor> HuellasP, List<clsHashColor> HuellasV, int Cuadrante, int FrameInicialVersion, double SimilitudI, double SimilitudG, UInt64 IDRegistro)
        {
            List<int> cndinicio;

            List<clsTuple2> CandidatosAmpliado = get_Candidates_Ampliado(HuellasP, HuellasV, FrameInicialVersion);
            List<clsTuple2> CandidatosArriba = get_CandidatosArriba(CandidatosAmpliado, SimilitudI);
            cndinicio = CandidatosArriba.Select(o => o.Item1).ToList();

            List<clsMonitoreo> lstmon = get_MonitoreoByCuadrante_U_Filtrado(HuellasP, HuellasV, FrameInicialVersion, SimilitudI, SimilitudG, Cuadrante, IDRegistro);
            return lstmon;

        }

        /// <summary>
        /// Keeps candidates whose exact score beats SimilitudI. If more than 2000 remain, the
        /// threshold rises one point at a time and each channel score must also exceed 70, until
        /// 2000 or fewer remain. Example: SimilitudI 80 with 5000 hits tries 81, then 82, and so
        /// on.
        /// </summary>
        private static List<clsTuple2> get_CandidatosArriba(List<clsTuple2> CandidatosAmpliado, double SimilitudI)
        {
            List<clsTuple2> lst = CandidatosAmpliado.Where(o => o.Item3 > SimilitudI).ToList();
            if (lst.Count() <= 2000)
            {
                return lst;
            }


            double similitud = SimilitudI;
            while (lst.Count() > 2000)
            {
                similitud++;
                // Stops once the threshold passes 100, even if more than 2000 candidates remain.
                if (similitud > 100)
                {
                    break;
                }
                double similitud_sincambio = similitud;
                List<clsTuple2> lstAux = CandidatosAmpliado.Where(o => (o.Item3 > similitud_sincambio & o.Item4 > 70 & o.Item5 > 70 & o.Item6 > 70)).ToList();
                // If a stricter step would leave nothing, the last non-empty list is kept, even
                // when it has more than 2000 entries.
                if (lstAux.Count() == 0)
                {
                    break;
                }
                lst = lstAux;
            }
            return lst;
        }

        /// <summary>
        /// Scores one clip sample against every stream frame. Item1 is the stream IDFrame, Item3
        /// the exact score, and Item4 to Item6 the red, blue and green closeness on a 0 to 100
        /// scale.
        /// </summary>
        private static List<clsTuple2> get_Candidates_Ampliado(List<clsHashColor> lstP, List<clsHashColor> lstV, int FrameMuestra)
        {
            List<clsTuple2> Resultados = new List<clsTuple2>();
            try
            {
                // FrameMuestra is a position in the clip list. If that position is out of range,
                // the catch below prints the error and returns an empty list, so this sample gives
                // no candidates.
                clsHashColor Muestra = lstV[FrameMuestra];

                double Exacta = 0;
                double red = 0;
                double blue = 0;
                double green = 0;


                Int64 cant = lstP.Count();
                for (int i = 0; i < cant; i++)
                {
                    Exacta = clsHashColor.Similarity(Muestra, lstP[i]);
                    // Example: red 200 against 149 differs by 51, which is 20 percent of 255,
                    // giving a red score of 80.
                    red = 100 - (Math.Abs(Muestra.Red - lstP[i].Red) * 100d) / 255d;
                    blue = 100 - (Math.Abs(Muestra.Blue - lstP[i].Blue) * 100d) / 255d;
                    green = 100 - (Math.Abs(Muestra.Green - lstP[i].Green) * 100d) / 255d;
                    clsTuple2 t = new clsTuple2();
                    t.Item1 = lstP[i].IDFrame;
                    // Integer division by 30 gives whole seconds. Example: frame 95 gives 3
                    // seconds.
                    t.Item2 = TimeSpan.FromSeconds(lstP[i].IDFrame / 30);
                    t.Item3 = Exacta;
                    t.Item4 = red;
                    t.Item5 = blue;
                    t.Item6 = green;
                    Resultados.Add(t);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error en el Frame " + FrameMuestra + ": " + ex.Message);

            }
            return Resultados;
        }


        /// <summary>
        /// Drops rows at or below SimilitudG, merges hits closer than the clip's length, and stamps
        /// each row with a time and recording data.
        /// </summary>
        private static List<clsMonitoreo> get_MonitoreoByCuadrante_U_Filtrado(List<clsHashColor> HuellasP, List<clsHashColor> HuellasV, int FrameInicialV, double SimilitudI, double SimilitudG, int Cuadrante, UInt64 IDRegistro)
        {
            List<clsMonitoreo> lstmon = get_MonitoreoByCuadrante_U(HuellasP, HuellasV, FrameInicialV, SimilitudI, SimilitudG, Cuadrante).Where(o => o.Similitud > SimilitudG).ToList();
            int CantV = HuellasV.Count;

            // The number of clip fingerprints in this quadrant is used as the clip's length in
            // frames for merging.
            lstmon = get_Simplificado(lstmon, CantV);


            // With IDRegistro 0 there is no recording to read, so times are counted from the
            // current clock.
            if (IDRegistro == 0)
            {
                foreach (clsMonitoreo item in lstmon)
                {
                    item.FechaHora = DateTime.Now.AddSeconds(item.IDFrame / 30);
                }
            }
            else
            {
                clsGrabacion g = clsGrabacion.GetFromIDRegistro(IDRegistro);
                foreach (clsMonitoreo item in lstmon)
                {
                    // Frames become whole seconds through integer division, so frames 90 to 119
                    // all map to 3 seconds after the recording start.
                    TimeSpan tsFrameProgramacion = TimeSpan.FromSeconds(item.IDFrame / 30);
                    item.FechaHora = g.HoraInicio.AddSeconds(tsFrameProgramacion.TotalSeconds);
                    item.IDCanal = g.Canal;
                    item.IDPais = g.IDPais;
                    item.IDRegistro = IDRegistro;
                }

            }

            return lstmon;

        }

        /// <summary>
        /// Chooses candidate starts from one clip sample, scores the whole clip at each start, and
        /// turns every successful score into a row for this quadrant.
        /// </summary>
        private static List<clsMonitoreo> get_MonitoreoByCuadrante_U(List<clsHashColor> HuellasP, List<clsHashColor> HuellasV, int FrameInicialV, double SimilitudI, double SimilitudG, int Cuadrante)
        {
            List<clsMonitoreo> lst = new List<clsMonitoreo>();

            List<clsTuple2> CandidatosAmpliado = get_Candidates_Ampliado(HuellasP, HuellasV, FrameInicialV);
            List<clsTuple2> CandidatosArriba = get_CandidatosArriba(CandidatosAmpliado, SimilitudI);
            List<int> cndinicio = CandidatosArriba.Select(o => o.Item1).ToList();
            List<clsTuple3> lst3 = get_ResultadosPromediosPorIDFrameInicio(cndinicio, SimilitudG, HuellasP, HuellasV, FrameInicialV);

            foreach (clsTuple3 item in lst3)
            {
                // A null entry means the scoring failed for that start, for example when the clip
                // would run past the end of the stream.
                if (item == null)
                {
                    continue;
                }
                clsMonitoreo m = new clsMonitoreo();
                m.IDFrame = item.Item1;
                m.Similitud = item.Item2;
                m.AnalisisSegundos = item.Item7;
                m.Red = item.Item3;
                m.Blue = item.Item4;
                m.Green = item.Item5;
                m.Cuadrante = Cuadrante;
                lst.Add(m);
            }

            return lst;
        }




        /// <summary>
        /// Makes one scoring per start, in order. Failed scorings stay in the list as nulls.
        /// </summary>
        private static List<clsTuple3> get_ResultadosPromediosPorIDFrameInicio(List<int> lstIDsIniciales, double Similitud, List<clsHashColor> lstP, List<clsHashColor> lstV, int FrameInicialVersion)
        {




            List<clsTuple3> lst = new List<clsTuple3>();

            foreach (int IDFrameInicial in lstIDsIniciales)
            {
                clsTuple3 h = get_GroupEvaluation_U(IDFrameInicial, Similitud, lstP, lstV, FrameInicialVersion);

                lst.Add(h);
            }
            return lst;

        }
        /// <summary>
        /// Aligns the clip, minus its first FrameInicialVersion positions, with the stream from
        /// IDFrameInicial on. It averages the exact and channel scores and builds a per-second
        /// trace. Any failure returns null.
        /// </summary>
        public static clsTuple3 get_GroupEvaluation_U(int IDFrameInicial, double Similitud, List<clsHashColor> lstP, List<clsHashColor> lstV, int FrameInicialVersion)
        {
            try
            {
                int Cuenta_HuellasV = lstV.Count();

                // Take(count - 30) only shortens the slice when FrameInicialVersion is under 30.
                // Example: 900 entries and position 15 leave 885, cut to 870; position 60 leaves
                // 840, all of them kept.
                List<clsHashColor> lstVCortada = lstV.Skip(FrameInicialVersion).Take(Cuenta_HuellasV - 30).ToList();

                List<clsTuple1> lst = get_GrupoALL_U(IDFrameInicial, Similitud, lstP, lstP.Count, lstVCortada, lstVCortada.Count, FrameInicialVersion);

                // If the stream could not hold the whole slice, lst is empty, Average throws, and
                // the catch returns null.
                double Exacto = lst.Average(o => o.Item3);
                double ExactoRojo = lst.Average(o => o.Item4);
                double ExactoAzul = lst.Average(o => o.Item5);
                double ExactoVerde = lst.Average(o => o.Item6);

                // Unlike the per-frame check, this checks the four averages against Similitud.
                bool Veredicto = (Exacto > Similitud & ExactoRojo > Similitud & ExactoAzul > Similitud & ExactoVerde > Similitud);
                int count = 0;
                string AnalisisSegundos = string.Empty;

                double sumasegundo = lst[0].Item3;
                Int64 lstAnalisisCounts = lst.Count;



                // Frame 0 is summed before the loop. Every 30 frames a "second:average;" entry is
                // written. A trailing partial second is not written.
                for (int i = 1; i < lstAnalisisCounts; i++)
                {
                    if (i % 30 == 0)
                    {


                        // Each entry is the truncated mean of 30 frames. Example: 75 frames give
                        // entries for frames 0 to 29 and 30 to 59; frames 60 to 74 are not
                        // written. Fewer than 31 frames give an empty string.
                        AnalisisSegundos = AnalisisSegundos + count + ":" + (int)(sumasegundo / 30) + @";";
                        count = count + 1;
                        sumasegundo = 0;
                    }
                    sumasegundo = sumasegundo + lst[i].Item3;
                }


                clsTuple3 cv = new clsTuple3();

                cv.Item1 = IDFrameInicial;
                cv.Item2 = Exacto;
                cv.Item3 = ExactoRojo;
                cv.Item4 = ExactoAzul;
                cv.Item5 = ExactoVerde;
                cv.Item6 = Veredicto;
                cv.Item7 = AnalisisSegundos;
                return cv;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Cuts a stream slice as long as the clip slice, starting at list index IDFrameInicial -
        /// 1, and scores each clip frame against the stream frame at the same offset.
        /// </summary>
        private static List<clsTuple1> get_GrupoALL_U(int IDFrameInicial, double Similitud, List<clsHashColor> lstPOriginal, int Cuenta_HuellasP, List<clsHashColor> lstVCortada, int Cuenta_HuellasV, int FrameInicialVersion)
        {
            List<clsTuple1> lst = new List<clsTuple1>();
            List<clsHashColor> lstPCortada = new List<clsHashColor>();
            double sim = 0;
            double red = 0;
            double blue = 0;
            double green = 0;
            bool Veredicto = false;
            clsHashColor cargada;
            clsHashColor proveniente;
            for (int i = 0; i < Cuenta_HuellasV; i++)
            {
                // If the slice would run past the stream's end, the still-empty result is returned
                // and no frame is scored. Example: 1000 stream entries, start 200 and 870 clip
                // frames need index 1068, so the result is empty.
                if ((i + IDFrameInicial - 1) >= Cuenta_HuellasP)
                {
                    return lst;
                }
                else
                {
                    lstPCortada.Add(lstPOriginal[i + IDFrameInicial - 1]);
                }
            }
            // Once the loop above has filled the slice, its length equals the clip slice's length,
            // so both lists are indexed together below.
            Cuenta_HuellasV = lstPCortada.Count();

            for (int i = 0; i < Cuenta_HuellasV; i++)
            {





                cargada = lstVCortada[i];          //conforme la versión
                proveniente = lstPCortada[i];   //conforme la programación

                sim = clsHashColor.Similarity(cargada, proveniente);
                red = 100 - (Math.Abs(cargada.Red - proveniente.Red) * 100d) / 255d;
                blue = 100 - (Math.Abs(cargada.Blue - proveniente.Blue) * 100d) / 255d;
                green = 100 - (Math.Abs(cargada.Green - proveniente.Green) * 100d) / 255d;

                // Veredicto needs the exact score and every channel above Similitud, frame by
                // frame.
                Veredicto = (sim > Similitud) & (red > Similitud) & (blue > Similitud) & (green > Similitud);
                clsTuple1 tp = new clsTuple1();
                tp.Item1 = lstPCortada[i].IDFrame;
                tp.Item2 = lstVCortada[i].IDFrame;
                tp.Item3 = sim;
                tp.Item4 = red;
                tp.Item5 = blue;
                tp.Item6 = green;
                tp.Item7 = Veredicto;
                lst.Add(tp);
            }
            return lst;
        }

        /// <summary>
        /// Sorts by frame and walks neighbouring pairs. When two hits are closer than the version
        /// length plus 30 frames, the lower-similarity one is removed from the caller's list and
        /// the pass starts over. This repeats until a pass removes nothing. Example: with
        /// FramesDuracion 900, hits at 1000 and 1800 give 1800 - 930 = 870 &lt; 1000, so they
        /// merge.
        /// </summary>
        private static List<clsMonitoreo> get_Simplificado(List<clsMonitoreo> lista, int FramesDuracion)
        {
            try
            {
                if (lista.Count < 2)
                {
                    return lista;
                }
                // The pairs are read from this sorted copy, while removal happens on lista, so
                // each recursive call sorts again.
                List<clsMonitoreo> lst = lista.OrderBy(o => o.IDFrame).ToList();

                Int64 Ultimo = lst.Count;
                if (Ultimo < 2)
                {
                    return lst;
                }
                int borradores = 0;
                // The loop stops after the first removal, so each call removes at most one row.
                for (int i = 0; i < Ultimo - 1 & borradores == 0; i++)
                {
                    int FrRestado = lst[i + 1].IDFrame - FramesDuracion - 30;
                    if (lst[i].IDFrame > FrRestado)
                    {
                        if (lst[i].Similitud > lst[i + 1].Similitud)
                        {
                            lista.Remove(lst[i + 1]);
                            borradores = borradores + 1;
                        }
                        else
                        {
                            // When the similarities are equal, the earlier hit is removed.
                            lista.Remove(lst[i]);
                            borradores = borradores + 1;
                        }

                    }
                }
                if (borradores > 0)
                {
                    return get_Simplificado(lista, FramesDuracion);
                }
                else
                {
                    return lista;
                }
            }
            catch (Exception)
            {
                // Any exception returns lista with whatever removals were done before it.
                return lista;
            }

        }
        /// <summary>
        /// Scores the clip in one quadrant, starting at the candidate's stream frame, and stamps
        /// each result with the candidate's start, sample position, duration and recording data.
        /// </summary>
        private List<clsMonitoreo> ProcesarMonitoreoParcial(int Cuadrante, double SimilitudG, UInt64 IDRegistro, int IDVersion, int FrameInicialV, clsMonitoreo Candidato)
        {
            List<clsMonitoreo> lstHolder = new List<clsMonitoreo>();
            // Always yields one entry, which is null when the scoring failed.
            List<clsTuple3> lst = VeredictoDeUnFramePropuesto(Cuadrante, SimilitudG, Candidato.IDFrame, FrameInicialV);



            foreach (clsTuple3 item in lst)
            {
                if (item == null)
                {
                    continue;
                }
                clsMonitoreo m = new clsMonitoreo();
                m.IDFrame = item.Item1;
                m.Similitud = item.Item2;
                m.AnalisisSegundos = item.Item7;
                m.Red = item.Item3;
                m.Blue = item.Item4;
                m.Green = item.Item5;
                m.Cuadrante = Cuadrante;
                // Same formula as get_Monitoreo, so these rows share the base hit's IDentificador
                // and group with it.
                m.IDentificador = Convert.ToUInt64(Math.Max(0, item.Item1 - FrameInicialV));
                lstHolder.Add(m);
            }

            // Unlike get_MonitoreoByCuadrante_U_Filtrado, this looks up the recording even when
            // IDRegistro is 0.
            clsGrabacion g = clsGrabacion.GetFromIDRegistro(IDRegistro);
            foreach (clsMonitoreo item in lstHolder)
            {
                TimeSpan tsFrameProgramacion = TimeSpan.FromSeconds(item.IDFrame / 30);
                item.FechaHora = g.HoraInicio.AddSeconds(tsFrameProgramacion.TotalSeconds);
                item.IDCanal = g.Canal;
                item.IDPais = g.IDPais;
                item.IDRegistro = IDRegistro;


                item.IDVersion = IDVersion;
                item.FrameVI = FrameInicialV;
                item.Duracion = this.Duracion;
            }

            return lstHolder;
        }
        /// <summary>
        /// The quadrant lists keep the input order here; ProcesarMonitoreoTotal sorts them by
        /// IDFrame. The passed threshold only sets Veredicto, which ProcesarMonitoreoParcial does
        /// not copy.
        /// </summary>
        private List<clsTuple3> VeredictoDeUnFramePropuesto(int Cuadrante, double SimilitudG, int FramePropuestaP, int FrameInicialV)
        {
            List<clsTuple3> lst = new List<clsTuple3>();
            List<clsHashColor> prog = lstP.Where(o => o.ID == Cuadrante).ToList();
            List<clsHashColor> ver = lstV.Where(o => o.ID == Cuadrante).ToList();
            clsTuple3 t = get_GroupEvaluation_U(FramePropuestaP, SimilitudG, prog, ver, FrameInicialV);
            lst.Add(t);
            return lst;
        }

        /// <summary>
        /// Compares neighbours in list order, so the caller sorts by IDentificador. If two aligned
        /// starts are less than Duracion * 30 frames apart, it keeps the higher similarity (the
        /// later row on a tie), then rescans from the start. Example: Duracion 30 gives a 900-frame window.
        /// </summary>
        private List<clsMonitoreo> get_SimplificadoFromDuplicados(List<clsMonitoreo> lista)
        {

            // After every removal the whole scan starts again, so n rows that are all close
            // together cost up to n - 1 nested calls.
            Int64 Ultimo = lista.Count;
            if (lista.Count > 1)
            {
                for (int i = 1; i < Ultimo; i++)
                {
                    if (Math.Abs(Convert.ToDouble(lista[i].IDentificador) - Convert.ToDouble(lista[i - 1].IDentificador)) < (this.Duracion * 30))
                    {
                        if (lista[i].Similitud > lista[i - 1].Similitud)
                        {
                            lista.Remove(lista[i - 1]);
                            return get_SimplificadoFromDuplicados(lista);
                        }
                        else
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
