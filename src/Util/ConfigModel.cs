/*
 * Holds one row of configuration read from a data reader. Completar reads each value by column
 * name and trims the string columns. It rethrows any read failure as a new Exception. CodigoFilial
 * and HasRows are never filled by Completar.
 */
using System;
using System.Data;
using System.Text;

namespace Beltaro.FastSeller.Gerador.Util
{
    public class ConfigModel
    {
        private int _tempoProcessamento;
        public int TipoVariacaoSku { get; set; }
        public int DiasGeracaoEstoque { get; set; }
        public string NomeLojaPortal { get; set; }
        public string CodigoFilialPortal { get; set; }
        public string CodigoFilial { get; set; }
        public string IdentificacaoArquivo { get; set; }
        public string Separador { get; set; }
        public string SecretKey { get; set; }
        public int QtdeProtecaoEstoque { get; set; }

        public int TempoProcessamento
        {
            get 
            { 
                return _tempoProcessamento;
            }
            set 
            {
                // Zero or negative becomes 60: 0 → 60, -5 → 60, 30 → 30.
                if (value <= 0)
                    _tempoProcessamento = 60;
                else
                    _tempoProcessamento = value;
            }
        }
        public string UrlApi { get; set; }
        public bool HasRows { get; set; }

        public ConfigModel() { }

        /// <summary>
        /// The reader must already be positioned on a row, since Completar reads values without
        /// calling Read.
        /// </summary>
        public ConfigModel(IDataReader dataReader) 
        {
            Completar(dataReader);
        }

        public void Completar(IDataReader dataReader)
        {
            try
            {
                // GetInt16 requires 16-bit integer columns; a NULL or a column of another integer
                // type throws. GetString also throws on NULL.
                TipoVariacaoSku = dataReader.GetInt16(dataReader.GetOrdinal("TIPO_VARIACAO_SKU"));
                DiasGeracaoEstoque = dataReader.GetInt16(dataReader.GetOrdinal("DIAS_GERACAO_ESTOQUE"));
                NomeLojaPortal = dataReader.GetString(dataReader.GetOrdinal("NOME_LOJA_PORTAL")).Trim();
                // CodigoFilialPortal is filled from the CODIGO_LOJA_PORTAL column.
                CodigoFilialPortal = dataReader.GetString(dataReader.GetOrdinal("CODIGO_LOJA_PORTAL")).Trim();
                IdentificacaoArquivo = dataReader.GetString(dataReader.GetOrdinal("IDENTIFICACAO_ARQUIVO")).Trim();
                Separador = dataReader.GetString(dataReader.GetOrdinal("SEPARADOR")).Trim();
                SecretKey = dataReader.GetString(dataReader.GetOrdinal("SECRET_KEY")).Trim();
                QtdeProtecaoEstoque = dataReader.GetInt16(dataReader.GetOrdinal("QTDE_PROTECAO_ESTOQUE"));
                TempoProcessamento = dataReader.GetInt16(dataReader.GetOrdinal("TEMPO_PROCESSAMENTO"));
                UrlApi = dataReader.GetString(dataReader.GetOrdinal("URL_API")).Trim();
            }
            catch (Exception ex)
            {
                // The new exception keeps the message but takes the original's InnerException as
                // its inner, so the original exception object and its type are not kept.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
    }
}
