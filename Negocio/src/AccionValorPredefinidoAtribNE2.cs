/*
 * Evaluates and applies rules attached to predefined attribute values. EjecutarAcciones walks the
 * rules in list order. For each rule, EjecutarAccion loads the predefined value and its attribute,
 * then asks VerificarCondicion whether the '|'-separated condition holds against the current
 * values in pDicAccion. If it holds, the action expression is parsed: an assignment writes a value
 * under an attribute's code, an arithmetic action recomputes a value from pDicValor, and a bare
 * command word is handed to the delegate given to the constructor. Because pDicAccion is changed
 * in place, each rule sees the results of the rules before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entidades;

namespace Negocio
{
    public class AccionValorPredefinidoAtribNE2 : BaseNegocio.BaseNE<AccionValorPredefinidoAtrib>
    {
        /// <summary>
        /// Command word that, when it is the whole action expression, is forwarded to the
        /// constructor's delegate instead of being parsed as an assignment.
        /// </summary>
        public const string ACCION_ABRIR_REG_AVERIAS="ABRIR_REG_AVERIAS";
        /// <summary>
        /// Callback for command actions; it receives the trimmed action expression, such as
        /// ACCION_ABRIR_REG_AVERIAS.
        /// </summary>
        public delegate void EjecutarComandoAccion(string pAccion);
        EjecutarComandoAccion _delegadoacciones;
        /// <summary>
        /// Order matters: an expression is split on the first operator in this list that yields
        /// exactly two parts, so the two-character comparisons come before "=", "&gt;" and "&lt;".
        /// For "A&gt;=5", splitting on "&gt;=" gives "A" and "5"; if "&gt;" were tried first it
        /// would give "A" and "=5".
        /// </summary>
        string[] _operadores = new string[] { ">=", "<=", "=", ">", "<", "+","-","*","/" };
        /// <summary>
        /// Compared with the attribute's TipoValores; only ListaValores lets a "+" action change a
        /// value.
        /// </summary>
        private enum eTipoValores
        {
            ListaValores = 0,
            Fecha = 1
        }

        /// <summary>
        /// Compared with the rule's TipoAccion to choose how an "=" action is stored.
        /// </summary>
        private enum eTipoCampoAccion
        {
            NoRevisable = 0,
            Revisable = 1
        }
        /// <summary>
        /// The delegate may be null, in which case ACCION_ABRIR_REG_AVERIAS actions do nothing.
        /// </summary>
        public AccionValorPredefinidoAtribNE2(EjecutarComandoAccion pDelegadoRegistroAnomalia)
        {
            this.Iniciar(); 
            _delegadoacciones = pDelegadoRegistroAnomalia;
        }

        /// <summary>
        /// True when the value's string form parses as a double with the invariant culture and any
        /// number style; null becomes an empty string and gives false.
        /// </summary>
        public bool IsNumeric(object Expression)
        {
            bool isNum;
            double retNum;

            isNum = Double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
            return isNum;
        }

        /// <summary>
        /// Uses the same culture and styles as IsNumeric, so a value that passed IsNumeric parses
        /// here; a non-numeric comparison value in a condition still throws FormatException.
        /// </summary>
        private double ParseInvariante(string pValor)
        {
            return Double.Parse(pValor, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        /// <summary>
        /// Returns true only when every '|'-separated condition holds. Each condition is "code
        /// operator value"; the code is looked up in pDicAccion and its value compared with the
        /// literal. Empty segments count as satisfied, so an empty ExpresionCondicion (one empty
        /// segment) gives 1 == 1 and true. Example: "A&gt;5|B=SI" with A = "7" and B = "SI" counts
        /// 2 of 2 and returns true; with A = "3" it counts 1 and returns false.
        /// </summary>
        private bool VerificarCondicion(AccionValorPredefinidoAtrib pAccionValorPredefinido, string pValorPredifinido, ref Dictionary<string, string>
            pDicAccion)
        {
            string sCondiciones = pAccionValorPredefinido.ExpresionCondicion.ToString();            
            string[] splitCondiciones = sCondiciones.Split("|".ToCharArray());
            string[] splitOperador = null;
            string Codigo = "";
            string Operador = "";
            string Valor = "";
            string pValReal = null;
            int ConResul = 0;

            // ConResul counts satisfied or empty segments; at the end it is compared with the
            // total segment count.
            foreach (string sCondicion in splitCondiciones)
            {
                if (sCondicion != "")
                    {
                        foreach (string sOperador in _operadores)
                        {
                            splitOperador = sCondicion.Split(new string[] { sOperador }, StringSplitOptions.None);
                            if (splitOperador != null)
                            {
                                // Exactly two parts means this operator separates code from value;
                                // the first operator in the list that does so wins.
                                if (splitOperador.Length == 2)
                                {
                                    Codigo = splitOperador[0].Trim();
                                    Operador = sOperador.Trim();
                                    Valor = splitOperador[1].Trim();
                                    break;
                                }
                                else if (splitOperador.Length > 2)
                                {
                                    // More than two parts, as when "A=1=2" is split on "=", is a
                                    // malformed condition and throws.
                                    throw new Exception("El formato de la expresion de condicion " +Operador+" no es valida");
                                }
                            }
                        }
                        // Conditions may compare but not add or subtract. "*" and "/" are not
                        // rejected here, but they have no case below, so a condition using them is
                        // never counted and the check fails.
                        if (Operador == "+" || Operador == "-")
                        {
                            throw new Exception("La expresion de condicion "+sCondicion+" no puede contener operadores aritmeticos");
                        }
                        if (pDicAccion.ContainsKey(Codigo))
                        {
                            pValReal = pDicAccion[Codigo];
                        }

                        // When no value is known for the code, the condition is not counted, so
                        // the whole check returns false.
                        if (pValReal != null)
                        {
                            switch (Operador)
                            {
                                // Ordered comparisons need a numeric actual value and throw
                                // otherwise; the limit is parsed with ParseInvariante as well.
                                case ">":
                                    if (IsNumeric(pValReal))
                                    {
                                        if (ParseInvariante(pValReal) > ParseInvariante(Valor))
                                        {
                                            ConResul = ConResul + 1;
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("El valor " + pValorPredifinido + " no puede compararse con el valor " + Valor + " por no tienen el mismo tipo de datos");
                                    }
                                    break;
                                case ">=":
                                    if (IsNumeric(pValReal))
                                    {
                                        if (ParseInvariante(pValReal) >= ParseInvariante(Valor))
                                        {
                                            ConResul = ConResul + 1;
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("El valor " + pValorPredifinido + " no puede compararse con el valor " + Valor + " por no tienen el mismo tipo de datos");
                                    }
                                    break;
                                case "<=":
                                    if (IsNumeric(pValReal))
                                    {
                                        if (ParseInvariante(pValReal) <= ParseInvariante(Valor))
                                        {
                                            ConResul = ConResul + 1;
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("El valor " + pValorPredifinido + " no puede compararse con el valor " + Valor + " por no tienen el mismo tipo de datos");
                                    }
                                    break;
                                case "<":
                                    if (IsNumeric(pValReal))
                                    {
                                        if (ParseInvariante(pValReal) < ParseInvariante(Valor))
                                        {
                                            ConResul = ConResul + 1;
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("El valor " + pValorPredifinido + " no puede compararse con el valor " + Valor + " por no tienen el mismo tipo de datos");
                                    }
                                    break;
                                // "=" compares as numbers when the actual value is numeric, so "5"
                                // equals "5.0". Otherwise it compares the trimmed strings exactly,
                                // case included.
                                case "=":
                                    if (IsNumeric(pValReal))
                                    {
                                        if (ParseInvariante(pValReal) == ParseInvariante(Valor))
                                        {
                                            ConResul = ConResul + 1;
                                        }
                                    }
                                    else
                                    {                                        
                                        if (pValReal.ToString().Trim() == Valor.ToString().Trim())
                                        {
                                            ConResul = ConResul + 1;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // An empty segment, as from a trailing '|' in "A>5|", is counted as
                        // satisfied.
                        ConResul = ConResul + 1;
                    }
            }

            if (ConResul == splitCondiciones.Length)
            { 
                return true;
            }
            else
            { 
                return false;
            }

        }

        /// <summary>
        /// Runs the rules in list order against the same dictionaries, so a later rule sees values
        /// written by earlier ones. A null list does nothing, and a rule that throws stops the
        /// rest.
        /// </summary>
        public void EjecutarAcciones(List<AccionValorPredefinidoAtrib> pListaAcciones,ref Dictionary<string, string>
            pDicAccion,ref Dictionary<string, string> pDicValor,int pIdTipoEquipamiento)
        {
            if(pListaAcciones!=null)
            foreach (AccionValorPredefinidoAtrib accionvp in pListaAcciones)
            {
                EjecutarAccion(accionvp, ref pDicAccion, ref pDicValor, pIdTipoEquipamiento);
            }
        }

        /// <summary>
        /// Applies one rule when its condition holds. pDicAccion holds the current values by
        /// attribute code and receives the results; pDicValor supplies the base values for
        /// arithmetic actions; pIdTipoEquipamiento narrows the attribute lookup by name. A null
        /// pDicAccion makes this do nothing.
        /// </summary>
        public void EjecutarAccion(AccionValorPredefinidoAtrib pAccionValorPredefinido, ref Dictionary<string, string>
            pDicAccion,ref Dictionary<string, string> pDicValor,int pIdTipoEquipamiento)
        {
            try
            {
                if (pDicAccion != null)
                {
                    AtributoRevisionNE oAtributoRevisionNE = new AtributoRevisionNE();
                    // aqui se verifica la condicion
                    ValorPredefinidoAtribNE vpaNE = new ValorPredefinidoAtribNE();
                    // The rule points at its predefined value, which in turn points at the
                    // attribute whose TipoValores governs "+" actions.
                    ValorPredefinidoAtrib oValPredef = vpaNE.GetByID(pAccionValorPredefinido.IdObjValorPredefinidoAtrib.ToString());
                    AtributoRevision oAtributo = oAtributoRevisionNE.GetByID(oValPredef.IdObjAtributoRevision.ToString());
                    string sExpresion = "";
                    if (this.VerificarCondicion(pAccionValorPredefinido, oValPredef.Valor, ref pDicAccion))
                    {
                        //aqui se ejecuta el accion
                        ValorPredefinidoAtribNE oValorAtribNE = new ValorPredefinidoAtribNE();
                        sExpresion = pAccionValorPredefinido.ExpresionAccion;
                        string[] splitOperador = null;
                        string Codigo = "";
                        string Operador = "";
                        string Valor = "";
                        // The action is split the same way as a condition. If no operator gives
                        // exactly two parts, Codigo stays empty and the expression is treated as a
                        // command.
                        foreach (string sOperador in _operadores)
                        {
                            splitOperador = sExpresion.Split(new string[] { sOperador }, StringSplitOptions.None);
                            if (splitOperador != null)
                            {
                                if (splitOperador.Length == 2)
                                {
                                    Codigo = splitOperador[0].Trim();
                                    Operador = sOperador.Trim();
                                    Valor = splitOperador[1].Trim();
                                    break;
                                }
                            }
                        }

                        if (Codigo != "")
                        {
                            // Assignment: the left side is an attribute name, upper-cased and
                            // resolved for the equipment type, and the value is stored under that
                            // attribute's code rather than under the name as written. Both
                            // TipoAccion values store the same trimmed text; any other TipoAccion
                            // stores nothing.
                            if (Operador == "=")
                            {
                                switch (pAccionValorPredefinido.TipoAccion)
                                {
                                    case (int)eTipoCampoAccion.NoRevisable:
                                        AtributoRevision atributofinal = oAtributoRevisionNE.BuscarAtributoPorNombre(Codigo.ToUpper(), pIdTipoEquipamiento);
                                        pDicAccion[atributofinal.Codigo] = Valor;
                                        break;
                                    case (int)eTipoCampoAccion.Revisable:
                                        AtributoRevision atributofinal2 = oAtributoRevisionNE.BuscarAtributoPorNombre(Codigo.ToUpper(), pIdTipoEquipamiento);
                                        pDicAccion[atributofinal2.Codigo] = Valor.ToString().Trim();
                                        break;
                                }
                            }
                            else
                            {
                                // Arithmetic: a "Años" suffix is removed, so "EDAD+2 Años" leaves
                                // "2 ", which IsNumeric accepts. The result is computed from
                                // pDicValor[Codigo], not from the current pDicAccion value, so
                                // Codigo must be a key of pDicValor. With pDicValor["EDAD"] =
                                // "10", the action stores "12" in pDicAccion["EDAD"]. Comparison
                                // operators such as ">" also reach here, but they match no case
                                // and change nothing.
                                Valor = Valor.Trim().Replace("Años","");
                                if (IsNumeric(Valor))
                                {
                                    switch (Operador)
                                    {
                                        case "+":
                                            {
                                                // "+" changes the value only for attributes whose
                                                // TipoValores is ListaValores; for Fecha nothing is
                                                // stored.
                                                switch ((eTipoValores)oAtributo.TipoValores)
                                                {
                                                    case eTipoValores.ListaValores:
                                                        double result = (double.Parse(pDicValor[Codigo]) + double.Parse(Valor));
                                                        pDicAccion[Codigo] = result.ToString();
                                                        break;
                                                }
                                            }
                                            break;
                                        case "-":
                                            {
                                                double result = (double.Parse(pDicValor[Codigo]) - double.Parse(Valor));
                                                pDicAccion[Codigo] = result.ToString();
                                            }
                                            break;
                                        case "*":
                                            {
                                                double result = (double.Parse(pDicValor[Codigo]) * double.Parse(Valor));
                                                pDicAccion[Codigo] = result.ToString();
                                            }
                                            break;
                                        case "/":
                                            {
                                                double result = (double.Parse(pDicValor[Codigo]) / double.Parse(Valor));
                                                pDicAccion[Codigo] = result.ToString();
                                            }
                                            break;



                                    }
                                }
                                else
                                {
                                    throw new Exception("La accion no puede llevarse a cabo porque el valor de la expresion no es numerico - Accion: " + sExpresion);
                                }
                            }
                        }
                        else
                        {
                            // No operator was found, so the whole trimmed expression must be a
                            // known command; anything else throws.
                            switch (sExpresion.Trim())
                            {
                                case ACCION_ABRIR_REG_AVERIAS:
                                    if (this._delegadoacciones != null)
                                    {
                                        // The delegate receives the trimmed command, so spaces
                                        // around ExpresionAccion do not matter.
                                        this._delegadoacciones(sExpresion.Trim());
                                    }                                    
                                    break;
                                default:
                                    throw new Exception("El formato de la expresion " +sExpresion+" no es valida");
                            }
                        }
                    }
                }
            }
            catch(Exception err)
            {
                throw err;
            }
        }
    }
}
