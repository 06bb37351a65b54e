/*
 * Keeps one shared Stopwatch for timing steps. StartClock starts it, each StopClock adds a line
 * with the elapsed time and a label, and FinishClock writes the collected summary to a new file
 * named with a timestamp, then clears the state. StartClock, StopClock and the reset in
 * FinishClock only act when bEnableClock is true; SetClock and the getters do not check it.
 * GenerarIDSincroModificacion gives an unchanged row a new GUID in its id_sincro column.
 */
using Android.OS;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Datos
{
    public static class Global
    {
      public static bool IsEnableClock()
        {
            return bEnableClock;
        }

       public static Stopwatch GetClock()
        {
            return oClock;
        }

        public static string GetSuymmary()
        {
            return sSummaryClock;
        }
        public static string GetTitle()
        {
            return sTitleClock;
        }
 

        /// <summary>
        /// Installs the caller's stopwatch and texts even when timing is disabled.
        /// </summary>
        public static void SetClock(Stopwatch pClock, string pSummary,string pTitle)
        {
            oClock = pClock;
            bClockIniciado = true;
            sSummaryClock = pSummary;
            sTitleClock = pTitle;
        }
        public static void StartClock(string pTitle)
        {
            if (bEnableClock)
            {

                // Replaces any running stopwatch, so earlier timings are lost, and the summary
                // restarts with the title as its first line.
                oClock = new Stopwatch();
                oClock.Start();
                sSummaryClock = pTitle ;
                bClockIniciado = true;
                sTitleClock = pTitle;
            }
        }

        public static void StopClock(string pTituloMedicion,bool pContinuarMidiendo=true)
        {
            if (bEnableClock)
            {
                if (oClock != null)
                {
                    oClock.Stop();
                    // An elapsed time of 65.25 seconds formats as "00:01:05.250".
                    string cad = oClock.Elapsed.ToString("hh\\:mm\\:ss\\.fff");
                    sSummaryClock += System.Environment.NewLine + cad + " - " + pTituloMedicion;

                    // Start resumes without a reset, so each later line shows the total time since
                    // StartClock, not the time since the previous StopClock.
                    if (pContinuarMidiendo) oClock.Start();
                }
            }
        }

        public static string FinishClock()
        {
            // The summary is read before the reset so the caller still gets it. When timing is
            // disabled, the state is not cleared.
            string sSummary = sSummaryClock;
            if (bEnableClock)
            {
                try
                {
                    Java.IO.File folder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
                    if (!folder.Exists())
                        folder.Mkdirs();

                    // The round-trip "o" format puts colons between the time parts; they become
                    // underscores so the text can be part of a file name.
                    string sDate = System.DateTime.Now.ToString("o").Replace(":","_");

                    // Only lower-case accented vowels in the title are replaced. The timestamp
                    // makes each file name unique, so false (overwrite) starts a new file each
                    // time.
                    using (System.IO.StreamWriter outputFile2 = new System.IO.StreamWriter(folder.Path + "/TelratorLogTime" 
                        +  sTitleClock.Replace("á","a")
                        .Replace("é","e")
                        .Replace("ó", "o")
                        .Replace("ú", "u")
                        .Replace("í", "i")
                    + "_" 
                        + sDate + ".txt", false))
                    {
                        outputFile2.WriteLine(System.DateTime.Now.ToString() + " - " + sSummary);
                        outputFile2.Flush();
                        outputFile2.Close();
                    }
                }
                catch (Exception)
                {

                }

                sSummaryClock = "";
                oClock = null;
            }
            // Cleared whether or not timing is enabled.
            bClockIniciado = false;
            return sSummary;
        }

        /// <summary>As GenerarIDSincroModificacion(pFila); the flag the screens pass changes nothing in it.</summary>
        public static void GenerarIDSincroModificacion(DataRow pFila, bool pMarca)
        {
            GenerarIDSincroModificacion(pFila);
        }

  /// <summary>
  /// Generar numero unico para identificacion de registro en caso de que se modifique un item de un registro existente
  /// </summary>
  /// <param name="pFila"></param>
  public static void                        GenerarIDSincroModificacion(DataRow pFila)
        {
            try
            {
                // Only rows still in the Unchanged state get a new id. Once the first edit makes a
                // row Modified, later calls keep its id. A null row throws inside the try, and the
                // exception is discarded.
                if (pFila.RowState == DataRowState.Unchanged)
                {
                    if (pFila.Table.Columns.Contains("id_sincro"))
                    {
                        // Each call creates a new GUID string.
                        DataRowExtensions.SetField2(pFila, "id_sincro", System.Guid.NewGuid().ToString());
                    }
                }
            }

            catch (Exception)
            {

            }
        }
    
        #region VARIABLES INTERNAS
        private static Stopwatch oClock = new Stopwatch();
        private static string sSummaryClock="";
        private static string sTitleClock="";
        private static bool bClockIniciado = false;
        /// <summary>
        /// Starts false, and nothing in this class sets it to true.
        /// </summary>
        private static bool bEnableClock = false;
        #endregion
    }
}
