/*
 * Declares a holder class with four public lookup dictionaries, and four delegate types nested in
 * the adapter that all share the sender and EventArgs event signature.
 */
using System;
using Android.Widget;
using Java.Lang;
using Android.Content;
using System.Data;
using Android.Views;
using System.Collections.Generic;
using Entidades;
using Android.Graphics;
using Android.OS;
using FlatUI;
using static FlatUI.FlatUI;
using Negocio;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Provider;
using Java.IO;
using BaseNegocio;
using Android.App;
using Android.Text;
using Datos;
using static Android.Views.View;
using R = Android.Resource;

namespace aaaaaaaaaaaaaa
{
    public class dicGeneralAtributos
    {
        /// <summary>
        /// Keyed by string, unlike the three int-keyed dictionaries below; fields start null until
        /// assigned.
        /// </summary>
        public Dictionary<string, ValorPredefinidoAtrib> oDicValoresPredefinidos;
        /// <summary>
        /// Maps each int key to a whole list of values, while the next dictionary holds one value
        /// per key.
        /// </summary>
        public Dictionary<int, List<ValorPredefinidoAtrib>> oDicListValoresPredefinidos;
        public Dictionary<int, ValorPredefinidoAtrib> oDicValoresPredefinidosDefecto;
        public Dictionary<int, DataRow> oDicAtributosRevision;
    }

    partial class DetalleRevisionEquipoListViewAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// These four delegates have identical signatures but are distinct types, so an instance of
        /// one cannot be assigned to a variable of another without wrapping.
        /// </summary>
        public delegate void CheckClickEventHandler(object sender, EventArgs e);
        public delegate void SetCheckEventHandler(object sender, EventArgs e);
        public delegate void SetPicturePathEventHandler(object sender, EventArgs e);
        public delegate void SetUltimoAtributoEventHandler(object sender, EventArgs e);
    }
}
