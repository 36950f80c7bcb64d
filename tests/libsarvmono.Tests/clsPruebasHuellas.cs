/*
 * Checks the fingerprint building blocks one at a time with fixed inputs: CSV reading and bit
 * similarity of clsHashColor, the text form of clsFileHash, the two clsCompare comparisons, the
 * StdDev extension and the frame range of clsBloquePrograma. Each test builds its own lists, so
 * the tests share no state and can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace libsarvmono.Tests
{
    public class clsPruebasHuellas
    {
        [Fact]
        public void GetListFromCSV_LeeCadaLineaEnOrdenYRechazaUnaLineaMala()
        {
            // The first line ends in \r\n, so the parse depends on Trim removing the \r. The empty
            // middle line is skipped. ulong.MaxValue shows that the hash column takes the full
            // unsigned range.
            List<clsHashColor> lst = clsHashColorOperations.GetListFromCSV("1,0,18446744073709551615,10,20,30\r\n\n2,3,42,255,0,7\n");
            Assert.Equal(2, lst.Count);
            Assert.Equal(new[] { 1, 0 }, new[] { lst[0].IDFrame, lst[0].ID });
            Assert.Equal(ulong.MaxValue, lst[0].Hash);
            Assert.Equal(new[] { 10, 20, 30 }, new[] { lst[0].Red, lst[0].Blue, lst[0].Green });
            Assert.Equal(new[] { 2, 3, 255, 0, 7 }, new[] { lst[1].IDFrame, lst[1].ID, lst[1].Red, lst[1].Blue, lst[1].Green });
            Assert.Equal(42UL, lst[1].Hash);

            // One bad field makes the whole result null, even after a good line. A line with only
            // three fields fails too, because reading datos[3] throws inside the try.
            Assert.Null(clsHashColorOperations.GetListFromCSV("1,0,42,10,20,30\n2,0,no_es_hash,10,20,30\n"));
            Assert.Null(clsHashColorOperations.GetListFromCSV("1,0,42\n"));
        }

        [Fact]
        public void Similarity_EsElPorcentajeDeBitsIguales()
        {
            Assert.Equal(100, clsHashColor.Similarity(0xF0F0UL, 0xF0F0UL));
            // One bit differs: (64 - 1) * 100 / 64 = 98.4375.
            Assert.Equal(63 * 100d / 64, clsHashColor.Similarity(0UL, 1UL << 63));
            Assert.Equal(0, clsHashColor.Similarity(0UL, ulong.MaxValue));
            // 0xFFFFFFFF against 0 differs in 32 bits, so (64 - 32) * 100 / 64 = 50.
            Assert.Equal(50, clsHashColor.Similarity(new clsHashColor { Hash = 0xFFFFFFFFUL }, new clsHashColor { Hash = 0UL }));
        }

        [Fact]
        public void clsFileHash_TextoIdaYVueltaOrdenadoYGetIDDelNombre()
        {
            List<clsFileHash> lst = new List<clsFileHash>
            {
                new clsFileHash(7, 700UL) { ID = 2 },
                new clsFileHash(9, 900UL) { ID = 1 },
                new clsFileHash(3, 300UL) { ID = 1 },
            };
            string texto = clsFileHash.ConvertListToText(lst);
            // The entries come out sorted by ID and then by IDFrame. Each is written as
            // IDFrame,ID,Hash and ends with a semicolon.
            Assert.Equal("3,1,300;9,1,900;7,2,700;", texto);
            // The trailing entry "malo,1" is dropped instead of failing the read, so only the
            // three written entries come back, in text order.
            List<clsFileHash> leida = clsFileHash.ConvertTextToList(texto + "malo,1;");
            Assert.Equal(new[] { 3, 9, 7 }, leida.Select(o => o.IDFrame));
            Assert.Equal(new[] { 300UL, 900UL, 700UL }, leida.Select(o => o.Hash));

            // Here IDFrame comes from the path as 125, the trailing number and not the 5 before
            // it. A name with no number gives 0.
            Assert.Equal(125, new clsFileHash("/tmp/canal_5_125.jpg", 1UL).IDFrame);
            Assert.Equal(0, new clsFileHash("/tmp/sin_numero.jpg", 1UL).IDFrame);
        }

        [Fact]
        public void clsCompare_Compare_AvanzaDesdeLasSemillasHastaElFinDeLaMasCorta()
        {
            List<clsFileHash> muestra1 = new List<clsFileHash> { new clsFileHash(3, 0UL), new clsFileHash(1, 0UL), new clsFileHash(2, 1UL) };
            List<clsFileHash> muestra2 = new List<clsFileHash> { new clsFileHash(10, 0UL), new clsFileHash(11, 1UL), new clsFileHash(12, 3UL) };
            // Sample 1 is given out of order, yet the pairs come out by frame. Frame 2 pairs with
            // 11 (hash 1 against 1, 100). Frame 3 pairs with 12 (0 against 3, two bits apart, 62 *
            // 100 / 64 = 96.875). Frames 1 and 10 give no row.
            List<clsCompare> lst = clsCompare.Compare(muestra1, muestra2, 1, 1);
            Assert.Equal(new[] { 2, 3 }, lst.Select(o => o.ID1));
            Assert.Equal(new[] { 11, 12 }, lst.Select(o => o.ID2));
            Assert.Equal(new[] { 100, 96.875 }, lst.Select(o => o.Similitud));
        }

        [Fact]
        public void clsCompare_CompareByGrouping_GuardaLaMejorParejaYElPorcentaje()
        {
            List<clsFileHash> muestra1 = new List<clsFileHash> { new clsFileHash(1, 0UL), new clsFileHash(2, 0UL), new clsFileHash(3, ulong.MaxValue) };
            List<clsFileHash> muestra2 = new List<clsFileHash> { new clsFileHash(1, 1UL), new clsFileHash(2, 0xFFFFUL) };
            double porcentaje;
            // Two rows match muestra1's two distinct hashes. Hash 0 finds 1 at 98.4375.
            // ulong.MaxValue finds 0xFFFF at 25 (16 of 64 bits equal), which beats 1 at 1.5625.
            // The percentage of 50 fits one of the two rows reaching 90.
            List<clsCompare> lst = clsCompare.CompareByGrouping(muestra1, muestra2, 90, out porcentaje);
            Assert.Equal(2, lst.Count);
            Assert.Equal(1UL, lst[0].Huella2);
            Assert.Equal(98.4375, lst[0].Similitud);
            Assert.Equal(0xFFFFUL, lst[1].Huella2);
            Assert.Equal(25, lst[1].Similitud);
            Assert.Equal(50, porcentaje);
        }

        [Fact]
        public void StdDev_EsLaDesviacionMuestralYCeroConUnSoloValor()
        {
            double[] valores = { 2, 4, 4, 4, 5, 5, 7, 9 };
            // The squared deviations from the mean of 5 sum to 32, divided by n - 1 = 7, so this
            // is the sample form, compared to 10 decimal places.
            Assert.Equal(Math.Sqrt(32d / 7), valores.StdDev(o => o), 10);
            // A single value gives 0 instead of a division by zero.
            Assert.Equal(0, new[] { 5d }.StdDev(o => o));
        }

        [Fact]
        public void clsBloquePrograma_FramesConMargenDeTreintaSegundos()
        {
            clsBloquePrograma b = new clsBloquePrograma { HoraI = new DateTime(2026, 1, 1, 14, 10, 5), HoraF = new DateTime(2026, 1, 1, 14, 11, 0) };
            // 14:10:05 is 605 s past the hour, minus a 30 s margin, times 30 frames a second =
            // 17250. 14:11:00 is 660 s plus 30, giving 20700.
            Assert.Equal((605 - 30) * 30, b.IDFrameI);
            Assert.Equal((660 + 30) * 30, b.IDFrameF);
        }
    }
}
