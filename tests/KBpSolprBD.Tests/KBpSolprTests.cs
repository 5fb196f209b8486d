/*
 * Runs KBpSolpr's calls against the in-process server and compares the exact text that comes back,
 * where a packet is the column names joined by tabs, then one line a row. xUnit builds a new
 * instance of the class for each test, so the constructor opens a host over a new empty temp file
 * and Dispose tears it down again. Tests of one class run one after another in xUnit, so the fixed
 * port is never held twice at once. Conectar and Sql assert a status of 0, so a test can read
 * their results directly. Server faults are expected on the client side as COMException carrying
 * the server's text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBpSolprServer;
using Xunit;

namespace KBpSolprBD.Tests
{
    /// <summary>
    /// Drives KBpSolpr against the stand-in application server, opened in-process on a loopback
    /// port with a database file of each test's own.
    /// </summary>
    public class KBpSolprTests : IDisposable
    {
        const int Puerto = 8091;
        readonly string baseDatos = Path.GetTempFileName();
        /// <summary>
        /// Not readonly because the reconnect test replaces the host, so Dispose aborts whichever
        /// host is current.
        /// </summary>
        ServiceHost host;

        public KBpSolprTests() { host = KBpSolprWCF.Abrir(Puerto, baseDatos); }

        public void Dispose()
        {
            // Abort drops any open sessions at once instead of waiting for clients to close them.
            host.Abort();
            File.Delete(baseDatos);
        }

        static KBpSolpr Conectar(string usuario = "demo", string clave = "demo")
        {
            var kbp = new KBpSolpr();
            kbp.Set_Appserver("localhost", Puerto.ToString());
            object datos;
            string texto;
            Assert.Equal(0, kbp.ProgramLogin(new object[] { usuario, clave }, out datos, out texto));
            return kbp;
        }

        static object[] Sql(KBpSolpr kbp, params object[] datos)
        {
            object salida;
            string error;
            Assert.Equal(0, kbp.EjecutarSQL(datos, out salida, out error));
            return (object[])salida;
        }

        /// <summary>
        /// Always names the usuarios provider, but the server only reads that table when sql is
        /// null or empty; otherwise it runs sql with parametros.
        /// </summary>
        static object Registros(KBpSolpr kbp, string sql, object parametros)
        {
            int filas;
            object propietario = null;
            return kbp.AS_GetRecords("usuarios", -1, out filas, 0, sql, ref parametros, ref propietario);
        }

        [Fact]
        public void Set_Appserver_conecta_y_sin_login_el_servidor_responde_Sesion_no_iniciada()
        {
            var kbp = new KBpSolpr();
            kbp.Set_Appserver("localhost", Puerto.ToString());
            // No login was made, so the server's session check refuses the call, and its text must
            // survive into the COMException.
            Assert.Contains("Sesión no iniciada", Assert.Throws<COMException>(() => kbp.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ProgramLogin_acepta_con_0_y_rechaza_con_1_y_el_texto_del_servidor()
        {
            var kbp = new KBpSolpr();
            kbp.Set_Appserver("localhost", Puerto.ToString());
            object datos;
            string texto;
            Assert.Equal(1, kbp.ProgramLogin(new object[] { "demo", "otra" }, out datos, out texto));
            Assert.Equal("Usuario o clave no válidos", texto);
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "demo", "demo" }, out datos, out texto));
            Assert.Equal(new object[] { "demo" }, datos);
        }

        [Fact]
        public void AS_GetRecords_normaliza_Params_y_lo_devuelve_vacio()
        {
            var kbp = Conectar();
            int filas;
            object parametros = DBNull.Value, propietario = null;
            // select * on the one seeded user gives the header usuario\tclave and one row, so
            // filas is 1; the test also requires the client to hand Params back as an empty
            // string.
            Assert.Equal("usuario\tclave\ndemo\tdemo\n", kbp.AS_GetRecords("usuarios", -1, out filas, 0, null, ref parametros, ref propietario));
            Assert.Equal(1, filas);
            Assert.Equal("", parametros);
            parametros = new object[] { "nadie" };
            // No user has clave 'nadie', so only the header line comes back.
            Assert.Equal("usuario\n", kbp.AS_GetRecords("usuarios", -1, out filas, 0, "select usuario from usuarios where clave = ?", ref parametros, ref propietario));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void Proveedores_parametros_filas_y_datos_se_leen()
        {
            var kbp = Conectar();
            object propietario = null;
            // The names come sorted and leave out SQLite's own tables, so these four are the
            // tables the schema creates.
            Assert.Equal("name\nprogramas\nrmt\nsalidas\nusuarios\n", kbp.AS_GetProviderNames());
            Assert.Equal("name\nusuario\nclave\n", kbp.AS_GetParams("usuarios", ref propietario));
            // The Row packet's first line names the columns and its second gives their values,
            // here usuario = 'demo'.
            Assert.Equal("usuario\tclave\ndemo\tdemo\n", kbp.AS_RowRequest("usuarios", "usuario\ndemo\n", 0, ref propietario));
            // The first element of Data is the SQL and the rest are its parameters; the single
            // scalar comes back.
            Assert.Equal("demo", kbp.AS_DataRequest("usuarios", new object[] { "select clave from usuarios where usuario = ?", "demo" }));
        }

        [Fact]
        public void AS_ApplyUpdates_sin_fallos_devuelve_DBNull_y_AS_Execute_devuelve_las_filas_afectadas()
        {
            var kbp = Conectar();
            int errores;
            object propietario = null, parametros = "ana";
            // The delta inserts the row ana/x; with no failed rows the server returns null, which
            // the test expects as DBNull.Value.
            Assert.Equal(DBNull.Value, kbp.AS_ApplyUpdates("usuarios", "usuario\tclave\nana\tx\n", -1, out errores, ref propietario));
            Assert.Equal(0, errores);
            // A single value, not an array, is passed as Params; afterwards Params holds the
            // affected row count, 1 here.
            kbp.AS_Execute("usuarios", "update usuarios set clave = 'y' where usuario = ?", ref parametros, ref propietario);
            Assert.Equal(1, parametros);
            Assert.Equal("clave\ny\n", Registros(kbp, "select clave from usuarios where usuario = ?", new object[] { "ana" }));
        }

        [Fact]
        public void Generic_con_DBNull_envia_un_texto_vacio_y_AsignaEmpresa_fija_la_empresa()
        {
            var kbp = Conectar();
            kbp.AsignaEmpresa(new object[] { "E01" });
            object salida;
            // The test requires DBNull to reach the server as a one-element array holding "", so
            // the count is 1 and the output is user, company, then "".
            Assert.Equal(1, kbp.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "demo", "E01", "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_registra_la_salida_del_programa()
        {
            var kbp = Conectar();
            kbp.ActualizarSalidas("NOM01");
            // The server records the session's user, so demo appears beside the program code.
            Assert.Equal("programa\tusuario\nNOM01\tdemo\n", Sql(kbp, "select programa, usuario from salidas")[0]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_la_ruta_de_cada_programa()
        {
            var kbp = Conectar();
            Sql(kbp, "insert into programas (programa, ruta) values (?, ?)", "NOM01", "/kactus/nom01.exe");
            object salida;
            kbp.BuscarPathProgramaArreglo(new object[] { "NOM01", "OTRO" }, "-e", "A", "demo", out salida);
            // OTRO has no row, so its path is the empty string and only the space and the
            // parameters remain.
            Assert.Equal(new object[] { "/kactus/nom01.exe -e", " -e" }, salida);
        }

        [Fact]
        public void GenerarRMT_registra_los_datos_y_devuelve_su_id()
        {
            var kbp = Conectar();
            Assert.Equal(1, kbp.GenerarRMT(new object[] { "a", "b" }));
            // The data is joined by tabs, so the row reads as three fields under a two-column
            // header; packets do not escape tabs.
            Assert.Equal("usuario\tdatos\ndemo\ta\tb\n", Sql(kbp, "select usuario, datos from rmt where id = ?", 1)[0]);
        }

        [Fact]
        public void GenerarRMT_con_un_valor_que_no_es_arreglo_nombra_InvalidCastException()
        {
            // No server is set on this instance; the failure is still expected as a COMException
            // naming the cast error.
            var ex = Assert.Throws<COMException>(() => new KBpSolpr().GenerarRMT("no es arreglo"));
            Assert.Contains("System.InvalidCastException", ex.Message);
        }

        [Fact]
        public void EjecutarSQL_devuelve_el_paquete_o_el_error_de_SQL()
        {
            var kbp = Conectar();
            // The second element is the reader's affected-row count, expected to be 0 for a
            // select.
            Assert.Equal(new object[] { "usuario\ndemo\n", 0 }, Sql(kbp, "select usuario from usuarios"));
            object salida;
            string error;
            // An unknown table makes the call return 1 with SQLite's message instead of throwing.
            Assert.Equal(1, kbp.EjecutarSQL(new object[] { "select * from nada" }, out salida, out error));
            Assert.Contains("nada", error);
        }

        [Fact]
        public void Un_fallo_del_servidor_llega_como_COMException_con_su_texto()
        {
            object propietario = null, parametros = null;
            // The server does not catch this SQL error, so it travels as a fault and the client
            // throws it as a COMException.
            var ex = Assert.Throws<COMException>(() => Conectar().AS_Execute("usuarios", "delete from nada", ref parametros, ref propietario));
            Assert.Contains("nada", ex.Message);
        }

        [Fact]
        public void Tras_perder_la_sesion_se_reconecta_y_repite_el_login()
        {
            var kbp = Conectar();
            var ejecutar = Conectar();
            Sql(kbp, "insert into usuarios (usuario, clave) values (?, ?)", "ana", "x");
            var ana = Conectar("ana", "x");
            // ana's password changes after her login, so a repeated login with her earlier
            // credentials can no longer succeed.
            Sql(kbp, "update usuarios set clave = 'y' where usuario = 'ana'");
            var otraSql = Conectar();
            var aplicar = Conectar();
            var login = Conectar();
            host.Abort();
            // The same port and file are reused, so every session is lost while the data stays, as
            // the read of ana below shows.
            host = KBpSolprWCF.Abrir(Puerto, baseDatos);

            // A read on the lost session is expected to succeed, which needs a reconnect and a
            // repeated login as demo.
            Assert.Equal("usuario\ndemo\n", Registros(kbp, "select usuario from usuarios where usuario = ?", new object[] { "demo" }));
            Assert.Throws<COMException>(() => Sql(otraSql, "insert into salidas (programa) values (?)", "NOM01"));
            // After its failed insert, the same client reads successfully.
            Assert.Equal("usuario\nana\n", Sql(otraSql, "select usuario from usuarios where usuario = ?", "ana")[0]);
            object propietario = null, parametros = null, datos;
            int errores;
            string texto;
            Assert.Throws<COMException>(() => aplicar.AS_ApplyUpdates("usuarios", "usuario\tclave\nluis\tx\n", -1, out errores, ref propietario));
            Assert.Equal(1, login.ProgramLogin(new object[] { "demo", "demo" }, out datos, out texto));
            Assert.Throws<COMException>(() => ejecutar.AS_Execute("usuarios", "delete from salidas", ref parametros, ref propietario));
            // The repeated login uses x, which no longer matches, so the server's rejection text
            // surfaces in the exception.
            Assert.Contains("Usuario o clave no válidos", Assert.Throws<COMException>(() => Registros(ana, "", DBNull.Value)).Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            var kbp = Conectar();
            kbp.Dispose();
            // After Dispose, any call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => kbp.BuscarFechaServidor());
        }
    }
}
