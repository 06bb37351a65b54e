/*
 * Evaluates rules, each made of a condition text and an action text, against two string
 * dictionaries and writes the action results back. EjecutarAcciones runs each rule in list order
 * through EjecutarAccion. EjecutarAccion loads the rule's predefined value and its
 * AtributoRevision, then asks VerificarCondicion whether every '|'-separated comparison holds, and
 * only then parses and applies the action. Every write goes into pDicAccion, while pDicValor is
 * only read. Conditions on [R] names read pDicAccion, so a rule can see values that an earlier
 * rule in the same list wrote. The one non-assignment action, ABRIR_REG_AVERIAS, is handed to the
 * callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using Entidades;
using System.Linq;


namespace Negocio
{
    public class AccionValorPredefinidoAtribNE : BaseNegocio.BaseNE<AccionValorPredefinidoAtrib>
    {
        public Dictionary<int, ValorPredefinidoAtrib> oDicValoresPredefinidos;
        /// <summary>
        /// Callback that receives the trimmed action text. In this class EjecutarAccion calls it
        /// only for ACCION_ABRIR_REG_AVERIAS, and only when a callback was supplied.
        /// </summary>
        public delegate void EjecutarComandoAccion(string pAccion);
        /// <summary>
        /// Action text that, once trimmed, triggers the callback instead of writing a value. It
        /// contains none of the operator characters, so the action parser never splits it.
        /// </summary>
        public const string ACCION_ABRIR_REG_AVERIAS = "ABRIR_REG_AVERIAS";
        /// <summary>
        /// Set once by the constructor and may be null. When it is null, ABRIR_REG_AVERIAS is
        /// accepted but does nothing.
        /// </summary>
        private EjecutarComandoAccion _delegadoacciones;
        /// <summary>
        /// Each instance creates its own lookup helpers. AtributoRevisionNE resolves [R] names by
        /// code or name and loads each rule's attribute, ConfTipoEqNE resolves [NR] names, and
        /// ValorPredefinidoAtribNE loads the predefined value a rule belongs to.
        /// </summary>
        private AtributoRevisionNE oAtributoRevisionNE = new  AtributoRevisionNE();
        private ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
        private ValorPredefinidoAtribNE oValorPredefinidoAtribNE = new ValorPredefinidoAtribNE();

        /// <summary>
        /// Compared as ints with AtributoRevision.TipoValores in the '+' action. ListaValores (0)
        /// adds numbers and Fecha (1) adds months or years to a date; any other TipoValores makes
        /// '+' write nothing.
        /// </summary>
        enum eTipoValores { ListaValores, Fecha };
        enum eTipoCampoAccion { NoRevisable, Revisable };
        /// <summary>
        /// Order matters. A condition without "&lt;&gt;" is split on each whole entry, so "&gt;=" and
        /// "&lt;=" are tried before "=", "&gt;" and "&lt;". Actions, and conditions with "&lt;&gt;",
        /// are split on the first character of each entry, so "&lt;&gt;" splits on '&lt;' and leaves
        /// '&gt;' at the start of the right-hand side, where it is stripped later.
        /// </summary>
        private string[] _operadores = new string[] { "<>", ">=", "<=", "=", ">", "<", "+", "-", "*", "/" };

        /// <summary>
        /// Iniciar runs before the callback is stored, and the callback may be null.
        /// </summary>
        public AccionValorPredefinidoAtribNE(EjecutarComandoAccion pDelegadoRegistroAnomalia)
        {
            Iniciar();
            _delegadoacciones = pDelegadoRegistroAnomalia;
        }

        public bool IsNumeric(object Expression)
        {
            bool IsNum;

            double retNum;

            IsNum = Double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
            return IsNum;
        }
        /// <summary>
        /// Returns true only when every '|'-separated piece of ExpresionCondicion is met: it counts
        /// matches and compares the count with the number of pieces. Empty pieces count as met, so
        /// an empty condition is always true, and "A&gt;5||B=1" depends only on its two real
        /// comparisons. A piece whose value is null, or whose operator ('*' or '/') has no case in
        /// the switch, adds no match and makes the result false. pValorPredifinido appears only in
        /// error messages.
        /// </summary>
        private bool VerificarCondicion(AccionValorPredefinidoAtrib pAccionValorPredefinido, string pValorPredifinido, ref Dictionary<string, string> pDicAccion, ref Dictionary<string, string> pDicValor, int pIdTipoEquipamiento)
        {
            string[] arlExpresiones = pAccionValorPredefinido.ExpresionCondicion.ToString().Split('|');
            string[] arlComparaciones = null;
            string strValorPredifinido = "";
            string strOperador = "";
            string strValorRegistrar = "";
            string strValor = null;
            int intCantidadComparaciones = 0;
            // Starts true and is cleared by the first piece in the whole call that splits; it is
            // not reset for later pieces.
            bool bExisteOperador = true;
            object pAtributo = null;
            // Date rules compare against today's date at midnight, read once per call.
            DateTime dtFechaActual = DateTime.Today;
            foreach (string strExpresion in arlExpresiones)
            {
                if (strExpresion != "")
                {
                    foreach (string strOperadorAux in _operadores)
                    {
                        // The first operator that gives exactly two pieces wins, with or without
                        // "<>" present. For example, "[R]TEMP>5" gives left "[R]TEMP", operator ">"
                        // and value "5".
                        if (strExpresion.IndexOf("<>") != -1)
                        {
                            arlComparaciones = strExpresion.Split(strOperadorAux.ToCharArray()[0]); ;
                            if (arlComparaciones != null && arlComparaciones.Length == 2)
                            {
                                strValorPredifinido = arlComparaciones[0].Trim();
                                strOperador = strOperadorAux.Trim();
                                // Every '<' and '>' is removed from the right side, so a compared
                                // value can never contain those characters.
                                strValorRegistrar = arlComparaciones[1].Trim().Replace("<", "").Replace(">", "").Trim();
                                bExisteOperador = false;
                                break;
                            }

                        }
                        else
                        {
                            arlComparaciones = strExpresion.Split(new string[] { strOperadorAux }, StringSplitOptions.None);
                            if (arlComparaciones != null && arlComparaciones.Length == 2)
                            {
                                strValorPredifinido = arlComparaciones[0].Trim();
                                strOperador = strOperadorAux.Trim();
                                strValorRegistrar = arlComparaciones[1].Trim().Replace("<", "").Replace(">", "").Trim();
                                bExisteOperador = false;
                                break;
                            }

                        }
                    }
                    // Throws only while no piece in this call has found an operator yet.
                    if (bExisteOperador)
                    {
                        throw new Exception("El formato de la expresion de condicion " + strOperador + " no es valida");
                    }
                    // '+' and '-' are refused in conditions. '*' and '/' are not refused here, but
                    // no comparison case exists for them, so such a piece is simply not met.
                    if (strOperador == "+" | strOperador == "-")
                    {
                        throw new Exception("La expresion de condicion " + strExpresion + " no puede contener operadores aritmeticos");
                    }
                    // [NR] names read pDicValor with the prefix removed and the name trimmed, and
                    // resolve their attribute as a ConfTipoEq by NombreAtributo, with single
                    // quotes doubled inside the filter. A missing key makes the Dictionary indexer
                    // throw KeyNotFoundException.
                    if (strValorPredifinido.StartsWith("[NR]"))
                    {

                        strValor = pDicValor[strValorPredifinido.Replace("[NR]", "").Trim()];
                        pAtributo = oConfTipoEqNE.BuscarEntidad("NombreAtributo='" + strValorPredifinido.Replace("[NR]", "").Trim().Replace("'", "''") + "'");


                    }
                    else
                    {

                        // Any other name, with "[R]" removed, reads pDicAccion, and so does a name
                        // with no prefix. Its attribute is resolved as an AtributoRevision for
                        // this equipment type, first by code and then by name.
                        strValor = pDicAccion[strValorPredifinido.Replace("[R]", "")];

                        pAtributo = oAtributoRevisionNE.BuscarAtributoPorCodigo(strValorPredifinido.Replace("[R]", ""), pIdTipoEquipamiento);
                        if (pAtributo == null)
                        {
                            pAtributo = oAtributoRevisionNE.BuscarAtributoPorNombre(strValorPredifinido.Replace("[R]", ""), pIdTipoEquipamiento);

                        }
                    }
                    // A pDicAccion entry stored under the full prefixed text, such as "[NR]FECHA",
                    // overrides the value read above for either kind of name.
                    if (pDicAccion.ContainsKey(strValorPredifinido))
                    {
                        strValor = pDicAccion[strValorPredifinido];
                    }
                    // A null stored value skips the comparison, so the piece counts as not met.
                    if (strValor != null)
                    {

                        switch (strOperador)
                        {
                            // '>' on dates means the period has run out: the base date plus the
                            // period is already before today. For example, a stored date D with
                            // "6M" matches once today is later than D plus six months.
                            case ">":
                                // The attribute's runtime type picks the branch. A ConfTipoEq,
                                // found for [NR] names, uses date formulas only when IdObjTipoDato
                                // is 5 and otherwise adds no match. Any other attribute is tested
                                // first as a date and then as a number.
                                if (pAtributo.GetType().Name == "ConfTipoEq")
                                {
                                    if (((ConfTipoEq)pAtributo).IdObjTipoDato == 5)
                                    {
                                        // The right side is a count followed by a unit, optionally
                                        // followed by "&" and an [NR] name. With that name, the
                                        // base date is pDicValor's value for it instead of this
                                        // attribute's value. A unit of A adds years; otherwise 'M'
                                        // is removed and the rest is read as months, so a bare "6"
                                        // also means six months.
                                        string[] arlOperacion = strValorRegistrar.Split('&');
                                        string strExpresionFormulaFecha = arlOperacion[0];
                                        string strValorAuxiliar = "";
                                        if (arlOperacion.Length > 1)
                                        {
                                            strValorAuxiliar = arlOperacion[1];
                                        }
                                        // A second part that does not start with [NR] leaves this
                                        // piece unmatched.
                                        if (strValorAuxiliar != "")
                                        {
                                            if (strValorAuxiliar.StartsWith("[NR]"))
                                            {
                                                DateTime dtFechaAux = Convert.ToDateTime(pDicValor[strValorAuxiliar.Replace("[NR]", "")]);
                                                if (strExpresionFormulaFecha.EndsWith("A"))
                                                {
                                                    dtFechaAux = dtFechaAux.AddYears(Convert.ToInt32(strExpresionFormulaFecha.Replace("A", "")));
                                                }
                                                else
                                                {
                                                    dtFechaAux = dtFechaAux.AddMonths(Convert.ToInt32(strExpresionFormulaFecha.Replace("M", "")));
                                                }
                                                if (dtFechaActual > dtFechaAux)
                                                {
                                                    intCantidadComparaciones++;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            DateTime dtFechaAux;
                                            // An empty stored value uses today as the base, so a
                                            // zero or positive period can never have run out and
                                            // the piece stays unmatched.
                                            if (strValor == "")
                                            {
                                                dtFechaAux = dtFechaActual;
                                            }
                                            else
                                            {
                                                dtFechaAux = Convert.ToDateTime(strValor);
                                            }
                                            if (strExpresionFormulaFecha.EndsWith("A"))
                                            {
                                                dtFechaAux = dtFechaAux.AddYears(Convert.ToInt32(strExpresionFormulaFecha.Replace("A", "")));
                                            }
                                            else
                                            {
                                                dtFechaAux = dtFechaAux.AddMonths(Convert.ToInt32(strExpresionFormulaFecha.Replace("M", "")));
                                            }
                                            if (dtFechaActual > dtFechaAux)
                                            {
                                                intCantidadComparaciones++;
                                            }
                                        }
                                    }
                                }
                                else if (IsDate(strValor))
                                {
                                    string[] arlOperacion = strValorRegistrar.Split('&');
                                    string strOpArimetica = arlOperacion[0];
                                    // A right side that starts with '&' leaves the first part
                                    // empty, so the whole right side is used as the formula
                                    // instead.
                                    if (strOpArimetica == "")
                                    {
                                        strOpArimetica = strValorRegistrar;
                                    }
                                    string strValorAuxiliar = "";
                                    if (arlOperacion.Length > 1)
                                    {
                                        strValorAuxiliar = arlOperacion[1];
                                    }
                                    if (strValorAuxiliar != "")
                                    {
                                        if (strValorAuxiliar.StartsWith("[NR]"))
                                        {
                                            DateTime dtFechaAux = Convert.ToDateTime(pDicValor[strValorAuxiliar.Replace("[NR]", "")]);
                                            if (strOpArimetica.EndsWith("A"))
                                            {
                                                dtFechaAux = dtFechaAux.AddYears(Convert.ToInt32(strOpArimetica.Replace("A", "")));
                                            }
                                            else
                                            {
                                                dtFechaAux = dtFechaAux.AddMonths(Convert.ToInt32(strOpArimetica.Replace("M", "")));
                                            }
                                            if (dtFechaActual > dtFechaAux)
                                            {
                                                intCantidadComparaciones++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DateTime dtFechaAux = Convert.ToDateTime(strValor);
                                        if (strOpArimetica.EndsWith("A"))
                                        {
                                            int cantidad = Convert.ToInt32(strOpArimetica.Replace("A", ""));
                                            dtFechaAux = dtFechaAux.AddYears(cantidad);
                                        }
                                        else
                                        {
                                            int cantidad = Convert.ToInt32(strOpArimetica.Replace("M", ""));
                                            dtFechaAux = dtFechaAux.AddMonths(cantidad);
                                        }
                                        if (dtFechaActual > dtFechaAux)
                                        {
                                            intCantidadComparaciones++;
                                        }
                                    }
                                }
                                else if (IsNumeric(strValor))
                                {
                                    // Plain numbers are compared with '>'. A value that is neither
                                    // a date nor a number throws.
                                    if (Convert.ToDouble(strValor) > Convert.ToDouble(strValorRegistrar))
                                    {
                                        intCantidadComparaciones++;
                                    }
                                }
                                else
                                {
                                    throw new Exception("El valor " + pValorPredifinido + " no puede compararse con el valor " + strValorRegistrar + " por no tienen el mismo tipo de datos");
                                }


                                break;
                            // '>=' and '<=' compare numbers only. A non-numeric stored value
                            // throws, and double.Parse throws FormatException if the right side is
                            // not a number.
                            case ">=":
                                if (IsNumeric(strValor))
                                {
                                    if (double.Parse(strValor) >= double.Parse(strValorRegistrar))
                                    {
                                        intCantidadComparaciones++;
                                    }
                                }
                                else
                                {
                                    throw new Exception("El valor " + pValorPredifinido + " no puede compararse con el valor " + strValorRegistrar + " por no tienen el mismo tipo de datos");
                                }


                                break;
                            case "<=":
                                if (IsNumeric(strValor))
                                {
                                    if (double.Parse(strValor) <= double.Parse(strValorRegistrar))
                                    {
                                        intCantidadComparaciones++;
                                    }
                                }
                                else
                                {
                                    throw new Exception("El valor " + pValorPredifinido + " no puede compararse con el valor " + strValorRegistrar + " por no tienen el mismo tipo de datos");
                                }
                                break;
                            // For ConfTipoEq attributes with IdObjTipoDato 5, the right side
                            // "[FECHA ACTUAL]" matches when the stored date is before today. Other
                            // formulas need an [NR] auxiliary date; with one, they test the same
                            // thing as '>', namely that today is later than the auxiliary date
                            // plus the period.
                            case "<":




                                if (pAtributo.GetType().Name == "ConfTipoEq")
                                {

                                    // The break that closes this branch leaves the switch. A
                                    // ConfTipoEq with any other data type goes straight to the
                                    // final break with no match.
                                    if (((ConfTipoEq)pAtributo).IdObjTipoDato == 5)
                                    {

                                        string strExpresionFormulaFecha;
                                        string[] arlOperacion = strValorRegistrar.Split('&');
                                        strExpresionFormulaFecha = "";
                                        if (arlOperacion != null)
                                        {
                                            strExpresionFormulaFecha = arlOperacion[0];
                                        }

                                        else
                                        {
                                            strExpresionFormulaFecha = strValorRegistrar;

                                        }
                                        if (strExpresionFormulaFecha == "")
                                        {
                                            strExpresionFormulaFecha = strValorRegistrar;
                                        }
                                        if (strExpresionFormulaFecha != "[FECHA ACTUAL]")
                                        {
                                            string strValorAuxiliar = "";
                                            if (arlOperacion.Length > 1)
                                            {
                                                strValorAuxiliar = arlOperacion[1];
                                            }
                                            if (strValorAuxiliar.StartsWith("[NR]"))
                                            {
                                                DateTime dtFechaAux = Convert.ToDateTime(pDicValor[strValorAuxiliar.Replace("[NR]", "")]);
                                                if (strExpresionFormulaFecha.EndsWith("A"))
                                                {
                                                    int cantidad = Convert.ToInt32(strExpresionFormulaFecha.Replace("A", ""));
                                                    dtFechaAux = dtFechaAux.AddYears(Convert.ToInt32(strExpresionFormulaFecha.Replace("A", "")));
                                                }
                                                else
                                                {
                                                    int cantidad = Convert.ToInt32(strExpresionFormulaFecha.Replace("M", ""));

                                                    dtFechaAux = dtFechaAux.AddMonths(Convert.ToInt32(strExpresionFormulaFecha.Replace("M", "")));
                                                }
                                                if (dtFechaActual > dtFechaAux)
                                                {
                                                    intCantidadComparaciones++;
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Convert.ToDateTime throws FormatException when the
                                            // stored value is empty or is not a date.
                                            if (Convert.ToDateTime(strValor) < dtFechaActual)
                                            {
                                                intCantidadComparaciones++;
                                            }
                                        }

                                        //Se compara por fecha
                                        break;
                                    }
                                }
                                else
                                {
                                    // For other attributes, an empty stored value never matches;
                                    // unlike '>', it is not replaced by today.
                                    if (strValor != "")
                                    {
                                        if (IsDate(strValor))
                                        {
                                            string strOpArimetica;
                                            string[] arlOperacion = strValorRegistrar.Split('&');
                                            strOpArimetica = "";
                                            if (arlOperacion != null)
                                            {
                                                strOpArimetica = arlOperacion[0];
                                            }

                                            else
                                            {
                                                strOpArimetica = strValorRegistrar;

                                            }
                                            if (strOpArimetica == "")
                                            {
                                                strOpArimetica = strValorRegistrar;
                                            }
                                            string strValorAuxiliar = "";
                                            if (arlOperacion.Length > 1)
                                            {
                                                strValorAuxiliar = arlOperacion[1];
                                            }
                                            // With an [NR] auxiliary date, the test is the same as
                                            // for '>': today is later than that date plus the
                                            // period.
                                            if (strValorAuxiliar != "")
                                            {
                                                if (strValorAuxiliar.StartsWith("[NR]"))
                                                {
                                                    DateTime dtFechaAux = Convert.ToDateTime(pDicValor[strValorAuxiliar.Replace("[NR]", "")]);
                                                    if (strOpArimetica.EndsWith("A"))
                                                    {
                                                        int cantidad = Convert.ToInt32(strOpArimetica.Replace("A", ""));
                                                        dtFechaAux = dtFechaAux.AddYears(Convert.ToInt32(strOpArimetica.Replace("A", "")));
                                                    }
                                                    else
                                                    {
                                                        int cantidad = Convert.ToInt32(strOpArimetica.Replace("M", ""));

                                                        dtFechaAux = dtFechaAux.AddMonths(Convert.ToInt32(strOpArimetica.Replace("M", "")));
                                                    }
                                                    if (dtFechaActual > dtFechaAux)
                                                    {
                                                        intCantidadComparaciones++;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no auxiliary date, '<' matches while the
                                                // period is still running, that is, while today is
                                                // before the stored date plus the period. For
                                                // example, a stored date D with "1A" matches until
                                                // one year after D.
                                                DateTime dtFechaAux = Convert.ToDateTime(strValor);
                                                if (strOpArimetica.EndsWith("A"))
                                                {
                                                    int cantidad = Convert.ToInt32(strOpArimetica.Replace("A", ""));
                                                    dtFechaAux = dtFechaAux.AddYears(cantidad);
                                                }
                                                else
                                                {
                                                    int cantidad = Convert.ToInt32(strOpArimetica.Replace("M", ""));

                                                    dtFechaAux = dtFechaAux.AddMonths(cantidad);
                                                }
                                                if (dtFechaActual < dtFechaAux)
                                                {
                                                    intCantidadComparaciones++;
                                                }
                                            }


                                        }
                                        else
                                        {
                                            // Numbers are compared with '<'. A value that is
                                            // neither a date nor a number throws.
                                            if (IsNumeric(strValor))
                                            {
                                                if (Convert.ToDouble(strValor) < Convert.ToDouble(strValorRegistrar))
                                                {
                                                    intCantidadComparaciones++;
                                                }
                                            }
                                            else
                                            {
                                                throw new Exception("El valor " + pValorPredifinido + " no puede compararse con el valor " + strValorRegistrar + " por no tienen el mismo tipo de datos");

                                            }
                                        }
                                    }

                                }

                                break;
                            // '=' compares numerically when the stored value is a number, so "05"
                            // equals "5". Otherwise it compares the trimmed texts exactly, case
                            // included.
                            case "=":
                                if (IsNumeric(strValor))
                                {

                                    if (double.Parse(strValor) == double.Parse(strValorRegistrar))
                                    {
                                        intCantidadComparaciones++;
                                    }
                                }
                                else
                                {
                                    // The keyword VACIO tests for emptiness. It matches an empty
                                    // string or either of the two literal texts checked below, and
                                    // any other stored text fails.
                                    if (strValorRegistrar.ToString().Trim() != "VACIO")
                                    {
                                        if (strValor.ToString().Trim() == strValorRegistrar.ToString().Trim())
                                        {
                                            intCantidadComparaciones++;
                                        }
                                    }
                                    else
                                    {
                                        if ((strValor == "" | strValor == "01/01/0001" | strValor == "12:00:00 a.m."))
                                        {
                                            intCantidadComparaciones++;
                                        }
                                    }
                                }
                                break;
                            // '<>' is the exact negation of '=', including the VACIO test.
                            case "<>":
                                if (IsNumeric(strValor))
                                {
                                    if (Convert.ToDouble(strValor) != Convert.ToDouble(strValorRegistrar))
                                    {
                                        intCantidadComparaciones++;
                                    }

                                }
                                else
                                {
                                    if (strValorRegistrar.ToString().Trim() != "VACIO")

                                    {
                                        if (strValor.ToString().Trim() != strValorRegistrar.ToString().Trim())
                                        {
                                            intCantidadComparaciones++;
                                        }
                                    }
                                    else
                                    {
                                        if (!(strValor == "" | strValor == "01/01/0001" | strValor == "12:00:00 a.m."))
                                        {
                                            intCantidadComparaciones++;
                                        }

                                    }
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // An empty piece, produced by a leading, trailing or doubled '|', counts as
                    // met.
                    intCantidadComparaciones++;
                }
            }
            // Every piece must be met; there is no OR between pieces.
            if (intCantidadComparaciones == arlExpresiones.Length)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the rules in list order against the same two dictionaries, so a rule's condition
        /// sees what earlier rules wrote to pDicAccion. A null or empty list does nothing. The
        /// first rule that throws stops the rest, and writes already made stay in pDicAccion.
        /// </summary>
        public void EjecutarAcciones(List<AccionValorPredefinidoAtrib> pListaAcciones, ref Dictionary<string, string> pDicAccion, ref Dictionary<string, string> pDicValor, int pIdTipoEquipamiento)
        {
            try
            {
                if (pListaAcciones != null)
                {
                    if (pListaAcciones.Count > 0)
                    {
                        foreach (AccionValorPredefinidoAtrib oAccion in pListaAcciones)
                        {
                            EjecutarAccion(oAccion, ref pDicAccion, ref pDicValor, pIdTipoEquipamiento);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Parses with the current culture, so whether a text such as "03/04" counts as a date
        /// depends on the machine's settings.
        /// </summary>
        bool IsDate(String inputDate)
        {
            DateTime dt;
            if (DateTime.TryParse(inputDate, out dt))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Applies one rule. When its condition holds, ExpresionAccion is parsed into a target, an
        /// operator and a right side, and the result is written to pDicAccion. A null pDicAccion
        /// makes the method do nothing. The attribute loaded here decides how '+' behaves through
        /// its TipoValores, and its Codigo is the key for the date and [NR] copy writes.
        /// </summary>
        public void EjecutarAccion(AccionValorPredefinidoAtrib pAccionValorPredefinido, ref Dictionary<string, string> pDicAccion, ref Dictionary<string, string> pDicValor,int pIdTipoEquipamiento)
        {
            
            try
            {
                if (pDicAccion != null )
                {
                    
                    // Two lookups by id: first the predefined value this rule belongs to, then the
                    // AtributoRevision that value belongs to.
                    ValorPredefinidoAtrib oValorPredefinidoAtrib = oValorPredefinidoAtribNE.GetByID(pAccionValorPredefinido.IdObjValorPredefinidoAtrib.ToString());
                    AtributoRevision oAtributo = oAtributoRevisionNE.GetByID(oValorPredefinidoAtrib.IdObjAtributoRevision.ToString());
                    string strAccion = "";
                    if (VerificarCondicion(pAccionValorPredefinido, oValorPredefinidoAtrib.Valor,ref pDicAccion,ref pDicValor, Convert.ToInt32(pIdTipoEquipamiento)) == true)
                    {

                        strAccion = pAccionValorPredefinido.ExpresionAccion;
                        string[] arlComparaciones = null;
                        string strValorPredifinido = "";
                        string strOperador = "";
                        string strValorRegistrar = "";
                        // Like the condition parser, this stops at the first operator that gives
                        // two pieces. Text without an operator keeps its whole text as the target,
                        // unless it is ABRIR_REG_AVERIAS.
                        foreach (string strOperadorAux in _operadores)
                        {


                            // Actions always split on a single character. "[R]X=5" is caught by
                            // the '=' entry and "[R]FV + 6M" by '+', with spaces trimmed from both
                            // sides. A '>' or '<' in an action is recorded as ">=" or "<>", and no
                            // arithmetic case handles either, so a numeric right side after those
                            // operators writes nothing.
                            arlComparaciones = strAccion.Split(strOperadorAux.ToCharArray()[0]); ;
                            if (arlComparaciones != null)
                            {
                                if (arlComparaciones.Length == 2)
                                {
                                    strValorPredifinido = arlComparaciones[0].Trim();
                                    strOperador = strOperadorAux.Trim();
                                    strValorRegistrar = arlComparaciones[1].Trim();
                                    break;
                                }
                                else if (arlComparaciones.Length == 1)
                                {

                                    if (arlComparaciones[0].Trim() != ACCION_ABRIR_REG_AVERIAS)
                                    {
                                        strValorPredifinido = arlComparaciones[0].Trim();
                                    }
                                }
                            }




                        }

                        if (strValorPredifinido != "")
                        {
                            // '=' stores the right side as text without evaluating it, so "[R]X=5"
                            // stores "5".
                            if (strOperador == "=")
                            {
                                if (strValorPredifinido.StartsWith("[NR]"))
                                {


                                    // [NR] targets are resolved through ConfTipoEq, with single
                                    // quotes doubled, and are written under the NombreAtributo
                                    // stored on that entity, so the key follows the stored
                                    // spelling rather than the action text.
                                    ConfTipoEq oConTipoEq = oConfTipoEqNE.BuscarEntidad("NombreAtributo='" + strValorPredifinido.Replace("[NR]", "").Replace("'", "''") + "'");
                                    pDicAccion[oConTipoEq.NombreAtributo] = strValorRegistrar;

                                }
                                else
                                {
                                    // The key is upper-cased here but not in the arithmetic or
                                    // copy branches, so "[R]temp=5" writes "5" under "TEMP".
                                    pDicAccion[strValorPredifinido.ToUpper().Replace("[R]", "")] = strValorRegistrar.ToString().Trim();

                                }
                            }
                            else if (IsNumeric(strValorRegistrar.Trim().Replace("A", "").Replace("M", "")) == true)
                            {
                                double dValorOperacion;
                                switch (strOperador)
                                {
                                    case "+":
                                        // '+' depends on the attribute's TipoValores; a value
                                        // outside the enum writes nothing.
                                        switch (oAtributo.TipoValores)
                                        {
                                            case (int)eTipoValores.ListaValores:
                                                {
                                                    // List values add numerically to pDicValor's value
                                                    // for the target, with only "[R]" removed, and the
                                                    // sum goes to pDicAccion. For example, with
                                                    // pDicValor["X"] = "10", "[R]X+5" stores "15" in
                                                    // pDicAccion["X"].
                                                    double dValor = (Convert.ToDouble(pDicValor[strValorPredifinido.Replace("[R]", "")]) + Convert.ToDouble(strValorRegistrar));
                                                    pDicAccion[strValorPredifinido.Replace("[R]", "")] = dValor.ToString();
                                                    break;
                                                }
                                            // Expects "<target> + <digits><A|M>" separated by
                                            // single spaces. The last character is the unit, so
                                            // "12M" adds 12 months. For example, "[R]FV +
                                            // 6M" adds 6 months.
                                            case (int)eTipoValores.Fecha:
                                                {
                                                    AccionValorPredefinidoAtrib accionValorPredefinidoAtrib = pAccionValorPredefinido;
                                                    string valorAuxiliar = "";
                                                    string valorauxiliar1 = "";
                                                    string fromAuxiliar = "";
                                                    // Sentinel meaning "no condition date". The test
                                                    // below compares against it to decide whether the
                                                    // period is added.
                                                    DateTime fechaValor = Convert.ToDateTime("01/01/1950 00:00:00");
                                                    if (accionValorPredefinidoAtrib.ExpresionAccion.Trim() != "")
                                                    {
                                                        // The whole action text is split on single spaces.
                                                        // With any other spacing the tokens shift, and fewer
                                                        // than three tokens throws IndexOutOfRangeException.
                                                        string[] expresion = accionValorPredefinidoAtrib.ExpresionAccion.Split(' ');
                                                        var valor2 = "";
                                                        string caracterTiempo = "";
                                                        string strTiempo = "";


                                                        //ATRIBUTO CODIGO
                                                        valorAuxiliar = expresion[0];
                                                        //OPERACION
                                                        string valorauxiliar = expresion[1];
                                                        //EXPRESION A REGISTRARSE
                                                        valor2 = expresion[2];
                                                        // "6M" gives the amount "6" and the unit "M", while
                                                        // "2A" gives "2" and "A"; any unit other than M adds
                                                        // years.
                                                        caracterTiempo = valor2.Substring(0, valor2.Length - 1);
                                                        strTiempo = valor2.Substring(valor2.Length - 1);





                                                        // The condition is also read as three
                                                        // space-separated tokens: its date attribute, its
                                                        // operator and its right side. The right side
                                                        // replaces valor2, which is safe because the amount
                                                        // was already split out above.
                                                        if (accionValorPredefinidoAtrib.ExpresionCondicion != "")
                                                        {
                                                            string[] expresion1 = accionValorPredefinidoAtrib.ExpresionCondicion.Split(' ');
                                                            if (expresion1 != null)
                                                            {
                                                                valorauxiliar1 = expresion1[0];
                                                                fromAuxiliar = expresion1[1];
                                                                valor2 = expresion1[2];
                                                            }
                                                            // An empty condition date becomes the sentinel; any
                                                            // other value must parse as a date. Both prefixes
                                                            // are removed from the key.
                                                            if (pDicValor[valorauxiliar1.Replace("[NR]", "").Replace("[R]", "")] == "")
                                                            {
                                                                fechaValor = Convert.ToDateTime("01/01/1950 00:00:00");
                                                            }
                                                            else
                                                            {
                                                                fechaValor = Convert.ToDateTime(pDicValor[valorauxiliar1.Replace("[NR]", "").Replace("[R]", "")]);
                                                            }
                                                        }


                                                        // The target's current date comes from pDicValor, so
                                                        // an empty or non-date value makes
                                                        // Convert.ToDateTime throw.
                                                        DateTime dtValorAux = Convert.ToDateTime(pDicValor[valorAuxiliar.Replace("[NR]", "").Replace("[R]", "")]);
                                                        DateTime dtValorAGuardar = Convert.ToDateTime("01/01/1950 00:00:00");


                                                        // The period is added to the target's date when
                                                        // there is no condition, or when the condition date
                                                        // is empty and its right side is VACIO; in every
                                                        // other case the condition date itself is stored.
                                                        // With condition "[NR]FU = VACIO" and FU empty,
                                                        // "[R]FV + 6M" stores FV's date plus six months.
                                                        // With "[NR]FU <> VACIO" and FU holding a date E, it
                                                        // stores E.
                                                        if ((fechaValor == Convert.ToDateTime("01/01/1950 00:00:00") & valor2 == "VACIO") || accionValorPredefinidoAtrib.ExpresionCondicion == "")
                                                        {
                                                            if (strTiempo == "M")
                                                            {
                                                                dtValorAGuardar = dtValorAux.AddMonths(Convert.ToInt32(caracterTiempo));
                                                            }
                                                            else
                                                            {
                                                                dtValorAGuardar = dtValorAux.AddYears(Convert.ToInt32(caracterTiempo));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            dtValorAGuardar = fechaValor;
                                                        }
                                                        Consola.WriteLine(oAtributo.Codigo.ToString().Trim() + " - Fecha a guardar " + dtValorAGuardar.Year + " " + dtValorAGuardar + " " + dtValorAGuardar.ToShortDateString2());
                                                        // The date is written under the attribute's trimmed
                                                        // Codigo, not under the target name from the action
                                                        // text, as DateTime.ToString() text in the current
                                                        // culture.
                                                        pDicAccion[oAtributo.Codigo.ToString().Trim()] = dtValorAGuardar.ToString();

                                                    }
                                                    break;
                                                }
                                        }

                                        break;
                                    case "-":
                                        // '-', '*' and '/' ignore TipoValores and combine
                                        // pDicValor's value for the target, with only "[R]"
                                        // removed, with the right side. Division by zero gives
                                        // infinity rather than an exception. A right side such as
                                        // "6M" passes the numeric check above but makes
                                        // double.Parse throw.
                                        dValorOperacion = (double.Parse(pDicValor[strValorPredifinido.Replace("[R]", "")]) - double.Parse(strValorRegistrar));
                                        pDicAccion[strValorPredifinido.Replace("[R]", "")] = dValorOperacion.ToString();
                                        break;
                                    case "*":
                                        dValorOperacion = (double.Parse(pDicValor[strValorPredifinido.Replace("[R]", "")]) * double.Parse(strValorRegistrar));
                                        pDicAccion[strValorPredifinido.Replace("[R]", "")] = dValorOperacion.ToString();
                                        break;
                                    case "/":
                                        dValorOperacion = (double.Parse(pDicValor[strValorPredifinido.Replace("[R]", "")]) / double.Parse(strValorRegistrar));
                                        pDicAccion[strValorPredifinido.Replace("[R]", "")] = dValorOperacion.ToString();
                                        break;
                                }
                            }
                            else
                            {

                                // Copy branch: the target's stored value moves from pDicValor into
                                // pDicAccion. An action that starts with [NR] copies only a
                                // non-empty value and writes it under the attribute's Codigo. Any
                                // other action copies the value, even an empty one, under the
                                // target name with "[R]" removed.
                                if (strAccion.StartsWith("[NR]"))
                                {
                                    strValorPredifinido = strValorPredifinido.Replace("[NR]", "");
                                 
                                        if (pDicValor[strValorPredifinido] != "")
                                        {
                                            object oValor = pDicValor[strValorPredifinido];

                                            
                                                // Values from a Dictionary<string,string> are
                                                // strings, so any non-null value takes the "string"
                                                // case.
                                                switch (oValor.GetType().Name.ToLower())
                                                {
                                                    case "datetime":
                                                        pDicAccion[oAtributo.Codigo] = Convert.ToDateTime(oValor).ToString();
                                                        break;
                                                    case "string":
                                                        pDicAccion[oAtributo.Codigo] = oValor.ToString();
                                                        break;
                                                    case "int":
                                                        pDicAccion[oAtributo.Codigo] = oValor.ToString();
                                                        break;
                                                }
                                            

                                        }
                                   

                                }
                                else
                                {
                                    strValorPredifinido = strValorPredifinido.Replace("[R]", "");
                                    string strValor = pDicValor[strValorPredifinido];

                                    pDicAccion[strValorPredifinido] = strValor.ToString();

                                }

                            }
                        }
                        else
                        {
                            // Reached when the target is empty. The abort keyword calls the
                            // callback with the trimmed text, while an empty action, or one with
                            // nothing before its operator such as "=5", throws.
                            string strAccionAux = strAccion.Trim();
                            if (strAccionAux == ACCION_ABRIR_REG_AVERIAS)
                            {
                                if (_delegadoacciones != null)
                                {
                                    _delegadoacciones(strAccion.Trim());
                                }


                            }
                            else
                            {
                                throw new Exception("El formato de la expresion " + strAccion + " no es valida");

                            }

                        }
                    }

                }


            }
            catch (Exception ex)
            {

                throw ex;
            }



        }














    }

}
