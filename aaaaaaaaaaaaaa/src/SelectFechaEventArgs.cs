/*
 * Packages a date and an integer as event data for handlers to read; both values are set once by
 * the constructor and exposed only through getters, so they cannot change afterwards.
 */
using System;

namespace aaaaaaaaaaaaaa
{
    public class SelectFechaEventArgs : EventArgs
    {
        private DateTime _fecha;
        private int _tipo;

        public SelectFechaEventArgs(DateTime fecha, int tipo)
        {
            _fecha = fecha;
            _tipo = tipo;
        }

        public DateTime Fecha
        {
            get
            {
                return _fecha;
            }
        }

        public int Tipo
        {
            get
            {
                return _tipo;
            }
        }
    }
}
