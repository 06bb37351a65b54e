/*
 * Plain data classes that describe a notification's content. NotificationData names an entity
 * type, two lists of field/value pairs, an operation, and a method given by assembly, class and
 * name with named parameters, plus flags for how the user is told. Every string starts empty and
 * every list starts allocated, so a freshly built object never returns null from its getters
 * unless a setter assigns null.
 */
using System.Collections.Generic;

using Firebase.Messaging;

using BaseNegocio;
using Datos;
using Data;

using Newtonsoft.Json;
using Plugin.FirebaseCrashlytics;
using System.Reflection;
using Android.Views;
using Android.Content;

namespace aaaaaaaaaaaaaa
{
    /// <summary>How a notification's method is reached: through the current activity, a handler, or by name.</summary>
    public enum eTipoMetodo { DYNAMIC, CURRENT_ACTIVITY, HANDLER }

    /// <summary>What a notification asks for: a data change, or a notice to the user.</summary>
    public enum eTipoOperacion { CREATE, UPDATE, DELETE, NOTIFY }

    /// <summary>
    /// Datos de contenido.
    /// </summary>
    public class NotificationMethodParameter
    {
        private string _name = "";
        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Typed as object so any kind of argument can be held; when unset it reads as an empty
        /// string rather than null.
        /// </summary>
        private object _value = "";
        public object Value { get { return _value; } set { _value = value; } }
    }

    public class NotificationDataField
    {
        private string _field = "";
        public string Field { get { return _field; } set { _field = value; } }

        /// <summary>
        /// Both the field name and its value are strings, so numeric or date values travel in text
        /// form.
        /// </summary>
        private string _field_value = "";
        public string FieldValue { get { return _field_value; } set { _field_value = value; } }
    }

    /// <summary>
    /// Datos de contenido.
    /// </summary>
    public class NotificationData
    {
        private string _type_entity = "";
        public string TypeEntity { get { return _type_entity; } set { _type_entity = value; } }

        /// <summary>
        /// Same element type as ListSetFields but kept as a separate list; both start as empty
        /// lists rather than null.
        /// </summary>
        private List<NotificationDataField> _list_filter_fields = new List<NotificationDataField>();
        public List<NotificationDataField> ListFilterFields { get { return _list_filter_fields; } set { _list_filter_fields = value; } }

        private List<NotificationDataField> _list_set_fields = new List<NotificationDataField>();
        public List<NotificationDataField> ListSetFields { get { return _list_set_fields; } set { _list_set_fields = value; } }

        /// <summary>
        /// Defaults to zero, so an id that is never set reads as 0.
        /// </summary>
        private int _id_obj_tecnico = 0;
        public int IdObjTecnico { get { return _id_obj_tecnico; } set { _id_obj_tecnico = value; } }

        private int _id_obj_grupo_tecnico = 0;
        public int IdObjGrupoTecnico { get { return _id_obj_grupo_tecnico; } set { _id_obj_grupo_tecnico = value; } }

        /// <summary>
        /// AssemblyName, ClassName and Method are held only as plain strings; nothing in this class
        /// resolves or checks them.
        /// </summary>
        private string _assembly_name = "";
        public string AssemblyName { get { return _assembly_name; } set { _assembly_name = value; } }

        private string _class_name = "";
        public string ClassName { get { return _class_name; } set { _class_name = value; } }

        private string _method = "";
        public string Method { get { return _method; } set { _method = value; } }

        /// <summary>
        /// No initializer, so it defaults to the first enum member, DYNAMIC.
        /// </summary>
        private eTipoMetodo _method_type;
        public eTipoMetodo MethodType { get { return _method_type; } set { _method_type = value; } }

        private List<NotificationMethodParameter> _list_method_parameters = new List<NotificationMethodParameter>();
        public List<NotificationMethodParameter> ListMethodParameters { get { return _list_method_parameters; } set { _list_method_parameters = value; } }

        /// <summary>
        /// All three display flags default to false.
        /// </summary>
        private bool _ask_to_user = false;
        public bool AskToUser { get { return _ask_to_user; } set { _ask_to_user = value; } }

        private bool _show_msg_box = false;
        public bool ShowMsgBox { get { return _show_msg_box; } set { _show_msg_box = value; } }

        private bool _show_notification_inside = false;
        public bool ShowNotificationInside { get { return _show_notification_inside; } set { _show_notification_inside = value; } }

        /// <summary>
        /// Defaults to CREATE, the first eTipoOperacion member, when never set.
        /// </summary>
        private eTipoOperacion _operacion;
        public eTipoOperacion Operacion { get { return _operacion; } set { _operacion = value; } }
    }
}
