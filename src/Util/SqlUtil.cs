/*
 * Static database helpers for the settings table and the stock procedure; each call opens its own
 * SqlConnection and closes it before returning, so no connection is shared. ExecuteScripts runs
 * setup scripts batch by batch, ListarParametros and SalvarParametros read and write the settings
 * row, and ExecStoredProcedure feeds those settings to the stock procedure and returns its rows as
 * a DataTable. The ConfigModel returned by ListarParametros is the one to pass to
 * SalvarParametros, since its HasRows flag picks UPDATE or INSERT.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Beltaro.FastSeller.Gerador.Util
{
    public class SqlUtil
    {
        #region Métodos Públicos
        /// <summary>
        /// Executa o script em lotes, separados pelas linhas que contêm apenas GO.
        /// </summary>
        public static void ExecuteScripts(string connectionString, string script)
        {
            using (var conexao = new SqlConnection(connectionString))
            {
                conexao.Open();
                // Example: "CREATE TABLE T (A INT)\nGO\nSELECT 1" gives two batches; GO must stand
                // alone on its line, in any case and with spaces around it allowed, so "GO 5" or a
                // line like "GOTO x" does not split.
                foreach (var lote in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    // Pieces of only whitespace, such as the text after a final GO, are skipped
                    // instead of being sent as commands.
                    if (lote.Trim().Length == 0)
                        continue;
                    using (var comando = new SqlCommand(lote, conexao))
                        comando.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Lê os parâmetros de LX_CONFIG_INTEGRACAO_FAST_SELLER; sem registro, HasRows fica false.
        /// </summary>
        public static ConfigModel ListarParametros(string connectionString)
        {
            using (var conexao = new SqlConnection(connectionString))
            using (var comando = new SqlCommand("SELECT TOP 1 * FROM LX_CONFIG_INTEGRACAO_FAST_SELLER", conexao))
            {
                conexao.Open();
                using (var leitor = comando.ExecuteReader())
                {
                    if (!leitor.Read())
                        return new ConfigModel();
                    return new ConfigModel(leitor) { HasRows = true };
                }
            }
        }

        /// <summary>
        /// Grava os parâmetros: UPDATE quando já havia registro (HasRows), senão INSERT.
        /// </summary>
        public static void SalvarParametros(string connectionString, ConfigModel configModel)
        {
            // The UPDATE has no WHERE clause, so it writes every row of the table with the same
            // values.
            var sql = configModel.HasRows
                ? "UPDATE LX_CONFIG_INTEGRACAO_FAST_SELLER SET TIPO_VARIACAO_SKU = @TIPO_VARIACAO_SKU, DIAS_GERACAO_ESTOQUE = @DIAS_GERACAO_ESTOQUE, NOME_LOJA_PORTAL = @NOME_LOJA_PORTAL, CODIGO_LOJA_PORTAL = @CODIGO_LOJA_PORTAL, IDENTIFICACAO_ARQUIVO = @IDENTIFICACAO_ARQUIVO, SEPARADOR = @SEPARADOR, SECRET_KEY = @SECRET_KEY, QTDE_PROTECAO_ESTOQUE = @QTDE_PROTECAO_ESTOQUE, TEMPO_PROCESSAMENTO = @TEMPO_PROCESSAMENTO, URL_API = @URL_API"
                : "INSERT INTO LX_CONFIG_INTEGRACAO_FAST_SELLER (TIPO_VARIACAO_SKU, DIAS_GERACAO_ESTOQUE, NOME_LOJA_PORTAL, CODIGO_LOJA_PORTAL, IDENTIFICACAO_ARQUIVO, SEPARADOR, SECRET_KEY, QTDE_PROTECAO_ESTOQUE, TEMPO_PROCESSAMENTO, URL_API) VALUES (@TIPO_VARIACAO_SKU, @DIAS_GERACAO_ESTOQUE, @NOME_LOJA_PORTAL, @CODIGO_LOJA_PORTAL, @IDENTIFICACAO_ARQUIVO, @SEPARADOR, @SECRET_KEY, @QTDE_PROTECAO_ESTOQUE, @TEMPO_PROCESSAMENTO, @URL_API)";

            using (var conexao = new SqlConnection(connectionString))
            using (var comando = new SqlCommand(sql, conexao))
            {
                // Numbers go as short and null strings as empty text, so this save never writes
                // NULL into these columns.
                comando.Parameters.AddWithValue("@TIPO_VARIACAO_SKU", (short)configModel.TipoVariacaoSku);
                comando.Parameters.AddWithValue("@DIAS_GERACAO_ESTOQUE", (short)configModel.DiasGeracaoEstoque);
                comando.Parameters.AddWithValue("@NOME_LOJA_PORTAL", configModel.NomeLojaPortal ?? "");
                comando.Parameters.AddWithValue("@CODIGO_LOJA_PORTAL", configModel.CodigoFilialPortal ?? "");
                comando.Parameters.AddWithValue("@IDENTIFICACAO_ARQUIVO", configModel.IdentificacaoArquivo ?? "");
                comando.Parameters.AddWithValue("@SEPARADOR", configModel.Separador ?? "");
                comando.Parameters.AddWithValue("@SECRET_KEY", configModel.SecretKey ?? "");
                comando.Parameters.AddWithValue("@QTDE_PROTECAO_ESTOQUE", (short)configModel.QtdeProtecaoEstoque);
                comando.Parameters.AddWithValue("@TEMPO_PROCESSAMENTO", (short)configModel.TempoProcessamento);
                comando.Parameters.AddWithValue("@URL_API", configModel.UrlApi ?? "");
                conexao.Open();
                comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Executa LX_FAST_SELLER_GERA_CSV_ESTOQUE com os parâmetros e devolve o estoque a enviar.
        /// </summary>
        public static DataTable ExecStoredProcedure(string connectionString, ConfigModel configModel)
        {
            var tabela = new DataTable();
            using (var conexao = new SqlConnection(connectionString))
            using (var comando = new SqlCommand("LX_FAST_SELLER_GERA_CSV_ESTOQUE", conexao))
            {
                comando.CommandType = CommandType.StoredProcedure;
                // CodigoFilial is a different member from CodigoFilialPortal; a null one is sent
                // as DBNull.Value so the parameter reaches the procedure as SQL NULL.
                comando.Parameters.AddWithValue("@CODIGO_FILIAL", (object)configModel.CodigoFilial ?? DBNull.Value);
                comando.Parameters.AddWithValue("@TIPO_VARIACAO_SKU", configModel.TipoVariacaoSku);
                comando.Parameters.AddWithValue("@DIAS_GERACAO_ESTOQUE", configModel.DiasGeracaoEstoque);
                comando.Parameters.AddWithValue("@QTDE_PROTECAO_ESTOQUE", configModel.QtdeProtecaoEstoque);
                conexao.Open();
                // Load copies the rows into the table, so it stays usable after the using blocks
                // close the connection.
                using (var leitor = comando.ExecuteReader())
                    tabela.Load(leitor);
            }
            return tabela;
        }
        #endregion
    }
}
