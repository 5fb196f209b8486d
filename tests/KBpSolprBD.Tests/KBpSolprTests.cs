using System.Runtime.InteropServices;
using Xunit;

namespace KBpSolprBD.Tests
{
    public class KBpSolprTests
    {
        [Fact]
        public void GenerarRMT_con_un_valor_que_no_es_arreglo_nombra_InvalidCastException()
        {
            var ex = Assert.Throws<COMException>(() => new KBpSolpr().GenerarRMT("no es arreglo"));
            Assert.Contains("System.InvalidCastException", ex.Message);
        }
    }
}
