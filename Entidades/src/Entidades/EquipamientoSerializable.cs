/*
 * Holds only an integer id, with no base class and no mapping methods, unlike the other entities.
 */
using Datos;

namespace Entidades
{
	public class EquipamientoSerializable
	{		
		private int _idobjeto;

		public int IdObjeto
		{
			get { return this._idobjeto; }
			set { this._idobjeto = value; }
		}
	

		public EquipamientoSerializable()
		{
		
		}


	
	}
}
