/*
 * Holds one equipment record, its DataRow, a revision and two lists of types and attributes;
 * extending Java.Lang.Object lets Android's Java side hold instances.
 */
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;

namespace aaaaaaaaaaaaaa
{
    public partial class GrupoEquipo : Java.Lang.Object
    {      
        public int ID;

        public Equipamiento Equipamiento = null;
        public DataRow EquipamientoDataRow = null;

        public Revision Revision = null;

        public List<ConfTipoEq> ListNoRevisable = null;
        public List<AtributoRevision> ListRevisable = null;
    }
}
