using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Beltaro.FastSeller.Gerador.Model;
using Beltaro.FastSeller.Gerador.Properties;
using Beltaro.FastSeller.Gerador.Util;
using DataTableExport;
using Newtonsoft.Json;
using Xunit;

namespace Beltaro.FastSeller.Gerador.Tests
{
    // Runs against the stand-ins that tests/run starts: the SQL Server one with the sample database
    // LOJA (user sa, password Senha123) and the upload API (key chave-teste for cliente-teste).
    public class StandInTests
    {
        /// <summary>
        /// Servidor uses the "host,port" form of SQL Server data sources, with the port taken from
        /// FASTSELLER_SQL_PORT.
        /// </summary>
        private static readonly UtilityCsv.sInfoConexao Login = new UtilityCsv.sInfoConexao
        {
            Servidor = "127.0.0.1," + Environment.GetEnvironmentVariable("FASTSELLER_SQL_PORT"),
            BD = "LOJA",
            Usuario = "sa",
            Senha = "Senha123",
        };

        /// <summary>
        /// This is built once from Login through the same helper the application uses, so every
        /// test connects with the same settings.
        /// </summary>
        private static readonly string ConnectionString = UtilityCsv.RetornarConexaoDb(Login).ConnectionString;
        private static readonly string UrlApi = "http://127.0.0.1:" + Environment.GetEnvironmentVariable("FASTSELLER_API_PORT") + "/stock";

        /// <summary>
        /// Only TipoVariacaoSku changes between calls. The branch, the 30-day window and the
        /// protection quantity of 2 stay fixed.
        /// </summary>
        private static ConfigModel Parametros(int tipoVariacaoSku) => new ConfigModel
        {
            CodigoFilial = "000001",
            TipoVariacaoSku = tipoVariacaoSku,
            DiasGeracaoEstoque = 30,
            QtdeProtecaoEstoque = 2,
        };

        /// <summary>
        /// Running the script again before each call gives every caller the same procedure. Each
        /// row becomes "SKU ESTOQUE", and the rows are sorted so that the server's row order does
        /// not matter.
        /// </summary>
        private static string[] Estoque(ConfigModel parametros)
        {
            SqlUtil.ExecuteScripts(ConnectionString, Resources.CREATE_LX_FAST_SELLER_GERA_CSV_ESTOQUE);
            return SqlUtil.ExecStoredProcedure(ConnectionString, parametros).Rows.Cast<System.Data.DataRow>()
                .Select(r => r["SKU"] + " " + r["ESTOQUE"]).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void ConexaoComSQL_OpensWithTheLoginAndRefusesAWrongPassword()
        {
            Assert.True(UtilityCsv.ConexaoComSQL(ConnectionString));

            var wrong = Login;
            wrong.Senha = "errada";
            // A bad password must make the open throw SqlException, not return false.
            Assert.Throws<SqlException>(() => UtilityCsv.ConexaoComSQL(UtilityCsv.RetornarConexaoDb(wrong).ConnectionString));
        }

        [Fact]
        public void LoginBD_FilledFromTheSavedLogin_ConnectsToItsDatabase()
        {
            using (var login = new LoginBD { Servidor = Login.Servidor, BD = Login.BD, Usuario = Login.Usuario, Senha = Login.Senha })
            {
                // Show makes the form visible, and Button.PerformClick only raises Click when the
                // button can be selected.
                login.Show();
                // Single also checks that the form has exactly one button among its direct
                // controls.
                login.Controls.OfType<System.Windows.Forms.Button>().Single().PerformClick();

                Assert.True(login.Ok);
                Assert.Equal("LOJA", login.BD);
                Assert.Contains("Initial Catalog=LOJA", login.ConnectionString);
            }
        }

        [Fact]
        public void Scripts_RunTwice_ThenParametersAreSavedAndReadBack()
        {
            // Running both scripts twice checks that they succeed over objects that already exist.
            for (var i = 0; i < 2; i++)
            {
                SqlUtil.ExecuteScripts(ConnectionString, Resources.CREATE_LX_CONFIG_INTEGRACAO_FAST_SELLER);
                SqlUtil.ExecuteScripts(ConnectionString, Resources.CREATE_LX_FAST_SELLER_GERA_CSV_ESTOQUE);
            }
            Assert.False(SqlUtil.ListarParametros(ConnectionString).HasRows);

            var novos = Parametros(3);
            novos.NomeLojaPortal = "Loja";
            novos.CodigoFilialPortal = "01";
            novos.IdentificacaoArquivo = "estoque";
            novos.Separador = ",";
            novos.SecretKey = "chave-teste";
            novos.TempoProcessamento = 15;
            novos.UrlApi = UrlApi;
            SqlUtil.SalvarParametros(ConnectionString, novos);

            var lidos = SqlUtil.ListarParametros(ConnectionString);
            Assert.True(lidos.HasRows);
            // The values are compared as object arrays, so the numbers must come back as int and
            // the text values as strings, not just as equal values.
            Assert.Equal(new object[] { 3, 30, "Loja", "01", "estoque", ",", "chave-teste", 2, 15, UrlApi },
                new object[] { lidos.TipoVariacaoSku, lidos.DiasGeracaoEstoque, lidos.NomeLojaPortal, lidos.CodigoFilialPortal, lidos.IdentificacaoArquivo, lidos.Separador, lidos.SecretKey, lidos.QtdeProtecaoEstoque, lidos.TempoProcessamento, lidos.UrlApi });

            lidos.TempoProcessamento = 5;
            // This second save finds a row already there, and the read that follows sees the new
            // value, 5.
            SqlUtil.SalvarParametros(ConnectionString, lidos);
            Assert.Equal(5, SqlUtil.ListarParametros(ConnectionString).TempoProcessamento);
        }

        [Fact]
        public void ExecStoredProcedure_KeepsTheBranchsRecentSkusWithEnoughStock()
        {
            // Left out: P001-AZ-G (size not sold), P004 (sold 60 days ago), P005 (stock 1), P006 (other branch).
            Assert.Equal(new[] { "P001-AZ-M 5", "P002-PR-40 4", "P003-BR-U 10" }, Estoque(Parametros(3)));
            // At level 2 the size is dropped: P001-AZ reports 8, more than the 5 of P001-AZ-M
            // alone. So stock is summed over the shorter key, not copied from the level 3 rows.
            // Level 1 drops the colour too and gives the same totals here.
            Assert.Equal(new[] { "P001-AZ 8", "P002-PR 4", "P003-BR 10" }, Estoque(Parametros(2)));
            Assert.Equal(new[] { "P001 8", "P002 4", "P003 10" }, Estoque(Parametros(1)));
        }

        [Fact]
        public void Post_UploadsTheStockCsvAndRefusesAnUnknownKey()
        {
            SqlUtil.ExecuteScripts(ConnectionString, Resources.CREATE_LX_FAST_SELLER_GERA_CSV_ESTOQUE);
            var arquivo = Path.Combine(Path.GetTempPath(), "Loja-01-teste.csv");
            SqlUtil.ExecStoredProcedure(ConnectionString, Parametros(3)).ToCSV(arquivo);

            var json = ApiUtil.Post(UrlApi, arquivo, "chave-teste");

            // Only clientId is read through ApiRetornoModel. The line count is checked in the raw
            // JSON text.
            Assert.Equal("cliente-teste", JsonConvert.DeserializeObject<ApiRetornoModel>(json).clientId);
            Assert.Contains("\"lines\":4", json);
            // An unknown key must make Post fail, and any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => ApiUtil.Post(UrlApi, arquivo, "chave-errada"));
            File.Delete(arquivo);
        }
    }
}
