namespace aaaaaaaaaaaaaa
{
    /// <summary>Kinds of TelratorDialog the screens open besides TelratorDialog.TipoDialogo; only
    /// one dialog of a kind shows at a time.</summary>
    public static class DialogType
    {
        public const int NORMAL = (int)TelratorDialog.TipoDialogo.Cualquiera;
    }

    /// <summary>The activity control's own dialog kind (its dialogs replace each other).</summary>
    public enum DialogStyle
    {
        FullAd = 14
    }
}
