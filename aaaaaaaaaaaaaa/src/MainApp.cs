/*
 * Android application class, registered by the Application attribute, that keeps a DataSet which
 * setData replaces; the shown code never reads it back.
 */
using System;

using Android.App;
using Entidades;

using Android.Util;
using Android.Content;
using System.Data;

namespace aaaaaaaaaaaaaa
{
    [Application]
    public class MainApp : Application
    {
        DataSet dtGeneral;
        public MainApp(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        { }

        public void setData(DataSet ds)
        {
            dtGeneral = ds;
        }

    }
}
