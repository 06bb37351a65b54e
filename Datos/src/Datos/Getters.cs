/*
 * Holds a property's name, its type and a reflection getter delegate.
 */
using System;
using Datos;


using System.Reflection.Emit;

namespace Datos
{
    internal sealed class Getters
    {
        public string Name;
        public Reflection.GenericGetter Getter;
        public Type propertyType;
    }

}
