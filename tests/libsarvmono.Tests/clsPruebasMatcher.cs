/*
 * Runs the matchers end to end on fingerprints from clsGeneradorHuellas, where a version is copied
 * into a recording at a known frame, so each test knows where the airing must be found. Compare is
 * driven through files laid out in folders. clsMatcherV15, its _Diagnostic twin and clsMatcherV4
 * are fed lists directly. Fixed Random seeds make every run the same. The start times of
 * recordings 5001 and 5002 come from clsEntornoPrueba.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace libsarvmono.Tests
{
    public class clsPruebasMatcher
    {
        [Fact]
        public void Compare_DaUnaFilaPorLaVersionQueSalioYNadaPorLasQueNoTienenArchivoLegible()
        {
            List<clsHashColor> version;
            // 6000 frames of 11 regions give 66000 fingerprints, above the 60000 floor tested
            // next. The 600-frame version starts at recording frame 2500.
            List<clsHashColor> grabacion = clsGeneradorHuellas.GenerarConVersion(new Random(11), 6000, 600, 2500, out version);
            string Dir = clsEntornoPrueba.NuevoDirectorio("compare");
            string DirVersiones = Path.Combine(Dir, "Huellas_Versiones");
            // Versions sit in a folder named after country 3, one file per IDVersion as
            // IDVersion_all8.txt. File 703 can't be parsed, so it must give no row without failing
            // the call.
            Directory.CreateDirectory(Path.Combine(DirVersiones, "3"));
            File.WriteAllText(Path.Combine(DirVersiones, "3", "701_all8.txt"), clsGeneradorHuellas.ATexto(version));
            File.WriteAllText(Path.Combine(DirVersiones, "3", "703_all8.txt"), "esto no es una huella\n");
            File.WriteAllText(Path.Combine(Dir, "5001_all8.txt"), clsGeneradorHuellas.ATexto(grabacion));

            List<clsMonitoreo> lst = clsOperacionesMatcher.Compare(Path.Combine(Dir, "5001_all8.txt"), DirVersiones);

            // IDentificador is the recording frame where the copy starts, 2500. FechaHora is the
            // recording start plus IDFrame / 30 seconds.
            clsMonitoreo m = Assert.Single(lst);
            Assert.Equal(701, m.IDVersion);
            Assert.Equal(2500UL, m.IDentificador);
            Assert.Equal(5001UL, m.IDRegistro);
            Assert.Equal(12, m.IDCanal);
            Assert.Equal(3, m.IDPais);
            Assert.Equal(clsEntornoPrueba.HoraInicio5001.AddSeconds(m.IDFrame / 30), m.FechaHora);
            Assert.Equal(100, m.Similitud);
            // Only a lower bound is set on the winning region, not which region it is.
            Assert.True(m.Cuadrante > 4);
        }

        [Fact]
        public void Compare_DevuelveNullConMenosDe60000Huellas()
        {
            string Dir = clsEntornoPrueba.NuevoDirectorio("corta");
            // 5000 frames give 55000 fingerprints, below 60000, so the result is null.
            File.WriteAllText(Path.Combine(Dir, "5001_all8.txt"), clsGeneradorHuellas.ATexto(clsGeneradorHuellas.Generar(new Random(3), 5000)));
            Assert.Null(clsOperacionesMatcher.Compare(Path.Combine(Dir, "5001_all8.txt"), Dir));
        }

        [Fact]
        public void MatcherV15_SinSalidaAlAireDaSoloLaFilaDeRelleno()
        {
            Random r = new Random(5);
            // The two lists are independent random data, so the version never airs. Still, exactly
            // one row comes back, with Similitud 0 and the recording's own channel, country and
            // start time.
            clsMatcherV15 v15 = new clsMatcherV15(5002, 80, 80, 75);
            v15.SetHuellasProgramacion(clsGeneradorHuellas.Generar(r, 3000));
            v15.SetHuellasVersion(702, clsGeneradorHuellas.Generar(r, 450));

            clsMonitoreo m = Assert.Single(v15.get_Monitoreo());
            Assert.Equal(-1, Assert.Single(v15.AnalisisInicial).Cuadrante);
            Assert.Equal(0, m.Similitud);
            Assert.Equal(702, m.IDVersion);
            Assert.Equal(7, m.IDCanal);
            Assert.Equal(4, m.IDPais);
            Assert.Equal(clsEntornoPrueba.HoraInicio5002, m.FechaHora);
        }

        [Fact]
        public void MatcherV15_Diagnostic_EncuentraLaMismaFilaQueV15()
        {
            List<clsHashColor> version;
            List<clsHashColor> grabacion = clsGeneradorHuellas.GenerarConVersion(new Random(2), 3000, 450, 1200, out version);
            // Version frames 35 to 44 are spoilt in the airing, so only the group sampled at
            // version frame 30 covers them and scores below 100.
            foreach (clsHashColor h in grabacion.Where(o => o.IDFrame >= 1234 & o.IDFrame <= 1243))
            {
                // Complementing the hash puts all 64 bits apart, similarity 0, for every region of
                // these ten frames.
                h.Hash = ~h.Hash;
            }
            clsMatcherV15 v15 = new clsMatcherV15(5002, 80, 80, 75);
            v15.SetHuellasProgramacion(grabacion);
            v15.SetHuellasVersion(702, version);
            // Both matchers get the same input in the same call order: SetHuellasProgramacion
            // first, then SetHuellasVersion.
            clsMatcherV15_Diagnostic diagnostico = new clsMatcherV15_Diagnostic(5002, 80, 80, 75);
            diagnostico.SetHuellasProgramacion(grabacion);
            diagnostico.SetHuellasVersion(702, version);

            clsMonitoreo esperado = Assert.Single(v15.get_Monitoreo());
            clsMonitoreo m = Assert.Single(diagnostico.get_Monitoreo());
            // Pinning 1200 means the two matchers agreeing on a wrong row would still fail.
            Assert.Equal(1200UL, esperado.IDentificador);
            Assert.Equal(esperado.IDentificador, m.IDentificador);
            Assert.Equal(esperado.IDFrame, m.IDFrame);
            Assert.Equal(esperado.Cuadrante, m.Cuadrante);
            Assert.Equal(esperado.Similitud, m.Similitud);
            Assert.Equal(esperado.Similitud2, m.Similitud2);
            Assert.Equal(esperado.FechaHora, m.FechaHora);
            Assert.Equal(100, m.Similitud);
            // One whole-frame hit a sample frame, once the hits beside the airing are merged.
            Assert.Equal(3, diagnostico.AnalisisInicial.Count(o => o.Cuadrante == 0));
            Assert.Equal(3, v15.AnalisisInicial.Count(o => o.Cuadrante == 0));
        }

        [Fact]
        public void MatcherV15_EncuentraUnaSalidaQueEmpezoAntesDeLaGrabacion()
        {
            List<clsHashColor> version;
            // With FrameInicio -19, only version frames from 21 on are copied, and frame 21 lands
            // on recording frame 1, so the airing began 20 frames before the recording. Both
            // matchers must report IDentificador 0 and still score 100.
            List<clsHashColor> grabacion = clsGeneradorHuellas.GenerarConVersion(new Random(4), 3000, 450, -19, out version);
            clsMatcherV15 v15 = new clsMatcherV15(5002, 80, 80, 75);
            v15.SetHuellasProgramacion(grabacion);
            v15.SetHuellasVersion(702, version);
            clsMatcherV15_Diagnostic diagnostico = new clsMatcherV15_Diagnostic(5002, 80, 80, 75);
            diagnostico.SetHuellasProgramacion(grabacion);
            diagnostico.SetHuellasVersion(702, version);

            foreach (List<clsMonitoreo> lst in new[] { v15.get_Monitoreo(), diagnostico.get_Monitoreo() })
            {
                clsMonitoreo m = Assert.Single(lst);
                Assert.Equal(0UL, m.IDentificador);
                Assert.Equal(11, m.IDFrame);
                Assert.Equal(100, m.Similitud);
            }
        }

        [Fact]
        public void MatcherV4_EncuentraLaSalidaEnCadaCuadrantePedido()
        {
            List<clsHashColor> version;
            List<clsHashColor> grabacion = clsGeneradorHuellas.GenerarConVersion(new Random(2), 3000, 450, 1200, out version);
            // Regions 5, 1 and 99 are asked in that order. Each output must hold one row per
            // region, so the rows are sorted before comparing.
            clsMatcherV4 v4 = new clsMatcherV4(grabacion, version, 5002, new List<int> { 5, 1, 99 }, 702, 450);

            foreach (List<clsMonitoreo> lst in new[] { v4.get_Monitoreo(), v4.get_Monitoreo_Old() })
            {
                Assert.Equal(new[] { 1, 5, 99 }, lst.Select(o => o.Cuadrante).OrderBy(o => o));
                foreach (clsMonitoreo m in lst)
                {
                    // IDFrame lands a few frames into the copy that starts at 1200. Duracion 15 is
                    // 450 frames at about 30 a second. FechaHora here divides by 29.97, not the 30
                    // used by Compare.
                    Assert.InRange(m.IDFrame, 1228, 1231);
                    Assert.Equal(7, m.IDCanal);
                    Assert.Equal(15, m.Duracion);
                    Assert.Equal(clsEntornoPrueba.HoraInicio5002.AddSeconds(m.IDFrame / 29.97d), m.FechaHora);
                }
            }
        }
    }
}
