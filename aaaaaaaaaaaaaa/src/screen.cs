/*
 * Provides an Activity base whose helpers enlarge text and view geometry by a factor of 1.5 when
 * the density, read once from Consola.Density as the object is built, is below 1.5. Each layout
 * helper checks that density, picks the view's layout parameters by type (absolute, linear,
 * otherwise relative) and multiplies width, height and offsets in place. On denser screens the
 * layout helpers leave views unchanged, and text gets the requested size as given. Every helper
 * catches its own exceptions and passes only the message to Consola.MostrarError, so callers never
 * see a failure. The scaling works on the existing values, so each view should go through these
 * helpers once.
 */
using Android.OS;
using System;
using Negocio;
using Android.Widget;
using Android.App;
using Android.Content;
using Entidades;
using Newtonsoft.Json;
using System.Dynamic;
using Android.Views;
using Android.Content.PM;
using Android.Graphics;
using Android.Content.Res;
using Android.Runtime;
using Xamarin.Essentials;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Derived activities inherit these helpers. The density they compare against is fixed when the
    /// activity object is constructed, before any lifecycle method runs.
    /// </summary>
    public class screen : Activity
    {
        /// <summary>
        /// Density captured at construction. Every sizing helper compares it against 1.5 to decide
        /// whether to scale at all.
        /// </summary>
        private float intDensity;
        public screen()
        {
            // Read once here. If Consola.Density changes later, this instance keeps the value it
            // saw at creation.
            intDensity = Consola.Density;
        }

        /// <summary>
        /// Sets each listed TextView's size in density-independent pixels. Below density 1.5 the
        /// size is multiplied by 1.5, so pSize 12 becomes 18; otherwise 12 is applied unchanged. An
        /// empty list does nothing. A null entry throws inside the loop, and the catch then leaves
        /// every later entry unsized.
        /// </summary>
        public void AjustarTexto(int pSize, params TextView[] pLista)
        {
            try
            {
                float _pSize = pSize;
                foreach (TextView o in pLista)
                {
                    // The scaled value is computed from pSize, not from _pSize, so it does not
                    // compound across the loop and every item gets the same size.
                    if (intDensity < 1.5)
                    {
                        _pSize = pSize * 1.5f;
                    }
                    // Dip units let Android apply its own density conversion on top of the 1.5
                    // factor chosen above.
                    o.SetTextSize(Android.Util.ComplexUnitType.Dip, _pSize);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is passed on, with empty strings for the other two
                // arguments.
                Consola.MostrarError(ex.Message, "", "");
            }
        }

        /// <summary>
        /// Applies the EstiloTexto style resource to a single TextView, using this activity as the
        /// context. A null view is skipped, and density plays no part here.
        /// </summary>
        public void AjustarEstilo(TextView tv)
        {
            try
            {
                if (tv != null)
                {
                    tv.SetTextAppearance(this, Resource.Style.EstiloTexto);
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "");
            }
        }

        /// <summary>
        /// Scales one view's layout parameters by 1.5 when density is below 1.5. With solo_alto
        /// true, only the height and the vertical offset (Y or TopMargin) change, and width and
        /// horizontal offset keep their laid-out values. The int cast truncates, so a height of 33
        /// becomes 49, not 49.5. Scaling starts from the current values, so a second call on the
        /// same view compounds: 100 becomes 150, then 225.
        /// </summary>
        public void Ajustar(View o, Boolean solo_alto = false)
        {

            try
            {
                if (intDensity < 1.5 && o != null)
                {
                    // Absolute and linear parameters are tested explicitly, and anything else is
                    // treated as relative. Parameters of another type, or null parameters, throw
                    // at the last cast or at the field access. The catch absorbs this, and the
                    // view is left unchanged.
                    if (o.LayoutParameters is AbsoluteLayout.LayoutParams)
                    {
                        AbsoluteLayout.LayoutParams item = (AbsoluteLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.X = (int)(item.X * 1.5);
                        }
                        // Height and vertical offset are scaled whatever solo_alto says.
                        item.Height = (int)(item.Height * 1.5);
                        item.Y = (int)(item.Y * 1.5);
                    }
                    else if (o.LayoutParameters is LinearLayout.LayoutParams)
                    {
                        LinearLayout.LayoutParams item = (LinearLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        }
                        item.Height = (int)(item.Height * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                    else
                    {
                        RelativeLayout.LayoutParams item = (RelativeLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        }
                        item.Height = (int)(item.Height * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "");
            }
        }
        /// <summary>
        /// List form of Ajustar with the same per-view rules, and null entries are skipped one by
        /// one. One try wraps the whole loop, so an exception from one view stops every view after
        /// it, while views before it stay scaled. solo_alto comes first because a params array must
        /// be the last parameter.
        /// </summary>
        public void Ajustar(Boolean solo_alto, params View[] pLista)
        {
            try
            {

                // An empty call does nothing. A null array throws at the foreach and is reported
                // through the catch.
                foreach (View o in pLista)
                {
                    if (intDensity < 1.5 && o != null)
                    {
                        if (o.LayoutParameters is AbsoluteLayout.LayoutParams)
                        {
                            AbsoluteLayout.LayoutParams item = (AbsoluteLayout.LayoutParams)o.LayoutParameters;
                            if (!solo_alto)
                            {
                                item.Width = (int)(item.Width * 1.5);
                                item.X = (int)(item.X * 1.5);
                            }
                            item.Height = (int)(item.Height * 1.5);
                            item.Y = (int)(item.Y * 1.5);
                        }
                        else if (o.LayoutParameters is LinearLayout.LayoutParams)
                        {
                            LinearLayout.LayoutParams item = (LinearLayout.LayoutParams)o.LayoutParameters;
                            if (!solo_alto)
                            {
                                item.Width = (int)(item.Width * 1.5);
                                item.LeftMargin = (int)(item.LeftMargin * 1.5);
                            }
                            item.Height = (int)(item.Height * 1.5);
                            item.TopMargin = (int)(item.TopMargin * 1.5);
                        }
                        else
                        {
                            RelativeLayout.LayoutParams item = (RelativeLayout.LayoutParams)o.LayoutParameters;
                            if (!solo_alto)
                            {
                                item.Width = (int)(item.Width * 1.5);
                                item.LeftMargin = (int)(item.LeftMargin * 1.5);
                            }
                            item.Height = (int)(item.Height * 1.5);
                            item.TopMargin = (int)(item.TopMargin * 1.5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "");
            }
        }

        /// <summary>
        /// Spinner variant with no flags. Width, height and both offsets are always scaled, so a
        /// 200x40 spinner at X 10 becomes 300x60 at X 15.
        /// </summary>
        public void AjustarCombo(Spinner o)
        {
            try
            {
                if (intDensity < 1.5 && o != null)
                {
                    if (o.LayoutParameters is AbsoluteLayout.LayoutParams)
                    {
                        AbsoluteLayout.LayoutParams item = (AbsoluteLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);
                        item.X = (int)(item.X * 1.5);
                        item.Height = (int)(item.Height * 1.5);
                        item.Y = (int)(item.Y * 1.5);
                    }
                    else if (o.LayoutParameters is LinearLayout.LayoutParams)
                    {
                        LinearLayout.LayoutParams item = (LinearLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);
                        item.Height = (int)(item.Height * 1.5);
                        item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                    else
                    {
                        RelativeLayout.LayoutParams item = (RelativeLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);
                        item.Height = (int)(item.Height * 1.5);
                        item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "");
            }
        }

        /// <summary>
        /// Like Ajustar for a table row, with an extra solo_ancho flag. solo_ancho is read only
        /// when the parameters fall into the relative branch. For absolute or linear parameters,
        /// height and vertical offset are scaled regardless. With relative parameters and both
        /// flags true, nothing changes.
        /// </summary>
        public void AjustarTabla(TableRow o, Boolean solo_alto = false, Boolean solo_ancho = false)
        {
            try
            {
                if (intDensity < 1.5 && o != null)
                {
                    if (o.LayoutParameters is AbsoluteLayout.LayoutParams)
                    {
                        AbsoluteLayout.LayoutParams item = (AbsoluteLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.X = (int)(item.X * 1.5);
                        }
                        item.Height = (int)(item.Height * 1.5);
                        item.Y = (int)(item.Y * 1.5);
                    }
                    else if (o.LayoutParameters is LinearLayout.LayoutParams)
                    {
                        LinearLayout.LayoutParams item = (LinearLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        }
                        item.Height = (int)(item.Height * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                    else
                    {
                        RelativeLayout.LayoutParams item = (RelativeLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        }
                        // In this branch alone, solo_ancho keeps height and top margin at their
                        // laid-out values.
                        if (!solo_ancho)
                        {
                            item.Height = (int)(item.Height * 1.5);
                            item.TopMargin = (int)(item.TopMargin * 1.5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "");
            }
        }

        /// <summary>
        /// Scales the container's own placement within its parent, not its children. Width is
        /// always scaled. solo_ancho true skips height and both offsets, including the horizontal
        /// one. Unlike Ajustar, null layout parameters are checked before any branch, so such a
        /// view is left untouched without reaching the catch.
        /// </summary>
        public void AjustarAbsoluteLayout(AbsoluteLayout o, Boolean solo_ancho = false)
        {
            try
            {
                if (intDensity < 1.5 && o != null && o.LayoutParameters != null)
                {
                    if (o.LayoutParameters is AbsoluteLayout.LayoutParams)
                    {
                        AbsoluteLayout.LayoutParams item = (AbsoluteLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);

                        if (!solo_ancho)
                        {
                            item.Height = (int)(item.Height * 1.5);
                            item.X = (int)(item.X * 1.5);
                            item.Y = (int)(item.Y * 1.5);
                        }
                    }
                    else if (o.LayoutParameters is LinearLayout.LayoutParams)
                    {
                        LinearLayout.LayoutParams item = (LinearLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);

                        if (!solo_ancho)
                        {
                            item.Height = (int)(item.Height * 1.5);
                            item.LeftMargin = (int)(item.LeftMargin * 1.5);
                            item.TopMargin = (int)(item.TopMargin * 1.5);
                        }
                    }
                    else
                    {
                        RelativeLayout.LayoutParams item = (RelativeLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);

                        if (!solo_ancho)
                        {
                            item.Height = (int)(item.Height * 1.5);
                            item.LeftMargin = (int)(item.LeftMargin * 1.5);
                            item.TopMargin = (int)(item.TopMargin * 1.5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "");
            }
        }

        /// <summary>
        /// Scales a RelativeLayout's own width, height and offsets, with no options. Like the
        /// absolute variant, it returns untouched when the layout parameters are null. The branch
        /// follows the type of the parameters object, which need not match the class of the view
        /// itself.
        /// </summary>
        public void AjustarRelativeLayout(RelativeLayout o)
        {
            try
            {
                if (intDensity < 1.5 && o != null && o.LayoutParameters != null)
                {
                    if (o.LayoutParameters is AbsoluteLayout.LayoutParams)
                    {
                        AbsoluteLayout.LayoutParams item = (AbsoluteLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);
                        item.Height = (int)(item.Height * 1.5);
                        item.X = (int)(item.X * 1.5);
                        item.Y = (int)(item.Y * 1.5);
                    }
                    else if (o.LayoutParameters is LinearLayout.LayoutParams)
                    {
                        LinearLayout.LayoutParams item = (LinearLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);
                        item.Height = (int)(item.Height * 1.5);
                        item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                    else
                    {
                        RelativeLayout.LayoutParams item = (RelativeLayout.LayoutParams)o.LayoutParameters;
                        item.Width = (int)(item.Width * 1.5);
                        item.Height = (int)(item.Height * 1.5);
                        item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "");
            }
        }
        /// <summary>
        /// GridView counterpart of Ajustar with the same rules. Scaling happens only below density
        /// 1.5, and solo_alto limits it to height and vertical offset. Null parameters end in the
        /// catch rather than being skipped up front.
        /// </summary>
        public void AjustarGrid(GridView o, Boolean solo_alto = false)
        {
            try
            {
                if (intDensity < 1.5 && o != null)
                {
                    if (o.LayoutParameters is AbsoluteLayout.LayoutParams)
                    {
                        AbsoluteLayout.LayoutParams item = (AbsoluteLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.X = (int)(item.X * 1.5);
                        }
                        item.Height = (int)(item.Height * 1.5);
                        item.Y = (int)(item.Y * 1.5);
                    }
                    else if (o.LayoutParameters is LinearLayout.LayoutParams)
                    {
                        LinearLayout.LayoutParams item = (LinearLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        }
                        item.Height = (int)(item.Height * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                    else
                    {
                        RelativeLayout.LayoutParams item = (RelativeLayout.LayoutParams)o.LayoutParameters;
                        if (!solo_alto)
                        {
                            item.Width = (int)(item.Width * 1.5);
                            item.LeftMargin = (int)(item.LeftMargin * 1.5);
                        }
                        item.Height = (int)(item.Height * 1.5);
                        item.TopMargin = (int)(item.TopMargin * 1.5);
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, "", "");
            }
        }

    }
}
