// Stand-in for the application server that KBpSolpr reaches over WCF, which can't be had here.
// It serves IKBpSolprWCF on net.tcp, one instance a session, and keeps its data in an SQLite file
// prepared by esquema.sql. A packet is text: the column names joined by tabs, then a line a row.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBpSolprBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBpSolprServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBpSolprWCF : IKBpSolprWCF
    {
        static string conexion;
        string usuario;
        string empresa;

        static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]), args[1]);
            Console.WriteLine("net.tcp://localhost:" + args[0] + "/KBpSolprWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Prepares the database file with esquema.sql and opens the host on
        /// net.tcp://localhost:{puerto}/KBpSolprWCF.
        /// </summary>
        public static ServiceHost Abrir(int puerto, string baseDatos)
        {
            // Mono's ServiceHost.Open leaves an ambient transaction on its thread: no enlisting in it.
            conexion = "Data Source=" + baseDatos + ";Enlist=False";
            using (var cn = Conectar())
                Comando(cn, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "esquema.sql"))).ExecuteNonQuery();
            var host = new ServiceHost(typeof(KBpSolprWCF));
            host.AddServiceEndpoint(typeof(IKBpSolprWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KBpSolprWCF");
            host.Open();
            return host;
        }

        static SqliteConnection Conectar()
        {
            var cn = new SqliteConnection(conexion);
            cn.Open();
            return cn;
        }

        static SqliteCommand Comando(SqliteConnection cn, string sql, IEnumerable<object> valores = null)
        {
            var cmd = new SqliteCommand(sql, cn);
            foreach (var valor in valores ?? new object[0])
                cmd.Parameters.Add(new SqliteParameter { Value = valor });
            return cmd;
        }

        static string Paquete(IDataReader r, int max, out int filas)
        {
            string paquete = string.Join("\t", Enumerable.Range(0, r.FieldCount).Select(r.GetName)) + "\n";
            for (filas = 0; (max < 0 || filas < max) && r.Read(); filas++)
                paquete += string.Join("\t", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r.GetValue(i)))) + "\n";
            return paquete;
        }

        static string Paquete(SqliteCommand cmd)
        {
            using (var r = cmd.ExecuteReader())
                return Paquete(r, -1, out _);
        }

        static string[] Lineas(object paquete)
        {
            return ((string)paquete).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static string Identificador(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>A provider is a table, checked against sqlite_master before its name goes into SQL.</summary>
        static string Tabla(SqliteConnection cn, string proveedor)
        {
            if (Convert.ToInt32(Comando(cn, "select count(*) from sqlite_master where type = 'table' and name = ?", new[] { proveedor }).ExecuteScalar()) == 0)
                throw new FaultException("Proveedor desconocido: " + proveedor);
            return Identificador(proveedor);
        }

        void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            using (var cn = Conectar())
                if (Convert.ToInt32(Comando(cn, "select count(*) from usuarios where usuario = ? and clave = ?", pDataIN).ExecuteScalar()) > 0)
                {
                    usuario = (string)pDataIN[0];
                    pDataOUT = new object[] { usuario };
                    pStError = "";
                    return 0;
                }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            using (var cn = Conectar())
            using (var r = Comando(cn, string.IsNullOrEmpty(CommandText) ? "select * from " + Tabla(cn, ProviderName) : CommandText, Params).ExecuteReader())
                return Paquete(r, Count, out RecsOut);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            ErrorCount = 0;
            var errores = new List<string>();
            string[] lineas = Lineas(Delta);
            string[] columnas = lineas[0].Split('\t');
            using (var cn = Conectar())
            {
                string sql = "insert into " + Tabla(cn, ProviderName) + " (" + string.Join(", ", columnas.Select(Identificador)) + ") values (" + string.Join(", ", columnas.Select(c => "?")) + ")";
                foreach (string fila in lineas.Skip(1))
                {
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                        break;
                    try { Comando(cn, sql, fila.Split('\t')).ExecuteNonQuery(); }
                    catch (SqliteException ex) { ErrorCount++; errores.Add(ex.Message); }
                }
            }
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            using (var cn = Conectar())
                Params = Comando(cn, CommandText, Params == null || "".Equals(Params) ? null : Params as object[] ?? new[] { Params }).ExecuteNonQuery();
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            using (var cn = Conectar())
                return Paquete(Comando(cn, "select name from sqlite_master where type = 'table' and name not like 'sqlite%' order by name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            using (var cn = Conectar())
            {
                Tabla(cn, ProviderName);
                return Paquete(Comando(cn, "select name from pragma_table_info(?)", new[] { ProviderName }));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            string[] lineas = Lineas(Row);
            using (var cn = Conectar())
                return Paquete(Comando(cn, "select * from " + Tabla(cn, ProviderName) + " where " + string.Join(" and ", lineas[0].Split('\t').Select(c => Identificador(c) + " = ?")), lineas[1].Split('\t')));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            using (var cn = Conectar())
            {
                object valor = Comando(cn, (string)Data[0], Data.Skip(1)).ExecuteScalar();
                return valor is DBNull ? null : valor;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            using (var cn = Conectar())
                Comando(cn, "insert into salidas (programa, usuario, fecha) values (?, ?, datetime('now', 'localtime'))", new[] { pStCodProg, usuario }).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            using (var cn = Conectar())
                pDataOUT = pArrPrograma.Select(p => Convert.ToString(Comando(cn, "select ruta from programas where programa = ?", new[] { p }).ExecuteScalar())
                    + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams)).ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            using (var cn = Conectar())
            {
                Comando(cn, "insert into rmt (usuario, datos) values (?, ?)", new[] { usuario, string.Join("\t", pDataIN) }).ExecuteNonQuery();
                return Convert.ToInt32(Comando(cn, "select last_insert_rowid()").ExecuteScalar());
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                using (var cn = Conectar())
                using (var r = Comando(cn, (string)pDataIN[0], pDataIN.Skip(1)).ExecuteReader())
                {
                    string paquete = Paquete(r, -1, out _);
                    r.Close();
                    pDataOUT = new object[] { paquete, r.RecordsAffected };
                }
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
