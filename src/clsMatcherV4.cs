/*
 * Matches video fingerprints quadrant by quadrant and turns the matches into monitoring records.
 * For each quadrant, get_Candidates compares one fixed fingerprint of the monitored sequence with
 * every frame of the main recording to get candidate frames. get_GroupEvaluation then checks each
 * candidate by aligning a whole window with get_GrupoALL and averaging the hash and color
 * similarities. get_Monitoreo stamps passing matches with recording metadata and, within each
 * quadrant, drops detections too close together in time. Quadrant 99 is evaluated only at frames
 * that other quadrants already found. The file also holds simpler fingerprint comparers, a text
 * format for clsFileHash lists, plain data classes and a standard deviation extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace libsarvmono
{
  //Nueva versión del Archivo de Comparación

  public class clsMatcherV4
  {
    /// <summary>
    /// None of the methods shown modify lstP, lstV or lstCuadrantes; filtering always builds new
    /// lists.
    /// </summary>
    ulong IDRegistro;
    List<clsHashColor> lstP;
    List<clsHashColor> lstV;
    List<int> lstCuadrantes;
    /// <summary>
    /// Threshold on a 0–100 scale; every test against it uses a strict greater-than.
    /// </summary>
    double Similitud;
    int IDVersion;
    /// <summary>
    /// Sets Duracion in whole seconds and the minimum frame spacing between two kept detections of
    /// the same quadrant.
    /// </summary>
    int FramesDuracion;
    /// <summary>
    /// Comparador por Huella Grupal de Bloques por Cuadrante.
    /// </summary>
    /// <param name="_lstP">Las Huellas del archivo principal (del cual se extrajeron las huellas grupales).</param>
    /// <param name="_lstV">Las Huellas del archivo de puntos de monitoreo</param>
    /// <param name="_IDRegistro">El ID del Registro que se está analizando</param>
    /// <param name="CuadrantesAUsar">Los Cuadrantes a Usar(1-9,99)</param>
    /// <param name="_IDVersion">El ID de Versión del Proceso que se está usando</param>
    /// <param name="_FramesDuracion">Cantidad de Frames Grabados por Periodo del Bloque Central.</param>
    /// <param name="_Similitud">El porcentaje mínimo requerido para que sea considerado Candidato (default=85).</param>
    public clsMatcherV4(List<clsHashColor> _lstP, List<clsHashColor> _lstV, ulong _IDRegistro, List<int> CuadrantesAUsar, int _IDVersion, int _FramesDuracion, double _Similitud = 85)
    {
      this.IDRegistro = _IDRegistro;
      this.lstP = _lstP;
      this.lstV = _lstV;
      this.lstCuadrantes = CuadrantesAUsar;
      this.Similitud = _Similitud;
      this.FramesDuracion = _FramesDuracion;
      this.IDVersion = _IDVersion;
    }

    /// <summary>
    /// Obtiene la cantidad de pruebas hechas.
    /// </summary>
    /// <returns></returns>
    public List<clsMonitoreo> get_Monitoreo()
    {

      clsGrabacion grabacion = clsGrabacion.GetFromIDRegistro(IDRegistro);
      List<clsMonitoreo> lst = new List<clsMonitoreo>();
      // Ascending order puts 99 after quadrants 1–9, so lst already holds their matches when 99 is
      // reached; for example {99,5,2} runs as 2, 5, 99.
      foreach (int cuadrant in lstCuadrantes.OrderBy(o => o))
      {
        if (cuadrant == 99)
        {
          // Distinct makes a frame found by several quadrants be evaluated only once for quadrant
          // 99; if no other quadrant matched, this list is empty and 99 yields nothing.
          List<int> CandidatosPrevios = lst.Select(o => o.IDFrame).Distinct().ToList();
          List<clsMonitoreo> lstmonitoreoTmp = get_MonitoreoByCuadrante(99, CandidatosPrevios);
          foreach (clsMonitoreo moni in lstmonitoreoTmp)
          {
            moni.IDVersion = IDVersion;
            // Integer division: 900 frames gives 30 seconds, and 45 frames gives 1.
            moni.Duracion = FramesDuracion / 30;
            moni.Cuadrante = 99;
            moni.IDCanal = grabacion.Canal;
            moni.IDPais = grabacion.IDPais;
            // Timestamps use 29.97 fps, so frame 2997 lands 100 seconds after HoraInicio.
            moni.FechaHora = grabacion.HoraInicio.AddSeconds(moni.IDFrame / 29.97d);
            moni.IDRegistro = IDRegistro;
            lst.Add(moni);
          }
        }
        else
        {
          List<clsMonitoreo> lstmonitoreoTmp = get_MonitoreoByCuadrante(cuadrant);
          foreach (clsMonitoreo moni in lstmonitoreoTmp)
          {
            moni.IDVersion = IDVersion;
            moni.Duracion = FramesDuracion / 30;
            moni.Cuadrante = cuadrant;
            moni.IDCanal = grabacion.Canal;
            moni.IDPais = grabacion.IDPais;
            moni.FechaHora = grabacion.HoraInicio.AddSeconds(moni.IDFrame / 29.97d);
            moni.IDRegistro = IDRegistro;
            lst.Add(moni);
          }
        }
      }
      //Remover Monitoreos dentro del mismo bloque de tiempo.
      foreach (int cuadrant in lstCuadrantes)
      {
        bool Removido = true;
        while (Removido)
        {
          Removido = false;
          // Rebuilt after every removal, because the sorted snapshot no longer matches lst.
          List<clsMonitoreo> lstGruposCuadrante = lst.Where(o => o.Cuadrante == cuadrant).OrderBy(o => o.IDFrame).ToList();
          if (lstGruposCuadrante.Count > 1)
          {
            for (int i = 0; i < lstGruposCuadrante.Count - 1; i++)
            {
              // Two neighbours clash when their gap is under FramesDuracion + 30 frames: with
              // FramesDuracion 900, frames 1000 and 1800 clash (1000 > 870), but 1000 and 1931 do
              // not (1000 > 1001 is false).
              if (lstGruposCuadrante[i].IDFrame > lstGruposCuadrante[i + 1].IDFrame - FramesDuracion - 30)
              {
                // The lower similarity is dropped; on a tie the earlier frame is removed.
                if (lstGruposCuadrante[i].Similitud > lstGruposCuadrante[i + 1].Similitud) { lst.Remove(lstGruposCuadrante[i + 1]); }
                else { lst.Remove(lstGruposCuadrante[i]); }
                Removido = true;
                // Starts over after each removal; the while loop ends once a full scan finds no
                // clashing pair.
                break;
              }
            }
          }
        }
      }
      return lst;
    }
    /// <summary>
    /// Obtiene la cantidad de pruebas hechas.
    /// </summary>
    /// <returns></returns>
    [Obsolete]
    public List<clsMonitoreo> get_Monitoreo_Old()
    {

      clsGrabacion grabacion = clsGrabacion.GetFromIDRegistro(IDRegistro);
      List<clsMonitoreo> lst = new List<clsMonitoreo>();
      // Descending order means quadrant 99 comes first and goes through the normal candidate
      // prefilter, not through other quadrants' frames.
      foreach (int cuadrant in lstCuadrantes.OrderByDescending(o => o))
      {
        List<clsMonitoreo> lstmonitoreoTmp = get_MonitoreoByCuadrante(cuadrant);
        foreach (clsMonitoreo moni in lstmonitoreoTmp)
        {
          moni.IDVersion = IDVersion;
          moni.Duracion = FramesDuracion / 30;
          moni.Cuadrante = cuadrant;
          moni.IDCanal = grabacion.Canal;
          moni.IDPais = grabacion.IDPais;
          moni.FechaHora = grabacion.HoraInicio.AddSeconds(moni.IDFrame / 29.97d);
          moni.IDRegistro = IDRegistro;
          lst.Add(moni);
        }
      }
      //Remover Monitoreos dentro del mismo bloque de tiempo.
      foreach (int cuadrant in lstCuadrantes)
      {
        bool Removido = true;
        while (Removido)
        {
          Removido = false;
          List<clsMonitoreo> lstGruposCuadrante = lst.Where(o => o.Cuadrante == cuadrant).OrderBy(o => o.IDFrame).ToList();
          if (lstGruposCuadrante.Count > 1)
          {
            for (int i = 0; i < lstGruposCuadrante.Count - 1; i++)
            {
              if (lstGruposCuadrante[i].IDFrame > lstGruposCuadrante[i + 1].IDFrame - FramesDuracion - 30)
              {
                if (lstGruposCuadrante[i].Similitud > lstGruposCuadrante[i + 1].Similitud) { lst.Remove(lstGruposCuadrante[i + 1]); }
                else { lst.Remove(lstGruposCuadrante[i]); }
                Removido = true;
                break;
              }
            }
          }
        }
      }
      return lst;
    }

    /// <summary>
    /// Obtiene la cantidad de pruebas hechas.
    /// </summary>
    /// <param name="Cuadrante">Cuadrante a Evaluar.</param>
    /// <returns></returns>
    List<clsMonitoreo> get_MonitoreoByCuadrante(int Cuadrante)
    {
      List<clsMonitoreo> lst = new List<clsMonitoreo>();
      // Here clsHashColor.ID holds the quadrant number, so each quadrant is matched only against
      // its own fingerprints.
      List<clsHashColor> lstPByCuadrante = lstP.Where(o => o.ID == Cuadrante).ToList();
      List<clsHashColor> lstVByCuadrante = lstV.Where(o => o.ID == Cuadrante).ToList();
      //Hace una precompara (primera envoltura o firewall).
      List<Tuple<int, TimeSpan, double>> candidatos = get_Candidates(Similitud, lstPByCuadrante, lstVByCuadrante);
      foreach (Tuple<int, TimeSpan, double> candidato in candidatos)
      {
        // A null result means the group evaluation threw; Item6 is its pass flag, so only
        // candidates whose window averages all exceed the threshold are kept.
        Tuple<int, double, double, double, double, bool, string> item = get_GroupEvaluation(candidato.Item1, Similitud, lstPByCuadrante, lstVByCuadrante);
        if (item != null)
        {
          if (item.Item6)
          {
            // Item3, Item4 and Item5 go to Red, Blue and Green, in the order get_GroupEvaluation
            // builds its tuple.
            lst.Add(new clsMonitoreo()
            {
              IDFrame = candidato.Item1,
              Similitud = item.Item2,
              AnalisisSegundos = item.Item7,
              Red = item.Item3,
              Blue = item.Item4,
              Green = item.Item5
            });
          }
        }
      }
      return lst;
    }

    /// <summary>
    /// Obtiene la cantidad de pruebas hechas.
    /// </summary>
    /// <param name="Cuadrante">Cuadrante a Evaluar.</param>
    /// <returns></returns>
    List<clsMonitoreo> get_MonitoreoByCuadrante(int Cuadrante, List<int> CandidatosPrevios)
    {
      List<clsMonitoreo> lst = new List<clsMonitoreo>();
      List<clsHashColor> lstPByCuadrante = lstP.Where(o => o.ID == Cuadrante).ToList();
      List<clsHashColor> lstVByCuadrante = lstV.Where(o => o.ID == Cuadrante).ToList();
      //Se usan los candidatos previos generados por otros cuadrantes en lugar de la precomparación.
      foreach (int candidato in CandidatosPrevios)
      {
        // Without the prefilter, a frame passes for quadrant 99 only on its full-window averages.
        Tuple<int, double, double, double, double, bool, string> item = get_GroupEvaluation(candidato, Similitud, lstPByCuadrante, lstVByCuadrante);
        if (item != null)
        {
          if (item.Item6)
          {
            lst.Add(new clsMonitoreo()
            {
              IDFrame = candidato,
              Similitud = item.Item2,
              AnalisisSegundos = item.Item7,
              Red = item.Item3,
              Blue = item.Item4,
              Green = item.Item5
            });
          }
        }
      }
      return lst;
    }

    static List<Tuple<int, TimeSpan, double>> get_Candidates(double Similitud, List<clsHashColor> lstP, List<clsHashColor> lstV)
    {
      List<Tuple<int, TimeSpan, double>> lstCandidatos = new List<Tuple<int, TimeSpan, double>>();

      // Entry 30 of the quadrant's monitored fingerprints is the single reference; fewer than 31
      // entries throws ArgumentOutOfRangeException, which nothing in this class catches.
      clsHashColor Central = lstV[30];
      double hashsim = 0, redsim = 0, bluesim = 0, greensim = 0;
      for (int x = 0; x < lstP.Count; x++)
      {
        hashsim = clsHashColor.Similarity(Central.Hash, lstP[x].Hash);
        // Color closeness is the absolute channel difference scaled to percent: a difference of 51
        // gives 100 − 20 = 80.
        redsim = 100 - (Math.Abs(Central.Red - lstP[x].Red) * 100) / 255;
        bluesim = 100 - (Math.Abs(Central.Blue - lstP[x].Blue) * 100) / 255;
        greensim = 100 - (Math.Abs(Central.Green - lstP[x].Green) * 100) / 255;
        // All four scores must exceed the threshold; the non-short-circuit & still computes each
        // side.
        if ((hashsim > Similitud) & (redsim > Similitud) & (bluesim > Similitud) & (greensim > Similitud))
        {
          // The candidate keeps the main recording's frame ID, its time at 29.97 fps and the hash
          // score.
          lstCandidatos.Add(Tuple.Create(lstP[x].IDFrame, TimeSpan.FromSeconds(lstP[x].IDFrame / 29.97d), hashsim));
        }
      }
      return lstCandidatos;
    }

    static Tuple<int, double, double, double, double, bool, string> get_GroupEvaluation(int IDFrameInicial, double Similitud, List<clsHashColor> lstP, List<clsHashColor> lstV)
    {
      try
      {
        double Suma = 0;
        string AnalisisSegundos = string.Empty;
        // Any failure here or inside get_GrupoALL, including Average on an empty window, lands in
        // the catch below.
        List<Tuple<int, int, double, double, double, double, bool>> lstGrupo = get_GrupoALL(IDFrameInicial, Similitud, lstP, lstV);
        double hashsim = lstGrupo.Average(o => o.Item3);// pasa la prueba si el promedio general es mayor a Similitud.
        double redsim = lstGrupo.Average(o => o.Item4);
        double bluesim = lstGrupo.Average(o => o.Item5);
        double greensim = lstGrupo.Average(o => o.Item6);
        // The pass rule uses window averages, so a few weak frames can be outweighed by strong
        // ones.
        bool Paso = hashsim > Similitud & redsim > Similitud & bluesim > Similitud & greensim > Similitud;
        int Segundo = 0;
        //Promedio de similitud por segundo:
        for (int i = 0; i < lstGrupo.Count; i++)
        {
          // Every 30 pairs, one per-second entry "second:average" is emitted. Any trailing partial
          // second is never emitted.
          if (i > 0 & i % 30 == 0)
          {
            // Each entry is the mean hash similarity of 30 pairs, rounded to a whole number by
            // "N0" with the current culture's format; 95 pairs give seconds 0, 1 and 2.
            AnalisisSegundos += Segundo + ":" + (Suma / 30).ToString("N0") + ";";
            Segundo++;
            Suma = 0;
          }
          Suma += lstGrupo[i].Item3;
        }
        return Tuple.Create(IDFrameInicial, hashsim, redsim, bluesim, greensim,
          Paso,
          AnalisisSegundos);
      }
      catch (Exception)
      {
        // Callers treat null as "not a match" and skip the candidate.
        return null;
      }
    }

    static List<Tuple<int, int, double, double, double, double, bool>> get_GrupoALL(int IDFrameInicial, double Similitud, List<clsHashColor> lstP, List<clsHashColor> lstV)
    {
      List<Tuple<int, int, double, double, double, double, bool>> lst = new List<Tuple<int, int, double, double, double, double, bool>>();
      List<clsHashColor> lstPAux = new List<clsHashColor>();

      double hashsim = 0, redsim = 0, bluesim = 0, greensim = 0;
      bool paso = false;
      // The window has lstV.Count − 45 pairs: 120 monitored fingerprints give 75 pairs, and 45 or
      // fewer give none.
      for (int r = 0; r < lstV.Count - 45; r++)
      {
        // The frame ID is used directly as a position: entry IDFrameInicial − 1 of the
        // quadrant-filtered lstP. The lookup lines up only when that list holds one entry per
        // frame numbered from 1, and running past its end throws.
        lstPAux.Add(lstP[r + IDFrameInicial - 1]);
      }
      for (int i = 0; i < lstPAux.Count; i++)
      {
        // Monitored entry i + 29 faces main entry i, so with 120 monitored entries only positions
        // 29 to 103 take part.
        hashsim = clsHashColor.Similarity(lstV[i + 29].Hash, lstPAux[i].Hash);
        redsim = 100 - (Math.Abs(lstV[i + 29].Red - lstPAux[i].Red) * 100) / 255;
        bluesim = 100 - (Math.Abs(lstV[i + 29].Blue - lstPAux[i].Blue) * 100) / 255;
        greensim = 100 - (Math.Abs(lstV[i + 29].Green - lstPAux[i].Green) * 100) / 255;
        paso = ((hashsim > Similitud) & (redsim > Similitud) & (bluesim > Similitud) & (greensim > Similitud));
        lst.Add(Tuple.Create(lstPAux[i].IDFrame, lstV[i + 29].IDFrame, hashsim, redsim, bluesim, greensim, paso));
      }
      return lst;
    }
  }

  /// <summary>
  /// Clase que compara el ID Hash del Archivo con la primera parte del ARCHIVO1 vs ARCHIVO2
  /// </summary>
  public class clsFileHash
  {
    public clsFileHash() { }
    public clsFileHash(string _FileName, ulong _Hash) { FileName = _FileName; Hash = _Hash; IDFrame = GetID(); }
    public clsFileHash(int _ID, ulong _Hash) { IDFrame = _ID; Hash = _Hash; }
    public ulong ID { get; set; }
    public int IDFrame { get; set; }
    public string FileName { get; set; }
    public ulong Hash { get; set; }
    /// <summary>
    /// Takes the last underscore-separated part of the file name without extension: "clip_0042.jpg"
    /// gives 42. Unparsable text or any exception gives 0.
    /// </summary>
    public int GetID()
    {
      int _ID = 0;
      try
      {
        System.IO.FileInfo fi = new System.IO.FileInfo(FileName);
        string filename = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
        string[] arr = filename.Split('_');
        string strFrame = arr[arr.Length - 1];
        int.TryParse(strFrame, out _ID);
      }
      catch (Exception) { }
      return _ID;
    }
    //Static Functions
    /// <summary>
    /// Obtiene la cadena de texto a partir de la lista de huellas
    /// </summary>
    /// <param name="lst">Lista de Huellas</param>
    /// <returns>Cadena de texto creada</returns>
    public static string ConvertListToText(List<clsFileHash> lst)
    {
      // Sorted by ID, then IDFrame, so equal lists always produce the same text.
      var lstFFH = lst.OrderBy(o => o.ID).ThenBy(o => o.IDFrame).ToList();
      StringBuilder sb = new StringBuilder();
      // Each record is "IDFrame,ID,Hash;", which is the field order ConvertTextToList reads back;
      // the text ends with a semicolon.
      foreach (var x in lstFFH) { sb.Append(x.IDFrame + "," + x.ID + "," + x.Hash + ";"); }
      return sb.ToString();
    }
    /// <summary>
    /// Obtiene una Lista de Huellas de la cadena de texto
    /// </summary>
    /// <param name="Texto">Cadena de texto</param>
    /// <returns>La lista creada</returns>
    public static List<clsFileHash> ConvertTextToList(string Texto)
    {
      List<clsFileHash> lst = new List<clsFileHash>();
      string[] arrt = Texto.Split(';');
      foreach (string item in arrt)
      {
        // Malformed segments are dropped silently, including the empty one after the final
        // semicolon, whose empty number fails conversion.
        try
        {
          string[] arr = item.Split(',');
          if (arr.Length == 0) { continue; }
          clsFileHash o = new clsFileHash();
          o.IDFrame = Convert.ToInt32(arr[0]);
          o.ID = Convert.ToUInt64(arr[1]);
          o.Hash = Convert.ToUInt64(arr[2]);
          lst.Add(o);
        }
        catch (Exception) { }
      }
      return lst;
    }
  }

  public class clsResultado
  {
    public clsResultado() { }
    public TimeSpan Tiempo { get; set; }
    public double DesviacionStandard { get; set; }
    public double PromedioSimilitud { get; set; }
    public int Seed { get; set; }
    public ulong IDVersion { get; set; }
    public ulong IDRegistro { get; set; }
    public DateTime Hora { get; set; }
    public int DuracionV { get; set; }
    public int Grupo { get; set; }
    public int Streak { get; set; }
  }

  /// <summary>
  /// Comparador simple de huella a huella.
  /// </summary>
  public class clsCompare
  {
    public clsCompare() { }
    public int ID1 { get; set; }
    public int ID2 { get; set; }
    public ulong Huella1 { get; set; }
    public ulong Huella2 { get; set; }
    public double Similitud { get; set; }

    /// <summary>
    /// Obtiene la comparación registro a registro de Sample1 vs Sample2, a partir de los números semilla (Seeds) dados.
    /// </summary>
    /// <param name="Sample1">Muestra 1. A usar VIDEO A CONSULTAR.</param>
    /// <param name="Sample2">Muestra 2. A usar VIDEO PRINCIPAL.</param>
    /// <param name="Seed1">Numero Semilla para Muestra 1.</param>
    /// <param name="Seed2">Numero Semilla para Muestra 2.</param>
    /// <returns></returns>
    public static List<clsCompare> Compare(List<clsFileHash> Sample1, List<clsFileHash> Sample2, int Seed1, int Seed2)
    {
      List<clsCompare> lstCompare = new List<clsCompare>();
      Sample1 = Sample1.OrderBy(o => o.IDFrame).ToList();
      Sample2 = Sample2.OrderBy(o => o.IDFrame).ToList();
      int AuxSeed2 = 0;
      // Seeds are positions in the lists sorted by IDFrame, not frame IDs: Seed1 = 2 and Seed2 = 5
      // pair positions (2,5), (3,6) and so on, until either list runs out.
      for (int c = Seed1; c < Sample1.Count; c++)
      {
        int ii = Seed2 + AuxSeed2;
        if ((ii) >= Sample2.Count) { break; }
        clsCompare ccmp = new clsCompare();
        ccmp.Huella1 = Sample1[c].Hash;
        ccmp.Huella2 = Sample2[ii].Hash;
        ccmp.ID1 = Sample1[c].IDFrame;
        ccmp.ID2 = Sample2[ii].IDFrame;
        ccmp.Similitud = clsHashColor.Similarity(ccmp.Huella1, ccmp.Huella2);
        lstCompare.Add(ccmp);
        AuxSeed2 += 1;
      }
      return lstCompare;
    }

    /// <summary>
    /// Obtiene la comparación por agrupaciones de registros de Sample1 vs Sample2
    /// </summary>
    /// <param name="Sample1">Muestra 1. A usar VIDEO A CONSULTAR.</param>
    /// <param name="Sample2">Muestra 2. A usar VIDEO PRINCIPAL.</param>
    /// <param name="MinimoPorcentaje">Porcentaje minimo para que sea considerado coincidencia.</param>
    /// <param name="PorcentajeMayor">OUT: Porcentaje de registros coincidentes en Video 1 versus Video 2.</param>
    /// <returns></returns>
    public static List<clsCompare> CompareByGrouping(List<clsFileHash> Sample1, List<clsFileHash> Sample2, int MinimoPorcentaje, out double PorcentajeMayor)
    {
      PorcentajeMayor = 0;
      List<clsCompare> lstCompare = new List<clsCompare>();
      // Only distinct hash values are compared, so frame IDs are lost and each result keeps ID1
      // and ID2 at 0.
      var aux1 = Sample1.Select(o => o.Hash).Distinct().ToList();
      var aux2 = Sample2.Select(o => o.Hash).Distinct().ToList();
      foreach (ulong s1 in aux1)
      {
        List<clsCompare> SimTemporal = new List<clsCompare>();
        foreach (ulong s2 in aux2)
        {
          clsCompare comp = new clsCompare();
          comp.Huella1 = s1;
          comp.Huella2 = s2;
          comp.Similitud = clsHashColor.Similarity(comp.Huella1, comp.Huella2);
          SimTemporal.Add(comp);
        }
        // The best match for s1 is kept; on ties the stable sort keeps the first one in aux2
        // order, and an empty Sample2 adds nothing.
        var aux = SimTemporal.OrderByDescending(o => o.Similitud).FirstOrDefault();
        if (aux != null) { lstCompare.Add(aux); }
      }
      int similitudes = lstCompare.Where(o => o.Similitud >= MinimoPorcentaje).Count();
      // Percentage of distinct Sample1 hashes whose best match reaches MinimoPorcentaje: 3 of 4
      // gives 75. With an empty Sample1 this is 0.0/0, which is NaN.
      PorcentajeMayor = similitudes * 100.0 / aux1.Count;
      return lstCompare;
    }
  }

  //Optimizacion para Monitoreo.

  public class clsBloquePrograma
  {
    public clsBloquePrograma() { }
    public ulong IDRegistro { get; set; }
    public DateTime HoraI { get; set; }
    public DateTime HoraF { get; set; }
    /// <summary>
    /// Frame index of HoraI minus 30 seconds at 30 fps within the hour; hours are ignored. 10:05:20
    /// gives (300 + 20 − 30) × 30 = 8700, and 00:00:10 gives −600.
    /// </summary>
    public int IDFrameI { get { return ((HoraI.Minute * 60) + HoraI.Second - 30) * 30; } }
    /// <summary>
    /// Frame index of HoraF plus 30 seconds: 10:05:20 gives (320 + 30) × 30 = 10500.
    /// </summary>
    public int IDFrameF { get { return ((HoraF.Minute * 60) + HoraF.Second + 30) * 30; } }
  }
  /// <summary>
  /// Filled by clsMatcherV4: Similitud and Red, Blue, Green hold window averages on a 0–100 scale,
  /// and Duracion is FramesDuracion / 30 in seconds.
  /// </summary>
  public class clsMonitoreo
  {
    public clsMonitoreo() { }
    public ulong IDRegistro { get; set; }
    public int IDVersion { get; set; }
    public DateTime FechaHora { get; set; }
    public int IDCanal { get; set; }
    public int Duracion { get; set; }
    public int IDPais { get; set; }
    public double Similitud { get; set; }
    public int IDFrame { get; set; }
    public int Cuadrante { get; set; }
    public string AnalisisSegundos { get; set; }
    public double Red { get; set; }
    public double Blue { get; set; }
    public double Green { get; set; }
    public ulong IDentificador { get; set; }
    public int FrameVI { get; set; }
    public double Similitud2 { get; set; }
    /// <summary>
    /// Variable Transitoria
    /// </summary>
    public int Grupo { get; set; }
  }

  public class clsItemI
  {
    public clsItemI() { }
    public int Item1 { get; set; }
    public int Item2 { get; set; }
    public double Item3 { get; set; }
    public double Item4 { get; set; }
    public double Item5 { get; set; }
    public double Item6 { get; set; }
    public int Item7 { get; set; }
  }
  /// <summary>
  /// Same item types and order as the per-pair tuples built by get_GrupoALL.
  /// </summary>
  public class clsTuple1
  {
    public clsTuple1() { }
    public int Item1 { get; set; }
    public int Item2 { get; set; }
    public double Item3 { get; set; }
    public double Item4 { get; set; }
    public double Item5 { get; set; }
    public double Item6 { get; set; }
    public bool Item7 { get; set; }
  }
  public class clsTuple2
  {
    public clsTuple2() { }
    public int Item1 { get; set; }
    public TimeSpan Item2 { get; set; }
    public double Item3 { get; set; }
    public double Item4 { get; set; }
    public double Item5 { get; set; }
    public double Item6 { get; set; }
  }
  /// <summary>
  /// Same item types and order as the tuple returned by get_GroupEvaluation.
  /// </summary>
  public class clsTuple3
  {
    public clsTuple3() { }
    public int Item1 { get; set; }
    public double Item2 { get; set; }
    public double Item3 { get; set; }
    public double Item4 { get; set; }
    public double Item5 { get; set; }
    public bool Item6 { get; set; }
    public string Item7 { get; set; }
  }

  public static class Extensions
  {
    /// <summary>
    /// Calculate standard deviation
    /// </summary>
    /// <param name="list">A list of T</param>
    /// <param name="values">The values.</param>
    /// <returns></returns>
    public static double StdDev<T>(this IEnumerable<T> list, Func<T, double> values)
    {
      // Welford's online method: the mean and the sum of squared deviations are updated in one
      // pass.
      double mean = 0.0;
      double sum = 0.0;
      double stdDev = 0.0;
      int n = 0;
      foreach (double value in list.Select(values))
      {
        n++;
        double delta = value - mean;
        mean += delta / n;
        // For 1 then 3: after the first value the mean is 1 and sum is 0; the second gives delta
        // 2, mean 2 and sum 2, so the result is √(2/1) ≈ 1.414.
        sum += delta * (value - mean);
      }
      // Sample deviation (n − 1 divisor); fewer than two values return 0.
      if (1 < n)
        stdDev = Math.Sqrt(sum / (n - 1));

      return stdDev;
    }
  }
}
