using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace libsarvmono.Tests
{
    /// <summary>
    /// Points HOME at a temporary folder before any class of the library is touched, so the tests
    /// never write into the real home folder.
    /// </summary>
    public static class clsEntornoPrueba
    {
        public static string DirHome;

        [ModuleInitializer]
        public static void Iniciar()
        {
            DirHome = Path.Combine(Path.GetTempPath(), "libsarvmono_pruebas_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DirHome);
            Environment.SetEnvironmentVariable("HOME", DirHome);
        }
    }
}
