/*
 * Asks at the console for this machine's role and storage settings, and keeps them as JSON in the
 * user's home folder. Get returns the saved settings, or runs the setup questions when no file
 * exists yet. Set starts from any saved file, refreshes OS, then asks for the role, the common
 * fields and the fields for that role. It writes the JSON, builds the working folders through
 * clsVariables.Start, publishes the result in clsVariables.param and then calls
 * clsUtilidades.CrearIDComputadora. Any rejected answer makes Set call itself again from the first
 * question.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace libsarvmono
{
    /// <summary>
    /// Son los parametros de esta computadora
    /// </summary>
    public class clsParametrosComputadora
    {

        /// <summary>
        /// Lives directly in the home folder. Its name differs from the file used by
        /// clsParametrosGenerales, so the two settings sets never overwrite each other.
        /// </summary>
        public static string ArchivoParamGenerales = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "param_generales_computadora1.txt");
        public string OS { get; set; }
        public string IDComputadora { get; set; }
        public int TipoComputadora { get; set; }
        public int IDPais { get; set; }
        public int DiasMPG { get; set; } //Cuantos dias se mantendran los archivos MPG en disco
        public int DiasMP4 { get; set; } //Cuantos dias se mantendran los archivos MP4 en disco
        public string IPLocal { get; set; }
        public string DirGrabacion { get; set; }
        public string DirMPG_1 { get; set; }
        public string DirMPG_2 { get; set; }
        public string DirMP4_1 { get; set; }
        public string DirMP4_2 { get; set; }
        /// <summary>
        /// Only role 1 asks for this list. Other roles keep whatever the loaded file held.
        /// </summary>
        public List<int> lista_medios { get; set; }
        /// <summary>
        /// Set never assigns this list. It keeps what the loaded file held, or null when there was
        /// no file.
        /// </summary>
        public List<Tuple<int, int, int, string>> lista_medios_canales { get; set; }
        public string ArchivoDBGrabacion { get; set; }
        /// <summary>
        /// IP_Parent and IP_Reproceso are never asked. They keep loaded values or stay null.
        /// </summary>
        public string IDComputadora_Parent {get;set;}
        public string IP_Parent {get;set;}
        public string IDComputadora_Reproceso { get; set; }
        public string IP_Reproceso {get;set;}
        public int DiasAnteriores { get; set; }
       
        

        public static clsParametrosComputadora Set()
        {
            // With no saved file, the empty list makes roles other than 1 save an empty list
            // instead of null.
            clsParametrosComputadora p = new clsParametrosComputadora();
            p.lista_medios = new List<int>();
            if (File.Exists(ArchivoParamGenerales))
            {
                string strJSON = File.ReadAllText(ArchivoParamGenerales);
                // Deserializing replaces p, so lista_medios becomes whatever the file held until
                // role 1 asks for it again.
                p = JsonConvert.DeserializeObject<clsParametrosComputadora>(strJSON);
            }
            // Always taken from the running system, overriding any value in the file.
            p.OS = Environment.OSVersion.ToString();
            Console.WriteLine("Vamos a establecer los parametros de esta computadora");
            Console.WriteLine("Que tipo de Maquia es:");
            Console.WriteLine("1 --> Grabacion ( Padre )");
            Console.WriteLine("2 --> Huellas ( Hijo )");
            Console.WriteLine("3 --> Reproceso ( Hijo )");
            Console.WriteLine("4 --> Proceso Versiones MPG a Huellas ( Cloud )");
            Console.WriteLine("5 --> Proceso Versiones MPG a Mp4 ( Cloud )");

            //Primero el tipo de computadora 
            string strValor = Console.ReadLine();
            // Reused for every numeric answer, so it holds only the latest parsed value.
            int intValor = 0;
            // On bad input Set starts over from the first question and its result is returned.
            if (!Int32.TryParse(strValor, out intValor))
            {
                Console.WriteLine("Su opcion no es permitida!!");
                // Each retry reads the file again and discards every answer typed so far. Each bad
                // answer adds one more nested call.
                return Set();

            }
            // Any integer is accepted. Values other than 1, 2 and 3, such as 4, 5 or 7, skip every
            // role-specific question.
            p.TipoComputadora = intValor;


            Console.WriteLine("Esta computadora se configura para " + Environment.OSVersion.ToString());
            Console.WriteLine("Cual es el Nombre ( IDComputadora ) que desea darle a esta maquina");
            // Any text is accepted, including an empty line.
            p.IDComputadora = Console.ReadLine();
            Console.WriteLine("Cual es el IDPais?");
            strValor = Console.ReadLine();
            if (!Int32.TryParse(strValor, out intValor))
            {
                Console.WriteLine("Su opcion no es permitida!!");
                return Set();

            }
            p.IDPais = intValor;
            Console.WriteLine("Cual es el IP de esta computadora?");
            // Not checked for format.
            p.IPLocal = Console.ReadLine();

            //Si es Maquina de Grabacion
            if (p.TipoComputadora == 1)
            {
                Console.WriteLine("Segun el tamano de su disco duro,cuantos dias debe guardar los MPG? (Ideal 12 )");
                strValor = Console.ReadLine();
                if (!Int32.TryParse(strValor, out intValor))
                {
                    Console.WriteLine("Su opcion no es permitida!!");
                    return Set();

                }
                p.DiasMPG = intValor;

                Console.WriteLine("Segun el tamano de su disco duro,cuantos dias debe guardar los MP4? (Ideal 45 )");
                strValor = Console.ReadLine();
                if (!Int32.TryParse(strValor, out intValor))
                {
                    Console.WriteLine("Su opcion no es permitida!!");
                    return Set();

                }
                p.DiasMP4 = intValor;


                Console.WriteLine("Coloque la direccion del direcctorio donde se graban los archivos MPG ( El directorio debe existir ya )");
                strValor = Console.ReadLine();
                // The folder must already exist. A missing path restarts the whole setup.
                if (!Directory.Exists(strValor))
                {
                    Console.WriteLine("Su opcion no es permitida!!");
                    return Set();

                }
                p.DirGrabacion = strValor;

                Console.WriteLine("Coloque la direccion del directorio donde se guardan los archivos MPG despues de procesados ( Backup ) ( El directorio debe existir ya )");
                strValor = Console.ReadLine();
                if (!Directory.Exists(strValor))
                {
                    Console.WriteLine("Su opcion no es permitida!!");
                    return Set();

                }
                p.DirMPG_1 = strValor;

                Console.WriteLine("Si la computadora tiene 2 discos duros, coloque la direccion del segundo directorio MPG, si no lo tiene, puede dejarlo en blanco");
                strValor = Console.ReadLine();
                // A blank or nonexistent entry falls back to the first MPG folder. For role 1 both
                // fields therefore end up holding an existing path.
                if (Directory.Exists(strValor))
                {
                    p.DirMPG_2 = strValor;
                }
                else
                {
                    p.DirMPG_2 = p.DirMPG_1;
                }

                Console.WriteLine("Coloque la direccion del directorio donde se guardan los archivos MP4 despues de procesados ( Backup ) ( El directorio debe existir ya )");
                strValor = Console.ReadLine();
                if (!Directory.Exists(strValor))
                {
                    Console.WriteLine("Su opcion no es permitida!!");
                    return Set();

                }
                p.DirMP4_1 = strValor;


                Console.WriteLine("Si la computadora tiene 2 discos duros, coloque la direccion del segundo directorio MP4, si no lo tiene, puede dejarlo en blanco");
                strValor = Console.ReadLine();
                if (Directory.Exists(strValor))
                {
                    p.DirMP4_2 = strValor;
                }
                else
                {
                    // Same fallback as DirMPG_2: a blank answer makes both MP4 fields point to
                    // DirMP4_1.
                    p.DirMP4_2 = p.DirMP4_1;
                }

                Console.WriteLine("Coloque los IDMedios ( IDMedio de Lanrabex ) que se grabaran en esta computadora, la configuracion de las grabaciones es en otro paso.");
                Console.WriteLine("Coloque los IDMedios separados por comas ',' . Por ejemplo :  15,16,21");
                strValor= Console.ReadLine();
                // "15,16,21" gives [15,16,21]. A blank entry such as a trailing comma fails
                // TryParse, and Set starts over. The answer replaces any list loaded from the file.
                p.lista_medios = new List<int>();
                // TryParse accepts surrounding spaces, so "15, 16" works. A blank line gives one
                // empty piece and restarts Set.
                string[] arrMedios = strValor.Split(',');
                // Duplicates are kept: "15,15" adds 15 twice.
                foreach (string s in arrMedios) 
                {
                    if (!Int32.TryParse(s, out intValor))
                    {
                        Console.WriteLine("Su opcion no es permitida!!");
                        return Set();

                    }
                    p.lista_medios.Add(intValor);
                }

            }

            // The three role blocks are independent checks, and at most one matches because
            // TipoComputadora holds a single value.
            if (p.TipoComputadora == 2)
            {
                Console.WriteLine("Cual es el IDComputadora de la computadora maestra ( Padre ) ?");
                p.IDComputadora_Parent = Console.ReadLine();
                Console.WriteLine("Segun el tamano de su disco duro,cuantos dias debe guardar los MPG? (Ideal 2 )");
                strValor = Console.ReadLine();
                if (!Int32.TryParse(strValor, out intValor))
                {
                    Console.WriteLine("Su opcion no es permitida!!");
                    return Set();

                }
                p.DiasMPG = intValor;

                Console.WriteLine("Segun el tamano de su disco duro,cuantos dias debe guardar los MP4? (Ideal 5 )");
                strValor = Console.ReadLine();
                if (!Int32.TryParse(strValor, out intValor))
                {
                    Console.WriteLine("Su opcion no es permitida!!");
                    return Set();

                }
                p.DiasMP4 = intValor;

                Console.WriteLine("Cual es el IDComputadora que hace el reproceso de dias anteriores?");
                // Accepted as typed, with no check that such a machine exists.
                p.IDComputadora_Reproceso = Console.ReadLine();
                
                
            }

            // Role 3 asks only for the parent and how many days back to search. Its retention days
            // stay as loaded.
            if (p.TipoComputadora == 3)
            {
                Console.WriteLine("Cual es el IDComputadora de la computadora maestra ( Padre ) ?");
                p.IDComputadora_Parent = Console.ReadLine();
                Console.WriteLine("Cuantos dias atras debe la maquina buscar por publicidad?");
                strValor = Console.ReadLine();
                if (!Int32.TryParse(strValor, out intValor))
                {
                    Console.WriteLine("Su opcion no es permitida!!");
                    return Set();

                }
                p.DiasAnteriores = intValor;

            }

                


            Console.WriteLine("Muy Bien, ya tengo los parametros!!!");
            // The whole object is saved, so fields not asked this time carry forward from the
            // loaded file.
            string strJSON2 = JsonConvert.SerializeObject(p);
            File.WriteAllText(ArchivoParamGenerales, strJSON2);
            // Builds the folder paths and folders before the result is published in
            // clsVariables.param.
            clsVariables.Start();
            clsVariables.param = p;
            clsUtilidades.CrearIDComputadora();
            return p;
        }

        /// <summary>
        /// When the file exists, Get only deserializes it. Unlike Set, it neither calls
        /// clsVariables.Start nor assigns clsVariables.param, so callers on this path must do both.
        /// </summary>
        public static clsParametrosComputadora Get()
        {
            if (File.Exists(ArchivoParamGenerales))
            {
                string strJSON = File.ReadAllText(ArchivoParamGenerales);
                return JsonConvert.DeserializeObject<clsParametrosComputadora>(strJSON);
            }
            else
            {
                // With no saved file, this blocks on console input until a full valid set of
                // answers is given.
                return Set();
            }

        }





    }
}
