/*
 * Edits the single row of integration settings: on Load it reads the row through
 * SqlUtil.ListarParametros into the configModel field and copies its ten values into text boxes,
 * and Gravar parses the boxes back into that same object and saves it with
 * SqlUtil.SalvarParametros. Keeping the loaded object matters, because its HasRows flag decides
 * whether the save updates or inserts. A parse or database error is shown in a MsgBox and leaves
 * the form open. Only a successful save sets AtualizouParametros and TempoProcessamento and closes
 * the form, so callers read those properties after it closes.
 */
using System;
using System.Windows.Forms;
using Beltaro.FastSeller.Gerador.Util;

namespace Beltaro.FastSeller.Gerador
{
    ///
    /// Tela de parâmetros da integração, gravados em LX_CONFIG_INTEGRACAO_FAST_SELLER.
    /// 
    public class ConfigUtil : Form
    {
        private readonly string connectionString;
        /// <summary>
        /// Filled on Load and reused on save, so the HasRows value set by ListarParametros reaches
        /// SalvarParametros.
        /// </summary>
        private ConfigModel configModel;

        ///
        /// Indica se os parâmetros foram gravados.
        /// 
        public bool AtualizouParametros { get; private set; }

        ///
        /// Tempo de processamento gravado, em minutos.
        /// 
        public int TempoProcessamento { get; private set; }

        public ConfigUtil(string connectionString)
        {
            this.connectionString = connectionString;
            InitializeComponent();
        }

        private void ConfigUtil_Load(object sender, EventArgs e)
        {
            configModel = SqlUtil.ListarParametros(connectionString);
            // With no row the boxes stay empty, and saving then needs every numeric box filled,
            // because short.Parse rejects empty text.
            if (!configModel.HasRows)
                return;
            txtTipoVariacaoSku.Text = configModel.TipoVariacaoSku.ToString();
            txtDiasGeracaoEstoque.Text = configModel.DiasGeracaoEstoque.ToString();
            txtNomeLojaPortal.Text = configModel.NomeLojaPortal;
            txtCodigoLojaPortal.Text = configModel.CodigoFilialPortal;
            txtIdentificacaoArquivo.Text = configModel.IdentificacaoArquivo;
            txtSeparador.Text = configModel.Separador;
            txtSecretKey.Text = configModel.SecretKey;
            txtQtdeProtecaoEstoque.Text = configModel.QtdeProtecaoEstoque.ToString();
            txtTempoProcessamento.Text = configModel.TempoProcessamento.ToString();
            txtUrlApi.Text = configModel.UrlApi;
        }

        private void btnGravar_Click(object sender, EventArgs e)
        {
            try
            {
                // short.Parse throws on empty or non-numeric text and on values outside -32768 to
                // 32767, such as "40000"; fields assigned before the failing box keep their new
                // values in configModel.
                configModel.TipoVariacaoSku = short.Parse(txtTipoVariacaoSku.Text);
                configModel.DiasGeracaoEstoque = short.Parse(txtDiasGeracaoEstoque.Text);
                configModel.NomeLojaPortal = txtNomeLojaPortal.Text;
                configModel.CodigoFilialPortal = txtCodigoLojaPortal.Text;
                configModel.IdentificacaoArquivo = txtIdentificacaoArquivo.Text;
                configModel.Separador = txtSeparador.Text;
                configModel.SecretKey = txtSecretKey.Text;
                configModel.QtdeProtecaoEstoque = short.Parse(txtQtdeProtecaoEstoque.Text);
                configModel.TempoProcessamento = short.Parse(txtTempoProcessamento.Text);
                configModel.UrlApi = txtUrlApi.Text;

                SqlUtil.SalvarParametros(connectionString, configModel);
            }
            catch (Exception ex)
            {
                new MsgBox("Alerta", ex.Message, false).ShowDialog();
                return;
            }

            AtualizouParametros = true;
            TempoProcessamento = configModel.TempoProcessamento;
            Close();
        }

        #region Designer
        private System.Windows.Forms.TextBox txtTipoVariacaoSku;
        private System.Windows.Forms.TextBox txtDiasGeracaoEstoque;
        private System.Windows.Forms.TextBox txtNomeLojaPortal;
        private System.Windows.Forms.TextBox txtCodigoLojaPortal;
        private System.Windows.Forms.TextBox txtIdentificacaoArquivo;
        private System.Windows.Forms.TextBox txtSeparador;
        private System.Windows.Forms.TextBox txtSecretKey;
        private System.Windows.Forms.TextBox txtQtdeProtecaoEstoque;
        private System.Windows.Forms.TextBox txtTempoProcessamento;
        private System.Windows.Forms.TextBox txtUrlApi;
        private System.Windows.Forms.Button btnGravar;

        // Cada parâmetro é uma linha da tela: o rótulo à esquerda e a caixa de texto à direita.
        private System.Windows.Forms.TextBox AdicionarCampo(string rotulo, int linha)
        {
            var label = new System.Windows.Forms.Label();
            label.AutoSize = true;
            // Rows are 30 pixels apart: row 8 puts the label at y 255 and the box at y 252, the
            // label 3 pixels lower to line up with the box text; TabIndex equals the row, so
            // tabbing goes top to bottom and ends at btnGravar (10).
            label.Location = new System.Drawing.Point(12, 15 + 30 * linha);
            label.Text = rotulo;
            var textBox = new System.Windows.Forms.TextBox();
            textBox.Location = new System.Drawing.Point(200, 12 + 30 * linha);
            textBox.Size = new System.Drawing.Size(285, 20);
            textBox.TabIndex = linha;
            this.Controls.Add(label);
            this.Controls.Add(textBox);
            return textBox;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.txtTipoVariacaoSku = AdicionarCampo("Tipo de variação do SKU:", 0);
            this.txtDiasGeracaoEstoque = AdicionarCampo("Dias de geração do estoque:", 1);
            this.txtNomeLojaPortal = AdicionarCampo("Nome da loja no portal:", 2);
            this.txtCodigoLojaPortal = AdicionarCampo("Código da loja no portal:", 3);
            this.txtIdentificacaoArquivo = AdicionarCampo("Identificação do arquivo:", 4);
            this.txtSeparador = AdicionarCampo("Separador:", 5);
            this.txtSecretKey = AdicionarCampo("Secret key:", 6);
            this.txtQtdeProtecaoEstoque = AdicionarCampo("Qtde. de proteção do estoque:", 7);
            this.txtTempoProcessamento = AdicionarCampo("Tempo de processamento (min):", 8);
            this.txtUrlApi = AdicionarCampo("URL da API:", 9);
            // 
            // btnGravar
            // 
            this.btnGravar = new System.Windows.Forms.Button();
            this.btnGravar.BackColor = System.Drawing.Color.DarkOrange;
            this.btnGravar.Location = new System.Drawing.Point(190, 312);
            this.btnGravar.Name = "btnGravar";
            this.btnGravar.Size = new System.Drawing.Size(117, 30);
            this.btnGravar.TabIndex = 10;
            this.btnGravar.Text = "Gravar";
            this.btnGravar.UseVisualStyleBackColor = false;
            this.btnGravar.Click += new System.EventHandler(this.btnGravar_Click);
            // 
            // ConfigUtil
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(497, 354);
            this.Controls.Add(this.btnGravar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigUtil";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fast Seller - Configurações";
            this.Load += new System.EventHandler(this.ConfigUtil_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
