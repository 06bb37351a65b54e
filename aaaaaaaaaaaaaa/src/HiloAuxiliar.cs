using Android.OS;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The handler a screen keeps for work it posts to run later.</summary>
    public static class HiloAuxiliar
    {
        public static Handler HiloAux;
    }
}
