/*
 * Drives the interactive setup of clsParametrosComputadora and the older clsParametrosGenerales
 * path by feeding answers through a redirected console. It then checks what lands in memory, in
 * the saved JSON, in the folders clsVariables creates and in the clsLog step log. The tests share
 * the static state of clsVariables and files under clsEntornoPrueba's home, so the setup tests
 * first delete the saved settings file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace libsarvmono.Tests
{
    public class clsPruebasParametros
    {
        /// <summary>
        /// Runs an interactive step with the given answers on the console and returns what it wrote.
        /// </summary>
        private static string Responder(string Respuestas, Action Paso)
        {
            // The real console is saved so the finally block can restore it even if the step
            // throws. Otherwise later tests would read from a used-up StringReader and write into
            // this StringWriter.
            TextReader entrada = Console.In;
            TextWriter salida = Console.Out;
            StringWriter escrito = new StringWriter();
            Console.SetIn(new StringReader(Respuestas));
            Console.SetOut(escrito);
            try
            {
                Paso();
            }
            finally
            {
                Console.SetIn(entrada);
                Console.SetOut(salida);
            }
            return escrito.ToString();
        }

        [Fact]
        public void Set_RepiteLasPreguntasTrasUnaRespuestaMalaYGetNoPregunta()
        {
            File.Delete(clsParametrosComputadora.ArchivoParamGenerales);
            string Dir = clsEntornoPrueba.NuevoDirectorio("grabacion");
            clsParametrosComputadora p = null;
            // The first answer set fails at "doce" where a number is asked, so the questions start
            // over from the computer type. The second set answers them all, with blank lines
            // accepted at two questions and the media list given as comma-separated numbers.
            string escrito = Responder("1\nPC01\n3\n10.0.0.5\ndoce\n"
                + "1\nPC01\n3\n10.0.0.5\n12\n45\n" + Dir + "\n" + Dir + "\n\n" + Dir + "\n\n15,16\n", () => { p = clsParametrosComputadora.Set(); });

            Assert.Contains("Su opcion no es permitida!!", escrito);
            // Set publishes its result as clsVariables.param as the very same object.
            Assert.Same(p, clsVariables.param);
            clsParametrosComputadora guardado = JsonConvert.DeserializeObject<clsParametrosComputadora>(File.ReadAllText(clsParametrosComputadora.ArchivoParamGenerales));
            foreach (clsParametrosComputadora o in new[] { p, guardado })
            {
                Assert.Equal(1, o.TipoComputadora);
                Assert.Equal("PC01", o.IDComputadora);
                Assert.Equal(3, o.IDPais);
                Assert.Equal(12, o.DiasMPG);
                Assert.Equal(45, o.DiasMP4);
                Assert.Equal(Dir, o.DirMPG_2);
                Assert.Equal(new List<int> { 15, 16 }, o.lista_medios);
            }
            // Set also leaves the general folder and its subfolders in place, a keys file equal to
            // clsEntornoPrueba.Llaves and IDComputadora.txt holding the computer's ID.
            string DirGeneral = Path.Combine(clsEntornoPrueba.DirHome, "SERVER_SARV_MONO");
            Assert.Equal(DirGeneral, clsVariables.strDirGeneral);
            Assert.True(Directory.Exists(Path.Combine(DirGeneral, "Huellas_Versiones", "Trabajo")));
            Assert.True(Directory.Exists(Path.Combine(DirGeneral, "Logs")));
            Assert.Equal(clsEntornoPrueba.Llaves, File.ReadAllText(Path.Combine(DirGeneral, "param_llaves.txt")));
            Assert.Equal("PC01", File.ReadAllText(Path.Combine(DirGeneral, "IDComputadora.txt")));

            clsParametrosComputadora leido = null;
            // Once the file is saved, Get reads it without prompting: it gets empty input, writes
            // nothing and returns the same JSON that Set produced.
            escrito = Responder(string.Empty, () => { leido = clsParametrosComputadora.Get(); });
            Assert.Equal(string.Empty, escrito);
            Assert.Equal(JsonConvert.SerializeObject(p), JsonConvert.SerializeObject(leido));

            // Setup run again over the saved file replaces the media list.
            Responder("1\nPC01\n3\n10.0.0.5\n12\n45\n" + Dir + "\n" + Dir + "\n\n" + Dir + "\n\n15,16\n", () => { p = clsParametrosComputadora.Set(); });
            Assert.Equal(new List<int> { 15, 16 }, p.lista_medios);
        }

        [Fact]
        public void Set_GuardaAparteLaComputadoraPadreYLaDeReproceso()
        {
            File.Delete(clsParametrosComputadora.ArchivoParamGenerales);
            clsParametrosComputadora p = null;
            // Type 2 answers end with a parent computer, two numbers (the second of which becomes
            // DiasMP4) and a reprocessing computer.
            Responder("2\nPC02\n3\n10.0.0.6\nPADRE\n2\n5\nREPRO\n", () => { p = clsParametrosComputadora.Set(); });
            Assert.Equal("PADRE", p.IDComputadora_Parent);
            Assert.Equal("REPRO", p.IDComputadora_Reproceso);
            Assert.Equal(5, p.DiasMP4);

            File.Delete(clsParametrosComputadora.ArchivoParamGenerales);
            // Type 3 keeps the parent but leaves the reprocessing computer null, and its days
            // answer goes to DiasAnteriores. The rejected "siete" restarts the questions from the
            // type.
            Responder("3\nPC03\n3\n10.0.0.7\nPADRE3\nsiete\n3\nPC03\n3\n10.0.0.7\nPADRE3\n7\n", () => { p = clsParametrosComputadora.Set(); });
            Assert.Equal("PADRE3", p.IDComputadora_Parent);
            Assert.Null(p.IDComputadora_Reproceso);
            Assert.Equal(7, p.DiasAnteriores);
        }

        [Fact]
        public void StartObsoleto_GuardaPaisYComputadoraQueSeLeenDeNuevo()
        {
            // A fresh param object makes StartObsoleto start from empty settings. "cuatro" is
            // rejected and asked again before 4 is accepted as the country.
            clsVariables.param = new clsParametrosComputadora();
            Responder("cuatro\n4\nSRV9\n", () => clsParametrosGenerales.StartObsoleto());
            Assert.Equal(clsEntornoPrueba.Llaves, File.ReadAllText(clsVariables.strArchivoParametros));

            clsParametrosGenerales leido = clsParametrosGenerales.get_ParametrosGeneralesFromFileObsoleto();
            Assert.Equal(4, leido.IDPais);
            Assert.Equal("SRV9", leido.IDComputadora);

            // Without the saved file, the older reader returns null instead of throwing.
            File.Delete(clsParametrosGenerales.ArchivoParamGenerales);
            Assert.Null(clsParametrosGenerales.get_ParametrosGeneralesFromFileObsoleto());
        }

        [Fact]
        public void clsLog_EscribeCadaMensajeYEmpiezaDeNuevoEnCadaStart()
        {
            // clsVariables.Start runs first so that strDirLogs is set before the log is opened.
            clsVariables.Start();
            string Archivo = Path.Combine(clsVariables.strDirLogs, "Log-Prueba.txt");
            clsLog.Start("Prueba");
            clsLog.WriteLog("primer mensaje");
            clsLog.WriteLog("segundo mensaje");
            string[] lineas = File.ReadAllLines(Archivo);
            // Start writes "Iniciado" as the first line. Each WriteLog adds one line that ends in
            // " : " plus the message.
            Assert.Equal("Iniciado", lineas[0]);
            Assert.EndsWith(" : primer mensaje", lineas[1]);
            Assert.EndsWith(" : segundo mensaje", lineas[2]);

            clsLog.Start("Prueba");
            // A second Start overwrites the file, leaving only "Iniciado" with no newline.
            Assert.Equal("Iniciado", File.ReadAllText(Archivo));
        }
    }
}
