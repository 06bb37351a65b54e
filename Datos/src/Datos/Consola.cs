/*
 * Appends messages, each prefixed with the current time, to a text file in a subfolder of the
 * public Pictures directory, and ignores null, empty, "true" and "false" messages. Only the
 * RegistrarErrores flag decides whether WriteLine writes anything. Enabled and Tecnico are stored
 * settings that WriteLine does not read. The class also has a helper that checks whether a row's
 * table has a given column.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;
using System;

using  System.IO;

namespace Datos
{
    public static class Consola
    {
        /// <summary>Whether the row's table has the column.</summary>
        public static bool ExistColumnInDataRow(System.Data.DataRow pFila, string pColumna)
        {
            return pFila.Table.Columns.Contains(pColumna);
        }
        
        /// <summary>
        /// Defaults to true; the logging in WriteLine does not depend on this flag.
        /// </summary>
        public static bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public static string Tecnico
        {
            get { return _tecnico; }
            set { _tecnico = value; }
        }

        /// <summary>
        /// Wraps the public field _registrar_errores, so code can also set the field directly and
        /// skip this property.
        /// </summary>
        public static bool RegistrarErrores
        {
            get { return _registrar_errores; }
            set { _registrar_errores = value; }
        }

        public static void WriteLine(string pMensaje)
        {
            if (_registrar_errores)
            {
                // A message of "True" or "FALSE" is dropped in any letter case, but "true!" is
                // written.
                if (string.IsNullOrEmpty(pMensaje) == false && pMensaje.ToLower() != "false"  && pMensaje.ToLower() != "true")
                {

                    try
                    {
                        // Any exception from building the folder or writing the file is caught and
                        // discarded, so a failed log write does not reach the caller.
                        try
                        {


                            {

                                // The folder is looked up again on every call, and Mkdirs also
                                // creates any missing parent folders.
                                _dire = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
                                if (!_dire.Exists())
                                {
                                    _dire.Mkdirs();
                                }

                                // The second argument true opens the file for appending, so each
                                // call adds one line to the same file.
                                using (System.IO.StreamWriter outputFile2 = new System.IO.StreamWriter(_dire.Path + "/" + "telrator.txt", true))
                                { 
                                    outputFile2.WriteLine(System.DateTime.Now.ToString() + " - " + pMensaje);
                                    outputFile2.Flush();
                                    outputFile2.Close();
                                }
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                      }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }
        #region VARIABLES
        private static bool _enabled = true;
        private static string _tecnico = "";
        #endregion

        public static bool _registrar_errores = true;

        /// <summary>
        /// _dire is replaced on every write; _file is not used in this class.
        /// </summary>
        private static Java.IO.File _dire, _file;
    }
}
