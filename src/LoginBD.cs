/*
 * Shows a dialog that collects SQL Server connection details, tests them by opening a connection,
 * and hands the result back to the caller. The caller sets the public properties before showing
 * the form, and Load copies them into the controls. Opening the database list calls EnumDatabases,
 * which connects with the values currently typed and fills the combo. Clicking Conectar copies the
 * controls back into the fields, builds a connection string and opens the shared m_objCon. On
 * success it stores that string, sets Ok and closes the form, so the caller then reads Ok,
 * ConnectionString and Conexao.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace Beltaro.FastSeller.Gerador
{
    ///
	/// Tela simples para conectar em um banco de dados.
	/// 
	public class LoginBD : System.Windows.Forms.Form
	{
        ///
        ///Indica se a conexão usa Autenticação do Windows.
        ///
        public bool m_blnAW;

        /// <summary>
        /// These fields back the public properties. Load copies them into the controls, and the
        /// Conectar click copies the controls back into them, so after any attempt they hold what
        /// the user typed last.
        /// </summary>
        string m_strServidor = "";
        string m_strBD = "";
        string m_strUsuario = "";
        string m_strSenha = "";
        /// <summary>
        /// Holds the built connection string only after Open succeeded, and is reset to empty after
        /// a failure; the click handler decides success by its length.
        /// </summary>
        string m_strCS = "";
        /// <summary>
        /// Only carried between the property and chkDadosCon; nothing else in this form acts on it.
        /// </summary>
        bool salvarDadosLogin;
        /// <summary>
        /// Set to true only after a successful connect, and no shown code sets it back to false.
        /// </summary>
        bool m_blnOk;

        /// <summary>
        /// Created on the first Conectar click and reused by later clicks, so Conexao returns null
        /// until the user has tried at least once.
        /// </summary>
        private System.Data.SqlClient.SqlConnection m_objCon;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox checkBoxAW;
        private System.Windows.Forms.TextBox textBoxServidor;
        private System.Windows.Forms.TextBox textBoxUsuario;
        private System.Windows.Forms.TextBox textBoxSenha;
        private System.Windows.Forms.Button buttonConectar;
        private System.Windows.Forms.ComboBox cmbDatabase;
        private System.Windows.Forms.CheckBox chkDadosCon;
        
        ///
        /// Servidor Informado
        /// 
        public string Servidor
        {
            get
            {
                return m_strServidor;
            }
            set
            {
                m_strServidor = value;
            }
        }

        ///
        /// Banco de Dados Infomado
        /// 
        public string BD
        {
            get
            {
                return m_strBD;
            }
            set
            {
                m_strBD = value;
            }
        }

        ///
        /// Usuário Informado
        /// 
        public string Usuario
        {
            get
            {
                return m_strUsuario;
            }
            set
            {
                m_strUsuario = value;
            }
        }

        ///
        /// Senha Informada
        /// 
        public string Senha
        {
            get
            {
                return m_strSenha;
            }
            set
            {
                m_strSenha = value;
            }
        }

        ///
        /// Informa se Autenticação Segura
        /// 
        public bool AutenticacaoWindows
        {
            get
            {
                return m_blnAW;
            }
            set
            {
                m_blnAW = value;
            }
        }

        ///
        /// String de Conexão
        /// 
        public string ConnectionString
        {
            get
            {
                return m_strCS;
            }
            set
            {
                m_strCS = value;
            }
        }

        ///
        /// Indica se será salvo os dados de conexão
        /// 
        public bool SalvarDadosLogin
        {
            get
            {
                return salvarDadosLogin;
            }
            set
            {
                salvarDadosLogin = value;
            }
        }

        ///
        /// Conexão Atual
        /// 
        public SqlConnection Conexao
        {
            // After a successful attempt this is the connection the click handler opened; closing
            // the form does not close it.
            get
            {
                return m_objCon;
            }
        }

        ///
        /// Indica se a Conexão foi Informada e Ok
        /// 
        public bool Ok
        {
            get
            {
                return m_blnOk;
            }
        }

        ///
        /// Construtor da Classe
        /// 
		public LoginBD()
		{
			// InitializeComponent creates the controls and subscribes Load, Click and DropDown, so
			// it must run before anything touches a control.
			InitializeComponent();
		}

        ///
        /// Form Load.
        /// 
        private void LoginBD_Load (object sender, System.EventArgs e)
        {
            // Load fires on first show, so only properties set before Show or ShowDialog reach the
            // controls. An unset property is an empty string and replaces the designer's default
            // text, so textBoxServidor ends up blank if Servidor was never assigned.
            textBoxServidor.Text = m_strServidor;
            textBoxUsuario.Text = m_strUsuario;
            textBoxSenha.Text = m_strSenha;
            // A drop-down list shows only its own items, so the preset database is added to it.
            if (!string.IsNullOrEmpty(m_strBD))
            {
                cmbDatabase.Items.Add(m_strBD);
                cmbDatabase.SelectedItem = m_strBD;
            }
            // The check boxes mirror the two flags in the same way; Windows authentication starts
            // unchecked unless AutenticacaoWindows was set.
            checkBoxAW.Checked = m_blnAW;
            chkDadosCon.Checked = salvarDadosLogin;
        }


        ///
        /// Tenta Conectar no Banco de Dados
        private void buttonConectar_Click(object sender, System.EventArgs e)
        {
            m_strServidor = textBoxServidor.Text;
            // Text of a DropDownList combo is the selected item, or empty when nothing is chosen,
            // and it becomes InitialCatalog as it is.
            m_strBD = cmbDatabase.Text;
            m_strUsuario = textBoxUsuario.Text;
            m_strSenha = textBoxSenha.Text;
            m_blnAW = checkBoxAW.Checked;
            salvarDadosLogin = chkDadosCon.Checked;

            // The builder escapes values that contain semicolons or quotes, so a password such as
            // a;b cannot split into extra keywords.
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.PacketSize = 4096;
            // With Windows authentication, User ID and Password are left unset even if the boxes
            // hold text.
            if (m_blnAW)
            {
                csb.IntegratedSecurity = true;
            }
            else
            {
                csb.UserID = m_strUsuario;
                csb.Password = m_strSenha;
            }
            csb.DataSource = m_strServidor;
            // With PersistSecurityInfo false, the ConnectionString of the opened SqlConnection no
            // longer returns the password.
            csb.PersistSecurityInfo = false;
            csb.InitialCatalog = m_strBD;
            string cs = csb.ConnectionString;

            if (m_objCon == null)
            {
                m_objCon = new System.Data.SqlClient.SqlConnection();
            }

            // Setting ConnectionString on an open SqlConnection throws, so a connection left open
            // by an earlier click must be closed first.
            if (m_objCon.State != ConnectionState.Closed)
            {
                m_objCon.Close();
            }

            m_objCon.ConnectionString = cs;
            try
            {
                // Any failure in Open leaves m_strCS empty and shows a message, and the form stays
                // open so the user can correct the fields and retry.
                m_objCon.Open();
                m_strCS = cs;
            }
            catch (Exception)
            {
                m_strCS = "";
                MessageBox.Show("Não foi possível conectar.");
            }

            if (m_strCS.Length > 0)
            {
                m_blnOk = true;
                // Closing the form ends ShowDialog for the caller, who checks Ok to tell success
                // from the user simply closing the window.
                this.Close();
            }
        }

        ///
        /// Enumera os Bancos no Servidor e CS Informadas
        /// 
        public bool EnumDatabases(ComboBox databaseCombo) 
        {
            // Reads the text boxes rather than the fields, so it works before Conectar is ever
            // clicked. No InitialCatalog is set, and when IntegratedSecurity is true SqlClient
            // ignores the typed user and password.
            SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder();

            cb.ApplicationName = "BeltaroPOS.RappiRapido";
            cb.DataSource = this.textBoxServidor.Text;
            cb.IntegratedSecurity = this.checkBoxAW.Checked;
            cb.Password = this.textBoxSenha.Text;
            cb.UserID = this.textBoxUsuario.Text;
            
            using (var conn = new SqlConnection(cb.ConnectionString)) 
            {
                try 
                {
                    // On failure the combo keeps its current items, because Clear only runs after
                    // the connection opens, and the method returns false.
                    conn.Open();
                }
                catch (Exception e) 
                {
                    MessageBox.Show(
                         string.Format(
                        "Não foi possível enumerar os bancos de dados devido ao seguinte erro:\n\n{0}",
                        e.Message), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                databaseCombo.Items.Clear();
                using (var cmd = conn.CreateCommand()) 
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Runs this stored procedure in master and reads its first column of each row
                    // as a database name.
                    cmd.CommandText = "master.dbo.sp_MShasdbaccess";
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read()) 
                        {
                            // TrimEnd removes trailing spaces, so a padded name still matches the
                            // exclusion list below.
                            string dbName = rdr.GetString(0).TrimEnd();
                            // The comparison is exact and case-sensitive: "master" is skipped but
                            // "Master" would be listed.
                            if (dbName != "master" && dbName != "tempdb" && dbName != "model" && dbName != "msdb" && dbName != "pubs")
                            {
                                databaseCombo.Items.Add(dbName);
                            }
                        }
                    }
                }
                conn.Close();
            }
            // Returns true whenever the query ran, even if every row was filtered out and the list
            // is empty.
            return true;
        }

        /// <summary>
        /// These handlers are empty; the ones subscribed in InitializeComponent must also lose
        /// their += line if removed.
        /// </summary>
        private void textBoxSenha_TextChanged (object sender, System.EventArgs e){}
        private void textBoxUsuario_TextChanged (object sender, System.EventArgs e){}
        private void textBoxBD_TextChanged (object sender, System.EventArgs e){}
        private void textBoxServidor_TextChanged (object sender, System.EventArgs e){}
        private void checkBoxAW_CheckedChanged (object sender, System.EventArgs e){}
        private void label4_Click (object sender, System.EventArgs e){}
        private void label3_Click (object sender, System.EventArgs e){}
        private void label2_Click (object sender, System.EventArgs e){}
        private void label1_Click (object sender, System.EventArgs e){}
        private void cmbDatabase_DropDown(object sender, EventArgs e)
        {
            // Runs each time the list opens, so every opening reconnects to the server and
            // rebuilds the items from scratch.
            EnumDatabases(sender as ComboBox);
        }

        ///
        /// Libera os recursos utilizados.
        /// 
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls and wires the handlers. The default server, user and
        /// password texts set here are replaced by the property values in Load, and cmbDatabase is
        /// a DropDownList, so only listed names can be chosen.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginBD));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.checkBoxAW = new System.Windows.Forms.CheckBox();
            this.textBoxServidor = new System.Windows.Forms.TextBox();
            this.textBoxUsuario = new System.Windows.Forms.TextBox();
            this.textBoxSenha = new System.Windows.Forms.TextBox();
            this.buttonConectar = new System.Windows.Forms.Button();
            this.cmbDatabase = new System.Windows.Forms.ComboBox();
            this.chkDadosCon = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(48, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Servidor:";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(48, 159);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Banco de dados:";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(48, 79);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(46, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Usuário:";
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(48, 116);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Senha:";
            this.label4.Click += new System.EventHandler(this.label4_Click);
            // 
            // checkBoxAW
            // 
            this.checkBoxAW.AutoSize = true;
            this.checkBoxAW.Location = new System.Drawing.Point(142, 47);
            this.checkBoxAW.Name = "checkBoxAW";
            this.checkBoxAW.Size = new System.Drawing.Size(151, 17);
            this.checkBoxAW.TabIndex = 4;
            this.checkBoxAW.Text = "Autenticação do Windows";
            this.checkBoxAW.UseVisualStyleBackColor = true;
            this.checkBoxAW.CheckedChanged += new System.EventHandler(this.checkBoxAW_CheckedChanged);
            // 
            // textBoxServidor
            // 
            this.textBoxServidor.Location = new System.Drawing.Point(142, 12);
            this.textBoxServidor.Name = "textBoxServidor";
            this.textBoxServidor.Size = new System.Drawing.Size(150, 20);
            this.textBoxServidor.TabIndex = 5;
            this.textBoxServidor.Text = "dbserver.example";
            this.textBoxServidor.TextChanged += new System.EventHandler(this.textBoxServidor_TextChanged);
            // 
            // textBoxUsuario
            // 
            this.textBoxUsuario.Location = new System.Drawing.Point(142, 79);
            this.textBoxUsuario.Name = "textBoxUsuario";
            this.textBoxUsuario.Size = new System.Drawing.Size(150, 20);
            this.textBoxUsuario.TabIndex = 7;
            this.textBoxUsuario.Text = "sa";
            this.textBoxUsuario.TextChanged += new System.EventHandler(this.textBoxUsuario_TextChanged);
            // 
            // textBoxSenha
            // 
            this.textBoxSenha.Location = new System.Drawing.Point(142, 116);
            this.textBoxSenha.Name = "textBoxSenha";
            this.textBoxSenha.PasswordChar = '*';
            this.textBoxSenha.Size = new System.Drawing.Size(150, 20);
            this.textBoxSenha.TabIndex = 8;
            this.textBoxSenha.Text = "<password>";
            this.textBoxSenha.TextChanged += new System.EventHandler(this.textBoxSenha_TextChanged);
            // 
            // buttonConectar
            // 
            this.buttonConectar.BackColor = System.Drawing.Color.DarkOrange;
            this.buttonConectar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonConectar.Font = new System.Drawing.Font("Dosis", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonConectar.Location = new System.Drawing.Point(142, 219);
            this.buttonConectar.Name = "buttonConectar";
            this.buttonConectar.Size = new System.Drawing.Size(123, 30);
            this.buttonConectar.TabIndex = 9;
            this.buttonConectar.Text = "Conectar";
            this.buttonConectar.UseVisualStyleBackColor = false;
            this.buttonConectar.Click += new System.EventHandler(this.buttonConectar_Click);
            // 
            // cmbDatabase
            // 
            this.cmbDatabase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDatabase.FormattingEnabled = true;
            this.cmbDatabase.Location = new System.Drawing.Point(142, 151);
            this.cmbDatabase.Name = "cmbDatabase";
            this.cmbDatabase.Size = new System.Drawing.Size(200, 21);
            this.cmbDatabase.TabIndex = 10;
            this.cmbDatabase.DropDown += new System.EventHandler(this.cmbDatabase_DropDown);
            // 
            // chkDadosCon
            // 
            this.chkDadosCon.AutoSize = true;
            this.chkDadosCon.Location = new System.Drawing.Point(142, 187);
            this.chkDadosCon.Name = "chkDadosCon";
            this.chkDadosCon.Size = new System.Drawing.Size(149, 17);
            this.chkDadosCon.TabIndex = 11;
            this.chkDadosCon.Text = "Gravar dados de conexão";
            this.chkDadosCon.UseVisualStyleBackColor = true;
            // 
            // LoginBD
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(417, 261);
            this.Controls.Add(this.chkDadosCon);
            this.Controls.Add(this.cmbDatabase);
            this.Controls.Add(this.buttonConectar);
            this.Controls.Add(this.textBoxSenha);
            this.Controls.Add(this.textBoxUsuario);
            this.Controls.Add(this.textBoxServidor);
            this.Controls.Add(this.checkBoxAW);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginBD";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fast Seller - Login";
            this.Load += new System.EventHandler(this.LoginBD_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
