/*
 * Keeps one shared holder for the app's general DataSet and its ArchivoDat, ArchivoCambios and
 * DataProvider objects, so code that has no reference to the others can reach them. Callers store
 * each object with its Set method and later read it back with the matching get method. Each getter
 * returns null until its setter has been called.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using System.Data;
using System.Net.Http;
using Plugin.FirebaseCrashlytics;

namespace aaaaaaaaaaaaaa
{
    sealed class Globals2
    {
        private static Globals2 _instance = null;

        ArchivoDat ad;
        ArchivoCambios ac;
        DataProvider dp;
        DataSet dtGeneral;

        public string test { get; set;}
        int data2 = 200;

        /// <summary>
        /// Private, so Instance() is the only way to get an object, and all fields start null.
        /// </summary>
        private Globals2()
        {
            

        }
        public DataSet getDsGeneral()
        {
            return dtGeneral;
        }
        public void SetDsGeneral(DataSet ds)
        {
            dtGeneral = ds;
        }
        public ArchivoDat getArchivoDat()
        {
            return ad;
        }
        public void SetArchivoDat(ArchivoDat ad)
        {
            this.ad = ad;
        }
        public ArchivoCambios getArchivoCambios()
        {
            return ac;
        }
        public void SetArchivoCambios(ArchivoCambios ac)
        {
            this.ac = ac;
        }
        public DataProvider getDataProvider()
        {
            return dp;
        }
        public void SetDataProvider(DataProvider dp)
        {
            this.dp = dp;
        }
        internal static Globals2 Instance()
        {
            // The first call creates the object and later calls return that same one, so a value
            // set through any caller is seen by all.
            if (_instance == null)
            {
                _instance = new Globals2();
            }

            return _instance;  
        }
    }
}
