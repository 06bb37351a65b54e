/*
 * Finds the business class named Negocio. plus the name of T plus NE (for T EquipamientoRetirado,
 * Negocio.EquipamientoRetiradoNE), creates a fresh instance with its parameterless constructor and
 * returns its GetAll result. Any failure, such as no class by that name, returns null instead of
 * throwing.
 */
using BaseNegocio;
using Data;
using Datos;
using System;
using System.Collections.Generic;

namespace Negocio
{
    public class GenericNE<T> :BaseNE<T>
    {
        public GenericNE()
            : base()
        {
            this.Iniciar();
        }

        public override List<T> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            try
            {
                Type type = typeof(T);
                String strNombre = type.Name.ToString();
                String strClaseNE = strNombre + "NE";
                Type oType = Type.GetType("Negocio." + strClaseNE);
                BaseNE<T> oBase = (BaseNE<T>)Activator.CreateInstance(oType);
                return oBase.GetAll(filtro, orden, 0);
            }
            catch(Exception) 
            {
                return null;
            }

        }

    }
}
