using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace aaaaaaaaaaaaaa
{
    public partial class SearchAdapter
    {
        DataRow _filaElegida;

        /// <summary>The chosen row as its entity, read by the business class of the searched table
        /// ("Negocio." + table + "NE", the convention GenericNE follows).</summary>
        public object ActividadSelected
        {
            get
            {
                if (_filaElegida == null) return null;
                dynamic oNE = Activator.CreateInstance(Type.GetType("Negocio." + _tabla + "NE, Negocio", true));
                return oNE.GetByID(_filaElegida["IdObjeto"].ToString());
            }
        }

        void Seleccionar(DataRow pFila)
        {
            _filaElegida = pFila;
            SelectItemEvent?.Invocar(this, pFila);
        }

        /// <summary>The subscribers of SelectItemEvent, each called in the shape it was added with:
        /// (the adapter, the row), the chosen item as a BuscarObjeto, or (the search box, no data).</summary>
        public class Suscriptores
        {
            readonly List<Delegate> _lista;
            public Suscriptores(IEnumerable<Delegate> pLista = null) { _lista = (pLista ?? new Delegate[0]).ToList(); }

            static Suscriptores Mas(Suscriptores s, Delegate d)
            {
                return d == null ? s : new Suscriptores((s?._lista ?? new List<Delegate>()).Append(d));
            }

            public static Suscriptores operator +(Suscriptores s, SelectItemEventHandler d)
            {
                return Mas(s, d);
            }

            public static Suscriptores operator +(Suscriptores s, Action<object> d)
            {
                return Mas(s, d);
            }

            public static Suscriptores operator +(Suscriptores s, EventHandler d)
            {
                return Mas(s, d);
            }

            internal void Invocar(SearchAdapter pAdapter, DataRow pFila)
            {
                foreach (Delegate d in _lista)
                {
                    SelectItemEventHandler oHandler = d as SelectItemEventHandler;
                    Action<object> oAccion = d as Action<object>;
                    if (oHandler != null) oHandler(pAdapter, new SelectItemEventArgs(pFila));
                    else if (oAccion != null) oAccion(new BuscarObjeto { Id = pFila["IdObjeto"].ToString(), Descripcion = string.Join(" ", pAdapter._campos.Select(c => pFila[c].ToString())) });
                    else ((EventHandler)d)(pAdapter._texto, EventArgs.Empty);
                }
            }
        }
    }
}
