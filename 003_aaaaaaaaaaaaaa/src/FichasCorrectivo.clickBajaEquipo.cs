using System;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        public void clickBajaEquipo(object sender, EventArgs ev)
        {
            // The first commit's clickBajaEquipo (FichasCorrectivo.4.clickBajaEquipo.cs, out of the build)
            // decommissions through server SQL and an ERP call that exist nowhere, so the button does nothing here.
        }
    }
}
