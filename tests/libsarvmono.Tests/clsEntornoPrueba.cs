/*
 * Builds one shared test setup before any test runs: a temporary HOME, a served data file with two
 * recordings and three versions, and a key file. It then points the library's static server URLs
 * at a loopback HttpListener on a free port. Test parallelization is off because every test shares
 * this static state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace libsarvmono.Tests
{
    /// <summary>
    /// Points HOME at a temporary folder before any class of the library is touched, so the tests
    /// never write into the real home folder, and starts the stand-in server on a free port with a
    /// data file of its own.
    /// </summary>
    public static class clsEntornoPrueba
    {
        public static string DirHome;
        public static readonly DateTime HoraInicio5001 = new DateTime(2026, 12, 1, 20, 0, 0);
        public static readonly DateTime HoraInicio5002 = new DateTime(2026, 12, 2, 8, 30, 0);
        public const string Llaves = "llaves de prueba";

        /// <summary>
        /// Runs once when the test assembly loads, ahead of the first test.
        /// </summary>
        [ModuleInitializer]
        public static void Iniciar()
        {
            DirHome = NuevoDirectorio("home");
            Environment.SetEnvironmentVariable("HOME", DirHome);

            string DirServidor = NuevoDirectorio("servidor");
            File.WriteAllText(Path.Combine(DirServidor, "param_llaves.txt"), Llaves);
            // All three versions have IDPais 3, so pending versions for 5001 are 701,702,703, and
            // for 5002 (country 4) the body is empty.
            File.WriteAllText(Path.Combine(DirServidor, "datos.json"), @"{
  ""Grabaciones"": [
    { ""IDRegistro"": 5001, ""Canal"": 12, ""IDPais"": 3, ""HoraInicio"": ""2026-12-01T20:00:00"" },
    { ""IDRegistro"": 5002, ""Canal"": 7, ""IDPais"": 4, ""HoraInicio"": ""2026-12-02T08:30:00"" }
  ],
  ""Versiones"": [ { ""IDVersion"": 701, ""IDPais"": 3 }, { ""IDVersion"": 702, ""IDPais"": 3 }, { ""IDVersion"": 703, ""IDPais"": 3 } ]
}");
            // Port 0 lets the system choose a free port, which is released again so the
            // HttpListener can bind it.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int Puerto = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            new clsServidorDatosParaMatcher(Path.Combine(DirServidor, "datos.json"), "http://127.0.0.1:" + Puerto + "/").Start();
            // HttpListener needs the trailing slash on the prefix above; these bases have none
            // because the library appends paths such as /DatosParaMatcher/....
            clsVariables.strServidorMatcher = "http://127.0.0.1:" + Puerto;
            clsVariables.strServidorLlaves = "http://127.0.0.1:" + Puerto;
        }

        public static string NuevoDirectorio(string Nombre)
        {
            string Directorio = Path.Combine(Path.GetTempPath(), "libsarvmono_" + Nombre + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Directorio);
            return Directorio;
        }
    }
}
