using System;
using System.Collections.Generic;

namespace libsarvmono
{
    public class clsHashColorOperations
    {
        public clsHashColorOperations()
        {
        }

        /// <summary>
        /// Reads a fingerprint file, one fingerprint a line as "IDFrame,ID,Hash,Red,Blue,Green" in
        /// decimal. Blank lines are skipped. Returns the fingerprints in file order, or null when a
        /// line does not parse.
        /// </summary>
        public static List<clsHashColor> GetListFromCSV(string Texto)
        {
            List<clsHashColor> lst = new List<clsHashColor>();
            foreach (string linea in Texto.Split('\n'))
            {
                string l = linea.Trim();
                if (l.Length == 0)
                {
                    continue;
                }
                try
                {
                    string[] datos = l.Split(',');
                    clsHashColor h = new clsHashColor();
                    h.IDFrame = Convert.ToInt32(datos[0]);
                    h.ID = Convert.ToInt32(datos[1]);
                    h.Hash = Convert.ToUInt64(datos[2]);
                    h.Red = Convert.ToInt32(datos[3]);
                    h.Blue = Convert.ToInt32(datos[4]);
                    h.Green = Convert.ToInt32(datos[5]);
                    lst.Add(h);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return lst;
        }
    }
}
