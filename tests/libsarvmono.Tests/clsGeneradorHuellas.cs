using System;
using System.Collections.Generic;
using System.Linq;

namespace libsarvmono.Tests
{
    /// <summary>
    /// Makes fingerprints as video gives them: scenes of 20 to 40 frames in which each region's hash
    /// flips one or two bits a frame, and a new scene starts from new random hashes and colours.
    /// </summary>
    public static class clsGeneradorHuellas
    {
        public static readonly int[] Regiones = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 99 };

        public static List<clsHashColor> Generar(Random r, int Frames)
        {
            List<clsHashColor> lst = new List<clsHashColor>();
            byte[] bytes = new byte[8];
            ulong[] hashes = new ulong[Regiones.Length];
            int[] colores = new int[Regiones.Length * 3];
            int FinEscena = 0;
            for (int f = 1; f <= Frames; f++)
            {
                bool Nueva = f > FinEscena;
                if (Nueva)
                {
                    FinEscena = f + r.Next(20, 41);
                }
                for (int i = 0; i < Regiones.Length; i++)
                {
                    if (Nueva)
                    {
                        r.NextBytes(bytes);
                        hashes[i] = BitConverter.ToUInt64(bytes, 0);
                        for (int c = 0; c < 3; c++)
                        {
                            colores[i * 3 + c] = r.Next(256);
                        }
                    }
                    else
                    {
                        for (int b = r.Next(1, 3); b > 0; b--)
                        {
                            hashes[i] ^= 1UL << r.Next(64);
                        }
                    }
                    lst.Add(new clsHashColor { IDFrame = f, ID = Regiones[i], Hash = hashes[i], Red = colores[i * 3], Blue = colores[i * 3 + 1], Green = colores[i * 3 + 2] });
                }
            }
            return lst;
        }

        /// <summary>
        /// A recording of Frames frames with a version of FramesVersion frames copied over it so
        /// that the version's first frame stands at FrameInicio; frames before the recording's
        /// first one are left out.
        /// </summary>
        public static List<clsHashColor> GenerarConVersion(Random r, int Frames, int FramesVersion, int FrameInicio, out List<clsHashColor> Version)
        {
            List<clsHashColor> Grabacion = Generar(r, Frames);
            Version = Generar(r, FramesVersion);
            foreach (clsHashColor v in Version.Where(o => FrameInicio + o.IDFrame > 1))
            {
                clsHashColor g = Grabacion[(FrameInicio + v.IDFrame - 2) * Regiones.Length + Array.IndexOf(Regiones, v.ID)];
                g.Hash = v.Hash;
                g.Red = v.Red;
                g.Blue = v.Blue;
                g.Green = v.Green;
            }
            return Grabacion;
        }

        public static string ATexto(List<clsHashColor> lst)
        {
            return string.Join("\n", lst.Select(h => h.IDFrame + "," + h.ID + "," + h.Hash + "," + h.Red + "," + h.Blue + "," + h.Green)) + "\n";
        }
    }
}
