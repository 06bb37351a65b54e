using System;
using System.Data;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;

using System.Timers;
using System.Collections.Generic;
using Android.Content.Res;

using System.Threading.Tasks;
using System.Linq;
using Android.Provider;
using System.Drawing;
using Plugin.Media.Abstractions;
using System.Drawing.Imaging;

using System.Security;
using System.Security.Permissions;
using System.Threading;
using Entidades;
using System.Runtime.CompilerServices;

using Android.Text;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Timers = System.Timers;


namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// Returns the position of the material with the given id in oListMateriales. When there is
        /// no match the result equals the list's count, so for a 3-item list a missing id gives 3.
        /// </summary>
        private int BuscarPosicionLista(int pId)
        {
            try
            {
                int indice = 0;

                foreach (MaterialAsistencia oMaterial in oListMateriales)
                {
                    if (oMaterial.IdObjeto == pId)
                    {
                        break;
                    }
                    indice++;
                }
                return indice;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
