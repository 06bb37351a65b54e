/*
 * Serializable flag for whether changes were saved; every read of the flag also writes its current
 * value to Consola.
 */
using System;

namespace Datos
{
	[Serializable]
    public class ArchivoBandera
	{
        private bool _cambiosguardados = false;

		public ArchivoBandera()
		{
		}


        public bool CambiosGuardados
        {
            get
            {
                Consola.WriteLine(_cambiosguardados.ToString());
                return _cambiosguardados;
            }
            set { _cambiosguardados = value; }
        }
	}
}
