using System;
using Android.App;
using Datos;
using Android.OS;
using Data;
using Negocio;
using BaseNegocio;
using System.Data;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Graphics;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Android.Content;
using Android.Content.PM;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Plugin.FirebaseCrashlytics;
using aaaaaaaaaaaaaa;
using System.Reflection;

namespace aaaaaaaaaaaaaa
{
    public static class Notifications
    {
        public static Activity _activity = null;

        public static CancellationToken tokenTask;
        private static Dictionary<int, CancellationTokenSource> oDicSource = new Dictionary<int, CancellationTokenSource>();

        public static CancellationTokenSource IniciarTarea()
        {
            try
            {
                CancelarTareaPrevia();
                CancellationTokenSource source = new CancellationTokenSource();
                tokenTask = source.Token;
                oDicSource.Add(tokenTask.GetHashCode(), source);
                return source;
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }

        public static void CancelarTareaPrevia()
        {
            try
            {
                if (tokenTask.CanBeCanceled && oDicSource.ContainsKey(tokenTask.GetHashCode()))
                {
                    oDicSource[tokenTask.GetHashCode()].Cancel();
                    oDicSource.Remove(tokenTask.GetHashCode());
                }
            }
            catch (System.Exception ex)
            {

            }
        }

        public static void Init(Activity pActivity)
        {
            try
            {
                _activity = pActivity;
            }
            catch (System.Exception ex)
            {

            }
        }
        public static void ProcesarColaNotificaciones()
        {
            try
            {
                foreach (DataRow dr in GestorArchivos.GetNotificaciones())
                {
                    string sData = dr.Field<string>("data");
                    NotificationData theData = null;
                    if (sData != "")
                    {
                        theData = Newtonsoft.Json.JsonConvert.DeserializeObject<NotificationData>(sData);
                    }

                    if (PuedeProcesarseNotificacion(theData))
                    ProcesarNotificacion(dr.Field<int>("id"), dr.Field<string>("title"), dr.Field<string>("body"), theData, dr.Field<string>("data"));
                }
            }
            catch (System.Exception ex)
            {
                Datos.Consola.WriteLine(ex.Message);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
        }
        public static bool ProcesarNotificacion(int pIdNotificacion, string pTitle, string pBody, NotificationData pData, string pDataJson)
        {
            try
            {
                if (pBody == null) pBody = "";
                if (pTitle == null) pTitle = "";

                var source = Notifications.IniciarTarea();
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (pData != null)
                        {
                                if (pData.Operacion == eTipoOperacion.CREATE || pData.Operacion == eTipoOperacion.UPDATE || pData.Operacion == eTipoOperacion.DELETE)
                                {
                                    ActualizarDatos(pData);
                                }
                            }
                    }
                    catch (System.Exception ex)
                    {
                        Datos.Consola.WriteLine(ex.Message);
                        CrossFirebaseCrashlytics.Current.RecordException(ex);
                    }
                }, Global.tokenTask).ContinueWith((task) =>
                {
                    _activity.RunOnUiThread(() =>
                    {
                        try
                        {
                                if (pData.Operacion == eTipoOperacion.NOTIFY)
                            {
                                    if (pData.MethodType == eTipoMetodo.DYNAMIC || pData.MethodType == eTipoMetodo.CURRENT_ACTIVITY)
                                    {
                                        if (!pData.AskToUser)
                                        {
                                            if (pData.ShowMsgBox) Consola.MostrarMensaje(pBody, "", 0, true, false, false, false);
                                            if (pData.ShowNotificationInside) Global.showNotification(pBody, pTitle, true, true);
                                        }
                                    }

                                }
                                /** Modo de ejecución por método */
                                if (pData.MethodType == eTipoMetodo.HANDLER)
                            {

                                if (pData.AskToUser)
                                {
                                    Dialog dialogConfirmacion = new TelratorDialog(_activity, DialogType.NORMAL);
                                    dialogConfirmacion.SetTitle("Telrator");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.ConfirmationDialog);
                                    ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMessage)).Text = pBody;
                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnAceptar)).Click += (object sender, EventArgs e) =>
                                    {
                                        try
                                        {
                                            NotificationHandler oHandler = new NotificationHandler(Global.tokenTask, source);
                                            MethodInfo oMethod;
                                            oMethod = oHandler.GetType().GetMethod(pData.Method);
                                            if (oMethod != null)
                                            {
                                                List<object> dynamicMethodArguments = new List<object>();
                                                dynamicMethodArguments.Add(_activity);
                                                dynamicMethodArguments.Add(pTitle);
                                                dynamicMethodArguments.Add(pBody);
                                                dynamicMethodArguments.Add(pData);

                                                oMethod.Invoke(oHandler, dynamicMethodArguments.ToArray());
                                                dialogConfirmacion.Dismiss();
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                        }
                                    };
                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar)).Click += (object sender, EventArgs e) =>
                                    {
                                        dialogConfirmacion.Dismiss();
                                    };
                                    dialogConfirmacion.Show();
                                }
                                else
                                {
                                    NotificationHandler oHandler = new NotificationHandler(Global.tokenTask, source);
                                    MethodInfo oMethod;
                                    oMethod = oHandler.GetType().GetMethod(pData.Method);
                                    if (oMethod != null)
                                    {
                                        List<object> dynamicMethodArguments = new List<object>();
                                        dynamicMethodArguments.Add(_activity);
                                        dynamicMethodArguments.Add(pTitle);
                                        dynamicMethodArguments.Add(pBody);
                                        dynamicMethodArguments.Add(pData);

                                        oMethod.Invoke(oHandler, dynamicMethodArguments.ToArray());
                                    }
                                }
                            }
                                /** Modo de ejecución por método dinámico */
                                else if (pData.MethodType == eTipoMetodo.DYNAMIC)
                            {

                                if (pData.AskToUser)
                                {
                                    Dialog dialogConfirmacion = new TelratorDialog(_activity, DialogType.NORMAL);
                                    dialogConfirmacion.SetTitle("Telrator");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.ConfirmationDialog);
                                    ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMessage)).Text = pBody;
                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnAceptar)).Click += (object sender, EventArgs e) =>
                                    {
                                        try
                                        {
                                            if (EjecutarMetodoDinamico(pData))
                                            {
                                                dialogConfirmacion.Dismiss();
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                        }
                                    };
                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar)).Click += (object sender, EventArgs e) =>
                                    {
                                        dialogConfirmacion.Dismiss();
                                    };
                                    dialogConfirmacion.Show();
                                }
                                else
                                {
                                    EjecutarMetodoDinamico(pData);
                                }
                            }
                                else
                            {
                                    pData.ClassName = "Activity";

                                    // Nota: Forzar ejecución en la clase activa.
                                    if (pData.AskToUser)
                                {
                                    Dialog dialogConfirmacion = new TelratorDialog(_activity, DialogType.NORMAL);
                                    dialogConfirmacion.SetTitle("Telrator");
                                    dialogConfirmacion.SetCancelable(true);
                                    dialogConfirmacion.SetContentView(Resource.Layout.ConfirmationDialog);
                                    ((TextView)dialogConfirmacion.FindViewById(Resource.Id.txtMessage)).Text = pBody;
                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnAceptar)).Click += (object sender, EventArgs e) =>
                                    {
                                        try
                                        {
                                            if (EjecutarMetodoDinamico(pData))
                                            {
                                                dialogConfirmacion.Dismiss();
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
                                        }
                                    };
                                    ((Button)dialogConfirmacion.FindViewById(Resource.Id.btnCancelar)).Click += (object sender, EventArgs e) =>
                                    {
                                        dialogConfirmacion.Dismiss();
                                    };
                                    dialogConfirmacion.Show();
                                }
                                else
                                {
                                    EjecutarMetodoDinamico(pData);
                                }
                            }
                            /** Quitar la notificación de la cola. */
                            GestorArchivos.QuitarNotificacion(pIdNotificacion);
                        }
                        catch (System.Exception ex)
                        {
                            if (pIdNotificacion == 0) GestorArchivos.GuardarNotificacion(pTitle, pBody, pDataJson);
                            Consola.WriteLine("Ocurrio un error al procesar la notificación: " + ex.Message);
                        }
                    });
                });

                return true;
            }
            catch (System.Exception ex)
            {
                GestorArchivos.GuardarNotificacion(pTitle, pBody, pDataJson);
                Datos.Consola.WriteLine(ex.Message);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
                return false;
            }
        }

        public static bool PuedeProcesarseNotificacion(NotificationData pData)
        {
            try
            {
                Datos.Consola.WriteLine("Nueva notificacion recibida...");
                // Nota: primero verificamos que la notificacion no sea para mi, ya que en estos instantes no estoy sincronizando.
                if (DataProvider.IdObjTecnico != 0 && !DataProvider.Sincronizando && !DataProvider.SincronizandoGeneral) {

                    if (pData.IdObjTecnico != 0)
                    {
                        if (pData.IdObjTecnico == DataProvider.IdObjTecnico)
                        {
                            return true;
                        }
                        else
                        return false;
                    }
                    else if (pData.IdObjGrupoTecnico != 0)
                    {
                        // Si se tiene asociado el grupo ejecutar instrucciones.
                        DataTable dtTecGrupos = new Negocio.TecnicoGrupoTecnicoNE().GetDataTable();
                            if (dtTecGrupos != null)
                            {
                                if (dtTecGrupos.AsEnumerable().Select(t => t.Field<int>("IdObjGrupoTecnico")).ToArray().Contains(pData.IdObjGrupoTecnico))
                                {
                                    return true;
                                }
                                else
                                return false;
                            }
                            else
                            return false;
                    }
                    else
                    return false;
                }
                else
                return false;
            }
            catch (System.Exception ex)
            {
                Datos.Consola.WriteLine(ex.Message);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
                return false;
            }
        }

        public static bool EjecutarMetodoDinamico(NotificationData pData)
        {
            try
            {
                Dictionary<string, object> contextDictionary = new Dictionary<string, object>();
                if (pData.Method == null) pData.Method = "";
                if (pData.Method != "")
                {
                    // Preparar la lista de los parámetros.
                    foreach (NotificationMethodParameter oMP in pData.ListMethodParameters)
                    {
                        contextDictionary.Add(oMP.Name, oMP.Value);
                    }

                    object returnedItem = null;
                    MethodInfo methodInfo = null;
                    ConstructorInfo dynamicConstructor = null;
                    string dynamicAssemblyName = "";
                    string dynamicMethodName = "";
                    string dynamicQualifiedTypeName = "";
                    Type dynamicType = null;
                    List<object> oListParams = new List<object>();

                    // Preparar el tipo de la clase.
                    if (pData.ClassName != "Activity")
                    {
                        dynamicAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                        if (pData.AssemblyName == null) pData.AssemblyName = "";
                        if (pData.AssemblyName != "")
                        {
                            dynamicAssemblyName = pData.AssemblyName;
                        }

                        string dynamicTypeName = pData.ClassName;
                            if (dynamicTypeName == null) dynamicTypeName = "";
                            if (!dynamicTypeName.Contains(".") && dynamicTypeName != "") dynamicTypeName = "aaaaaaaaaaaaaa." + dynamicTypeName;
                            dynamicMethodName = pData.Method;

                        dynamicQualifiedTypeName = String.Empty;
                        dynamicQualifiedTypeName = System.Reflection.Assembly.CreateQualifiedName(dynamicAssemblyName, dynamicTypeName);

                        if (string.IsNullOrEmpty(dynamicQualifiedTypeName))
                        {
                            throw new Exception("dynamicQualifiedTypeName no puede Estar Vacío");
                        }

                        dynamicType = Type.GetType(dynamicQualifiedTypeName);

                        if (dynamicType == null)
                        {
                            throw new Exception("dynamicType '" + dynamicQualifiedTypeName + "' No Existe." + dynamicQualifiedTypeName);
                        }

                        methodInfo = dynamicType.GetMethod(dynamicMethodName);
                    }
                    else
                    {
                        dynamicType = _activity.GetType();
                            dynamicMethodName = pData.Method;

                        methodInfo = dynamicType.GetMethod(dynamicMethodName);
                    }

                    if (methodInfo == null)
                    {
                        throw new Exception("dynamicMethod '" + dynamicMethodName + "' en dynamicType '" + dynamicQualifiedTypeName + "' No encontrado." + dynamicQualifiedTypeName + ". " + dynamicMethodName);
                    }

                    // Preparar los valores que son el valor que llevara cada parametro del metodo.
                    foreach (ParameterInfo info in methodInfo.GetParameters())
                    {
                        try
                        {
                            if (contextDictionary.ContainsKey(info.Name))
                            {
                                oListParams.Add(contextDictionary[info.Name]);
                            }
                            else
                            {
                                throw new Exception("Parámetro '" + info.Name + "' No encontrado en Diccionario." + dynamicQualifiedTypeName + ". " + dynamicMethodName);
                            }
                        }
                        catch (System.Exception ex)
                        {
                        }
                    }

                    object dynamicTarget = pData.ClassName == "Activity" ? (object)_activity : dynamicType;
                    dynamicConstructor = pData.ClassName == "Activity" ? null : dynamicType.GetConstructor(Type.EmptyTypes);
                    if (dynamicConstructor != null)
                    {
                        object dynamicClassInstance = dynamicConstructor.Invoke(new object[] { });
                        if (oListParams.Any())
                        {
                            returnedItem = methodInfo.Invoke(dynamicClassInstance, oListParams.ToArray());
                        }
                        else
                        {
                            returnedItem = methodInfo.Invoke(dynamicClassInstance, null);
                        }
                    }
                    else
                    {
                        if (oListParams.Any())
                        {
                            returnedItem = methodInfo.Invoke(dynamicTarget, oListParams.ToArray());
                        }
                        else
                        {
                            returnedItem = methodInfo.Invoke(dynamicTarget, null);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                Datos.Consola.WriteLine(ex.Message);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
                return false;
            }
        }

        public static bool ActualizarDatos(NotificationData pData)
        {
            try
            {
                DataSet oDataSetGeneral = GestorArchivos.ArchivoDat.Ds;
                DataSet oDataSetRevision = GestorArchivos.ArchivoDatRevision.Ds;
                if (oDataSetGeneral != null && oDataSetGeneral.Tables.Contains(pData.TypeEntity))
                {
                    ActualizarEntidad(oDataSetGeneral.Tables[pData.TypeEntity], pData);
                }
                if (oDataSetRevision != null && oDataSetRevision.Tables.Contains(pData.TypeEntity))
                {
                    ActualizarEntidad(oDataSetRevision.Tables[pData.TypeEntity], pData);
                }
                if (oDataSetRevision != null)
                {
                    string nError = "";
                    DataService.PermitirGuardar = true;
                    DataService.SaveDataSourceChangesRevision(ref nError, 0, false);
                    DataService.PermitirGuardar = false;
                }
                Global.GuardarCambiosLocalesGeneralDirecto(false);
                // Asumimos que podemos ejecutarnos desde un servicio, en este caso solo actualizamos los datos.
                return true;
            }
            catch (System.Exception ex)
            {
                Datos.Consola.WriteLine(ex.Message);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
                return false;
            }
        }
        public static bool ActualizarEntidad(DataTable pDt, NotificationData pData)
        {
            try
            {
                /** BUSCA LOS DATOS A ALTERAR */
                List<DataRow> lstDataRows = new List<DataRow>();

                if (pData.ListFilterFields == null)
                pData.ListFilterFields = new List<NotificationDataField>();
                if (pData.ListSetFields == null)
                pData.ListSetFields = new List<NotificationDataField>();

                /** Buscar primero las filas a actualizar. */
                bool primerFiltro = true;
                foreach (NotificationDataField oFilter in pData.ListFilterFields)
                {
                    if (pDt.Columns.Contains(oFilter.Field))
                    {
                        lstDataRows = (primerFiltro ? (IEnumerable<DataRow>)pDt.AsEnumerable() : lstDataRows).Where(x => x[oFilter.Field] != DBNull.Value).Where(r => r[oFilter.Field].ToString().Equals(oFilter.FieldValue)).ToList();
                        primerFiltro = false;
                    }
                }

                bool cambio = false;
                switch (pData.Operacion)
                {
                    case eTipoOperacion.CREATE:
                        DataRow drElemento = pDt.NewRow();
                        foreach (NotificationDataField oSet in pData.ListSetFields)
                        {
                            if (drElemento.Table.Columns.Contains(oSet.Field))
                            {
                                drElemento[oSet.Field] = oSet.FieldValue;
                                cambio = true;
                            }
                        }
                        if (cambio)
                            pDt.Rows.Add(drElemento);
                        break;

                    case eTipoOperacion.UPDATE:
                        foreach (DataRow dr in lstDataRows)
                        {
                            foreach (NotificationDataField oSet in pData.ListSetFields)
                            {
                                if (dr.Table.Columns.Contains(oSet.Field))
                                {
                                    dr[oSet.Field] = oSet.FieldValue;
                                    cambio = true;
                                }
                            }
                        }
                        break;

                    case eTipoOperacion.DELETE:
                        {
                            List<DataRow> oListDelete_Aux = new List<DataRow>();
                            foreach (var item in lstDataRows)
                            {
                                oListDelete_Aux.Add(item);
                            }
                            foreach (var item in oListDelete_Aux)
                            {
                                lstDataRows.Remove(item);
                                pDt.Rows.Remove(item);
                            }
                            break;
                        }
                }

                return true;
            }
            catch (System.Exception pEx)
            {
                throw pEx;
            }
        }

        public static void PushAction(object sender, EventArgs e)
        {
            MyFireMessagingService.PushArgs oArgs = (MyFireMessagingService.PushArgs)e;
            try
            {
                if (PuedeProcesarseNotificacion(oArgs.data))
                {
                    ProcesarNotificacion(0, oArgs.title, oArgs.body, oArgs.data, oArgs.data_json);
                }
                else
                {
                    GestorArchivos.GuardarNotificacion(oArgs.title, oArgs.body, oArgs.data_json);
                }
            }
            catch (System.Exception ex)
            {
                GestorArchivos.GuardarNotificacion(oArgs.title, oArgs.body, oArgs.data_json);
            }
        }
    }
}
