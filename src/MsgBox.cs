/*
 * Small dialog whose constructor builds the icon, label and OK button, then sets the title, the
 * message and the system information icon when informacao is true, else the warning icon; OK, or
 * Enter through AcceptButton, closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Beltaro.FastSeller.Gerador
{
    ///
    /// Caixa de mensagem do aplicativo: ícone de informação ou de alerta, a mensagem e o botão OK.
    /// 
    public class MsgBox : Form
    {
        private PictureBox pictureBoxIcone;
        private Label lblMensagem;
        private Button btnOk;

        public MsgBox(string titulo, string mensagem, bool informacao)
        {
            InitializeComponent();
            Text = titulo;
            lblMensagem.Text = mensagem;
            pictureBoxIcone.Image = (informacao ? SystemIcons.Information : SystemIcons.Warning).ToBitmap();
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.pictureBoxIcone = new System.Windows.Forms.PictureBox();
            this.lblMensagem = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pictureBoxIcone
            // 
            this.pictureBoxIcone.Location = new System.Drawing.Point(12, 12);
            this.pictureBoxIcone.Name = "pictureBoxIcone";
            this.pictureBoxIcone.Size = new System.Drawing.Size(32, 32);
            // 
            // lblMensagem
            // 
            this.lblMensagem.Location = new System.Drawing.Point(56, 12);
            this.lblMensagem.Name = "lblMensagem";
            this.lblMensagem.Size = new System.Drawing.Size(370, 110);
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.DarkOrange;
            this.btnOk.Location = new System.Drawing.Point(176, 130);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 30);
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = false;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // MsgBox
            // 
            this.AcceptButton = this.btnOk;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(440, 172);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lblMensagem);
            this.Controls.Add(this.pictureBoxIcone);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MsgBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
