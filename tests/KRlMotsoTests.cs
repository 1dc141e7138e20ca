using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KRlMotsoBD.Tests
{
    /// <summary>
    /// Each test works as the COM host does, against the one stand-in server of the fixture; the
    /// tests of one class run one at a time. Each test's connections are released at its end,
    /// as the host does, so that the server's sessions don't pile up.
    /// </summary>
    public class KRlMotsoTests : IClassFixture<ServidorFixture>, IDisposable
    {
        readonly ServidorFixture servidor;
        readonly List<KRlMotso> conexiones = new List<KRlMotso>();
        /// <summary>
        /// This is passed by ref to every provider call, and no test reads what comes back in it.
        /// </summary>
        object ownerData = null;

        public KRlMotsoTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        public void Dispose()
        {
            foreach (KRlMotso motso in conexiones)
            {
                try
                {
                    motso.Dispose();
                }
                catch (CommunicationException)
                {
                    // A channel whose server was restarted can't be closed.
                }
            }
        }

        /// <summary>
        /// Sets the server but does not log in. en picks a server other than the class fixture, as
        /// the timeout test needs.
        /// </summary>
        KRlMotso Nuevo(ServidorFixture en = null)
        {
            KRlMotso motso = new KRlMotso();
            conexiones.Add(motso);
            motso.Set_Appserver("localhost:" + (en ?? servidor).Puerto, "KRlMotsoWCF");
            return motso;
        }

        KRlMotso Conectar(ServidorFixture en = null)
        {
            KRlMotso motso = Nuevo(en);
            object dataOut;
            string error;
            Assert.Equal(0, motso.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            return motso;
        }

        static object[] Sql(KRlMotso motso, params object[] sentencia)
        {
            object dataOut;
            string error;
            Assert.Equal(0, motso.EjecutarSQL(sentencia, out dataOut, out error));
            return (object[])dataOut;
        }

        /// <summary>
        /// motso, whose calls now time out after half a second.
        /// </summary>
        static KRlMotso Apurado(KRlMotso motso)
        {
            ((IContextChannel)typeof(KRlMotso).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(motso)).OperationTimeout = TimeSpan.FromMilliseconds(500);
            return motso;
        }

        /// <summary>
        /// A new table tabla holding the rows (1, 'uno') and (2, 'dos').
        /// </summary>
        static KRlMotso ConTabla(KRlMotso motso, string tabla)
        {
            // CREATE TABLE has no IF NOT EXISTS, so a table name reused on the same server fails
            // this assertion.
            Sql(motso, "CREATE TABLE " + tabla + " (n INTEGER, nombre TEXT)");
            Sql(motso, "INSERT INTO " + tabla + " VALUES (1, 'uno'), (2, 'dos')");
            return motso;
        }

        [Fact]
        public void ProgramLogin_devuelve_cero_y_sin_usuario_uno_con_el_texto_del_servidor()
        {
            KRlMotso motso = Nuevo();
            object dataOut;
            string error;
            // An empty user gives 1 and the server's own text. A good login echoes the whole input
            // array back as dataOut, extra elements included.
            Assert.Equal(1, motso.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Falta el usuario", error);
            Assert.Equal(0, motso.ProgramLogin(new object[] { "ana", "x" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "x" }, (object[])dataOut);
        }

        [Fact]
        public void AS_GetRecords_envia_los_Params_del_llamador()
        {
            KRlMotso motso = ConTabla(Conectar(), "registros");
            int recsOut;
            object param = new object[] { 1 };
            // Params {1} binds @p1 = 1, so only the row with n = 2 passes n > 1, and only its
            // nombre column comes back.
            object[] filas = (object[])motso.AS_GetRecords("registros", -1, out recsOut, 0, "SELECT nombre FROM registros WHERE n > @p1", ref param, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { "dos" }, (object[])filas[0]);
        }

        [Fact]
        public void AS_GetRecords_con_Params_DBNull_y_sin_comando_lee_la_tabla_y_deja_Params_vacio()
        {
            KRlMotso motso = ConTabla(Conectar(), "nulos");
            int recsOut;
            object param = DBNull.Value;
            // Count 1 keeps only the first row, and SQLite gives INTEGER values as long, hence 1L.
            // Params is expected back as an empty string.
            object[] filas = (object[])motso.AS_GetRecords("nulos", 1, out recsOut, 0, null, ref param, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { 1L, "uno" }, (object[])filas[0]);
            Assert.Equal("", param);
        }

        [Fact]
        public void Una_falla_del_servidor_llega_como_COMException_con_su_mensaje()
        {
            KRlMotso motso = Conectar();
            int recsOut;
            object param = DBNull.Value;
            // The server throws on the missing table, and the client must turn that fault into a
            // COMException that keeps SQLite's text.
            COMException ex = Assert.Throws<COMException>(() => motso.AS_GetRecords("no_existe", -1, out recsOut, 0, null, ref param, ref ownerData));
            Assert.Contains("no such table: no_existe", ex.Message);
        }

        [Fact]
        public void AS_ApplyUpdates_inserta_las_filas_y_devuelve_los_errores()
        {
            KRlMotso motso = Conectar();
            Sql(motso, "CREATE TABLE cambios (n INTEGER NOT NULL)");
            int errorCount;
            Assert.Equal(DBNull.Value, motso.AS_ApplyUpdates("cambios", new object[] { new object[] { 7 }, new object[] { 8 } }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // Row {null} breaks NOT NULL and is reported, while {9} is still inserted, because
            // rows are applied one by one rather than all or nothing.
            object[] errores = (object[])motso.AS_ApplyUpdates("cambios", new object[] { new object[] { null }, new object[] { 9 } }, 0, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
            Assert.Contains("NOT NULL", (string)Assert.Single(errores));
            // An UPDATE with no WHERE touches every row, so its count of 3 (7, 8 and 9) shows
            // which rows were kept.
            Assert.Equal(new object[] { 3 }, Sql(motso, "UPDATE cambios SET n = n"));
        }

        [Fact]
        public void Las_consultas_al_proveedor_devuelven_la_respuesta_del_servidor()
        {
            KRlMotso motso = ConTabla(Conectar(), "proveedor");
            Assert.Equal(new object[] { "a", 1 }, (object[])motso.AS_DataRequest("proveedor", new object[] { "a", 1 }));
            Assert.Contains("proveedor", ((string)motso.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "n", "nombre" }, (object[])motso.AS_GetParams("proveedor", ref ownerData));
            // AS_RowRequest matches Row against the first column, n, so 2 gives the row (2,
            // 'dos').
            Assert.Equal(new object[] { 2L, "dos" }, (object[])motso.AS_RowRequest("proveedor", 2, 0, ref ownerData));
        }

        [Fact]
        public void AS_Execute_ejecuta_el_comando_con_sus_Params()
        {
            KRlMotso motso = ConTabla(Conectar(), "ejecutar");
            object param = new object[] { "tres", 2 };
            // Params are bound in array order: @p1 = 'tres' and @p2 = 2.
            motso.AS_Execute("ejecutar", "UPDATE ejecutar SET nombre = @p1 WHERE n = @p2", ref param, ref ownerData);
            Assert.Equal(new object[] { 2L, "tres" }, (object[])motso.AS_RowRequest("ejecutar", 2, 0, ref ownerData));
        }

        [Fact]
        public void Generic_devuelve_lo_que_calcula_el_servidor()
        {
            object dataOut;
            Assert.Equal(2, Conectar().Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            // Client and server run on one machine, so a minute on each side covers the call
            // delay.
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_y_AsignaEmpresa_llegan_al_servidor()
        {
            KRlMotso motso = Conectar();
            motso.ActualizarSalidas("PRG42");
            motso.AsignaEmpresa(new object[] { "EMP7" });
            // These calls return nothing, so the test checks the lines the server prints, waiting
            // up to ten seconds for each.
            Assert.True(servidor.Esperar("ActualizarSalidas PRG42"));
            Assert.True(servidor.Esperar("AsignaEmpresa EMP7"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_el_arreglo_del_servidor()
        {
            object dataOut;
            Conectar().BuscarPathProgramaArreglo(new object[] { "menu" }, "p", "t", "u", out dataOut);
            // The server appends the three strings to the array it was given.
            Assert.Equal(new object[] { "menu", "p", "t", "u" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_devuelve_lo_que_calcula_el_servidor()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "e1", "a", "b" }));
        }

        [Fact]
        public void EjecutarSQL_devuelve_las_filas_afectadas_y_su_error()
        {
            KRlMotso motso = ConTabla(Conectar(), "sentencias");
            // Deleting n = 2 affects one row, which comes back as {1}.
            Assert.Equal(new object[] { 1 }, Sql(motso, "DELETE FROM sentencias WHERE n = @p1", 2));
            object dataOut;
            string error;
            // A syntax error is not thrown: it comes back as result 1, with SQLite's message in
            // error.
            Assert.Equal(1, motso.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Un_tiempo_agotado_no_repite_EjecutarSQL_ni_AS_ApplyUpdates()
        {
            // A server of its own, which after a dropped connection is slow to take new ones.
            using (ServidorFixture propio = new ServidorFixture())
            {
                // Each timed call gets a client of its own, while consulta, which never times out,
                // does the setup and the final check.
                KRlMotso consulta = Conectar(propio), sentencia = Conectar(propio), cambios = Conectar(propio);
                Sql(consulta, "CREATE TABLE diez (n INTEGER)");
                Sql(consulta, "INSERT INTO diez VALUES (0), (1), (2), (3), (4), (5), (6), (7), (8), (9)");
                Sql(consulta, "CREATE TABLE lenta (n INTEGER)");
                // Each insert takes a second or more: the answer comes after the timeout.
                Sql(consulta, "CREATE TRIGGER lenta AFTER INSERT ON lenta BEGIN SELECT count(*) FROM diez a, diez b, diez c, diez d, diez e, diez f, diez g, diez h; END");
                object dataOut;
                string error;
                // With a 500 ms timeout this call fails before the insert finishes, and the
                // message must mention inactividad.
                COMException ex = Assert.Throws<COMException>(() => Apurado(sentencia).EjecutarSQL(new object[] { "INSERT INTO lenta VALUES (1)" }, out dataOut, out error));
                Assert.Contains("inactividad", ex.Message);
                int errorCount;
                ex = Assert.Throws<COMException>(() => Apurado(cambios).AS_ApplyUpdates("lenta", new object[] { new object[] { 2 } }, 0, out errorCount, ref ownerData));
                Assert.Contains("inactividad", ex.Message);
                // Both slow inserts did run, so the UPDATE counts 2 rows. A client that repeated
                // either call after its timeout would leave more.
                Assert.Equal(new object[] { 2 }, Sql(consulta, "UPDATE lenta SET n = n"));
            }
        }

        [Fact]
        public void Tras_reiniciar_el_servidor_reconecta_o_avisa_segun_la_operacion()
        {
            KRlMotso reconecta = Conectar();
            KRlMotso generico = Conectar();
            KRlMotso ejecuta = Conectar();
            // The new process starts with an empty in-memory database and no sessions, so all
            // three clients now point at a server that does not know them.
            servidor.Reiniciar();

            int recsOut;
            object param = "x";
            // AS_GetRecords is expected to reconnect and succeed. A single non-array Params, 'x',
            // comes back as the one value of SELECT @p1.
            object[] filas = (object[])reconecta.AS_GetRecords("", -1, out recsOut, 0, "SELECT @p1", ref param, ref ownerData);
            Assert.Equal(new object[] { "x" }, (object[])filas[0]);
            object dataOut;
            // Generic is expected to report the lost session instead of retrying.
            COMException ex = Assert.Throws<COMException>(() => generico.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            param = null;
            ex = Assert.Throws<COMException>(() => ejecuta.AS_Execute("", "SELECT 1", ref param, ref ownerData));
            // AS_Execute also fails, but with a message other than the inactivity one.
            Assert.DoesNotContain("inactividad", ex.Message);
        }

        [Fact]
        public void Tras_Dispose_una_llamada_falla()
        {
            KRlMotso motso = Conectar();
            motso.Dispose();
            Assert.Throws<COMException>(() => motso.GenerarRMT(new object[] { "e1" }));
        }
    }
}
