using System;
using Data;
using Entidades;
using Xunit;

namespace Tests
{
    /// <summary>The rules the pickup, delivery and workshop jobs rest on.</summary>
    public class NegocioTestsRecogida
    {
        [Fact]
        public void LaFabricaCreaUnTipoCuyoUnicoConstructorTieneParametrosOpcionales()
        {
            var oEquipo = Assert.IsType<EquipamientoGeneral>(InstanceFactory.CreateInstance(typeof(EquipamientoGeneral)));
            Assert.Equal(0, oEquipo.IdObjeto);
            Assert.IsType<Area>(InstanceFactory.CreateInstance(typeof(Area)));
        }
    }
}
