/*
 * Supplies fixed settings as static constants; getRowSizeText's 12 is the text size the dashboard
 * rows pass to screen.AjustarTexto.
 */
namespace aaaaaaaaaaaaaa
{
    public class Config
    {
        public Config()
        {
        }

        public static int getInitActivity()
        {
            return 1;
        }

        public static int getSearchMode()
        {
            return 1;
        }
        public static int getRowSizeText()
        {
            return 12;
        }
    }
}
