/*
 * Provides a reflection-based base for data objects. Each instance tracks a state code from
 * eEstado and exposes an ID through a field chosen by a key name. It also reads or writes public
 * properties by name. ID builds the field name from _keyfield, so a derived class must declare a
 * matching field. Property reads by name try Fasterflect first and fall back to plain reflection.
 * ChangedState moves a loaded object to Modificada when a value differs, and Tag carries any
 * object the caller attaches.
 */
using Android.OS;
using System;

namespace Datos
{
    public abstract class Base<T> : Java.Lang.Object, IBase
    {
        /// <summary>
        /// Name of the key member without its leading underscore; IBase.ID prepends "_" to find the
        /// field.
        /// </summary>
        public string _keyfield = "";
        /// <summary>
        /// Every instance starts as Nueva; the public Estado setter or ChangedState change it
        /// afterwards.
        /// </summary>
        protected int _estado = (int)eEstado.Nueva;
        protected int _idobjeto = 0;

        public enum eEstado
        {
            Nueva = 0,
            Existente = 1,
            Modificada=2,
            Eliminada=3
        }
        private bool _disposed = false;

        public Base()
        {
        }

        public Base(string pKeyField)
        {
            _keyfield = pKeyField;
        }
          

        /// <summary>
        /// Retorna el id del elemento
        /// </summary>
        object IBase.ID
        {
            get
            {
                // Looks up the field "_" + _keyfield, so _keyfield "Codigo" reads the field
                // "_Codigo". GetField without flags finds only public fields, and if none matches
                // it returns null and the GetValue call throws.
                return this.GetType().GetField("_" + _keyfield).GetValue(this);
            }
            set
            {
                this.GetType().GetField("_" + _keyfield).SetValue(this, value);
            }
        }
        /// <summary>
        /// Determina el estado del objeto
        /// </summary>
        public int Estado
        {
            get { return _estado; }
            set { _estado = value; }
        }


        private object _tag;
        public object Tag
        {
            get { return _tag; }
            set { _tag = value;
            }
        }


        internal bool IsStringEmpty(string str)
        {
            // A null string returns false, while "" or a whitespace-only string returns true.
            return str != null && (str.Trim().Length == 0);
        }

        public void SetValor(string pPropiedad, object pValor)
        {
        }


        /// <summary>
        /// Returns null unless a derived class overrides it.
        /// </summary>
        public virtual object GetValor(string pPropiedad)
        {
            return null;
        }



        public void SetPropertyValue(string pPropiedad, object pValor)
        {
            try
            {
                this.GetType().GetProperty(pPropiedad, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).SetValue(this, pValor);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }


        public object GetPropertyValue(string pPropiedad)
        {
            try
            {
                System.Type t = this.GetType();

                try
                {
                    Fasterflect.MemberGetter getter  = null;
                    // A null or empty name leaves getter null, so the code falls through to the
                    // PropertyInfo lookup below.
                    if (!string.IsNullOrEmpty(pPropiedad))
                        getter = Fasterflect.Reflect.PropertyGetter(t, pPropiedad, (Fasterflect.FasterflectFlags)(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public));
                    if (getter != null)
                    {
                        return getter.Invoke(this);
                    }
                    else
                    {
                        // Thrown only to reach the catch, which retries the read with standard
                        // reflection.
                        throw new Exception("usar metodo anterior");
                    }
                }
                catch (Exception)
                {
                    // Any failure above lands here, including one thrown by the property getter
                    // itself, so the getter may run twice. A missing property yields null instead
                    // of an error.
                    System.Reflection.PropertyInfo property = t.GetProperty(pPropiedad, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    if (property != null)
                    {
                        return property.GetValue(this, null);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public Type GetPropertyType(string pPropiedad)
        {
            try
            {
                System.Type t = this.GetType();

                System.Reflection.PropertyInfo property = t.GetProperty(pPropiedad, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (property != null)
                {
                    return property.PropertyType;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }


        /// <summary>
        /// Compara los valores pasado y devuelve  el estado del objeto
        /// </summary>
        /// <param name="pValor"></param>
        /// <param name="pValorNuevo"></param>
        internal void ChangedState(object pValor, object pValorNuevo)
        {
            // Only an object in Existente changes state; Nueva, Modificada and Eliminada are left
            // as they are.
            if (_estado == (int)Base<T>.eEstado.Existente & pValor != pValorNuevo)
            {
                _estado = (int)Base<T>.eEstado.Modificada;
            }
        }
 

    }
}
