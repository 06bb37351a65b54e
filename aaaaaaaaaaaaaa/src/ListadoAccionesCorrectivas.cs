/*
 * Lists AccionCorrectiva items by inheriting all behaviour from ListadoCorrectivos, adding no
 * members of its own.
 */
using Entidades;
using Negocio;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Newtonsoft.Json;
using static Entidades.AccionCorrectiva;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The attribute registers this class in the Android manifest so it can be launched.
    /// </summary>
    [Activity]
    class ListadoAccionesCorrectivas : ListadoCorrectivos<AccionCorrectiva>
    {
    }
}
