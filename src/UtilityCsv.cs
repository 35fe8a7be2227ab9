/*
 * Runs a WinForms window, which can hide to the tray, that builds stock CSV files from a SQL
 * Server database and uploads them. On load it reads BeltaroUtilities.cfg through sConfigFile and
 * shows LoginBD when no saved connection exists or the saved one fails. It then reads the latest
 * CODIGO_FILIAL, runs two resource scripts, loads ConfigModel and creates the working folders, and
 * only after that creates the static aTimer. Each accepted tick calls SendStockFileToApi, which
 * writes the CSV to PendignFiles, posts it and moves it to SentFiles. The manual button only
 * writes the file. m_InfoConexao, ConfigModel and codigoFilial are shared by all these paths.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using DataTableExport;
using Beltaro.FastSeller.Gerador.Model;
using Beltaro.FastSeller.Gerador.Properties;
using Beltaro.FastSeller.Gerador.Util;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace Beltaro.FastSeller.Gerador
{
  public class UtilityCsv : Form
  {
    #region "Estruturas"
    /// <summary>
    /// Settings kept in BeltaroUtilities.cfg as one bracketed tag followed by its value per line.
    /// Because m_ConfigFile is a struct field, Ler and Gravar change it in place. Assigning InfoCon
    /// copies the values, but the copies share one SqlConnection.
    /// </summary>
    public struct sConfigFile
    {
      public sInfoConexao InfoCon;
      public string       CertSubject;
      public string       CodigoFilial;
      public string       CodigoFilialOld;
      public string       CnpjFilial;
      public DateTime     DataIniBX;
      public bool         DataIniBXValida;
      public bool         CertDb;

      /// <summary>
      /// Returns the text after the first occurrence of Campo up to the next CRLF, or the rest of
      /// the file when no CRLF follows, or an empty string when the tag is absent. Example: in
      /// [BD]Loja, CRLF, [USUARIO]sa, the tag is at 0 and the CRLF at 8, so Substring(4, 4) gives
      /// Loja.
      /// </summary>
      private string ObterConteudoCampo(string Campo, string ConteudoArquivo)
      {
        string Retorno = "";
        int Tamanho;
        string TextoTratar;
        string Conteudo;

        int Posicao = ConteudoArquivo.IndexOf(Campo);
        if (Posicao >= 0)
        {
          TextoTratar = ConteudoArquivo.Substring(Posicao);
          Tamanho = TextoTratar.IndexOf(cstCRLF);
          if (Tamanho > 0)
            Conteudo = TextoTratar.Substring(Campo.Length, Tamanho - Campo.Length);
          else
            Conteudo = TextoTratar.Substring(Campo.Length);
          Retorno = Conteudo;
        }
        return Retorno;
      }

      public void Ler()
      {
        // A missing file returns at once, leaving every field at its default: null strings, false
        // flags and a null objCon. UtilityCsv_Load uses that null objCon to tell that there is no
        // saved login.
        var AplPath = Application.StartupPath + @"\BeltaroUtilities.cfg";
        if (!File.Exists(AplPath))
          return;
        string sConteudo = File.ReadAllText(AplPath);
        InfoCon.Servidor = ObterConteudoCampo(cstServidor, sConteudo);
        InfoCon.BD = ObterConteudoCampo(cstBD, sConteudo);
        InfoCon.Usuario = ObterConteudoCampo(cstUsuario, sConteudo);
        InfoCon.Senha = ObterConteudoCampo(cstSenha, sConteudo);
        string sAw = ObterConteudoCampo(cstAW, sConteudo);
        // Only the text true, in any letter case, sets the flag. Gravar writes the bool by
        // concatenation as True, so the value survives a save and reload.
        InfoCon.AW = sAw.ToLower() == "true";
        InfoCon.ConnectionString = ObterConteudoCampo(cstConString, sConteudo);

        CertSubject = ObterConteudoCampo(cstCertSubject, sConteudo);
        CodigoFilial = ObterConteudoCampo(cstCodigoFilial, sConteudo);
        string sCertDb = ObterConteudoCampo(cstCertDb, sConteudo);
        CertDb = sCertDb.ToLower() == "true";

        string DataIniBXConfig = ObterConteudoCampo(cstDataIniBX, sConteudo);
        // objCon is still null here, so RetornarConexaoDb creates a new, unopened connection from
        // the parts; the stored CONSTR text is not used. A non-null objCon is what marks the file
        // as read.
        InfoCon.objCon = RetornarConexaoDb(InfoCon);
        
        // The value must be exactly eight characters: a four-digit year, then a two-digit month,
        // then a two-digit day. Any other length leaves DataIniBXValida false. Non-digits make
        // Convert.ToInt32 throw, and an impossible month or day makes the DateTime constructor
        // throw.
        if (DataIniBXConfig.Length == 8)
        {
          DataIniBX = new DateTime(Convert.ToInt32(DataIniBXConfig.Substring(0, 4)), Convert.ToInt32(DataIniBXConfig.Substring(4, 2)), Convert.ToInt32(DataIniBXConfig.Substring(6, 2)));
          DataIniBXValida = true;
        }
      }

      /// <summary>
      /// Overwrites the whole file with the six connection entries and a closing blank line.
      /// CERTSUB, CODIGOFILIAL, DATAINIBX and CERTDB are not written, so Ler returns them empty
      /// after a save.
      /// </summary>
      public void Gravar()
      {
        var AplPath = Application.StartupPath + @"\BeltaroUtilities.cfg";
        string sConf = "";
        if (InfoCon.Servidor.Length > 0)
        {
          sConf += cstServidor + InfoCon.Servidor + cstCRLF;
          sConf += cstBD + InfoCon.BD + cstCRLF;
          sConf += cstUsuario + InfoCon.Usuario + cstCRLF;
          sConf += cstSenha + InfoCon.Senha + cstCRLF;
          sConf += cstAW + InfoCon.AW + cstCRLF;
          sConf += cstConString + InfoCon.ConnectionString + cstCRLF;
        }
        sConf += cstCRLF;
        File.WriteAllText(AplPath, sConf);
      }
    }

    public struct sInfoConexao
    {
      public string           Servidor;
      public string           BD;
      public string           Usuario;
      public string           Senha;
      public bool             AW;
      public string           ConnectionString;
      public SqlConnection    objCon;
    }
    #endregion

    #region "Constants"
    public const string cstServidor = "[SERVIDOR]";
    public const string cstBD = "[BD]";
    public const string cstUsuario = "[USUARIO]";
    public const string cstSenha = "[SENHA]";
    public const string cstAW = "[AW]";
    public const string cstConString = "[CONSTR]";
    public const string cstCertSubject = "[CERTSUB]";
    public const string cstCodigoFilial = "[CODIGOFILIAL]";
    public const string cstDataIniBX = "[DATAINIBX]";
    public const string cstCertDb = "[CERTDB]";

    public const string cstCRLF = "\r\n";
    #endregion

    private sConfigFile m_ConfigFile;
    /// <summary>
    /// m_InfoConexao is the working copy that every database call reads; ConfigurarAmbiente copies
    /// it back into m_ConfigFile.InfoCon.
    /// </summary>
    private sInfoConexao m_InfoConexao;

    #region Properties
    public string pathAutorizados { get; set; }
    public string pathCancelados { get; set; }
    public string pathInutilizados { get; set; }
    public string pathDenegados { get; set; }
    public string pathEventoRegistrado { get; set; }
    public string pathEventoDesconhecido { get; set; }

    public int formLeft { get; set; }
    #endregion

    #region Private Atributes

    /// <summary>
    /// Set by LerOutrasConfiguracoes. It is copied into ConfigModel after each parameter load,
    /// because each SqlUtil.ListarParametros call replaces ConfigModel.
    /// </summary>
    private string codigoFilial { get; set; }
    private ConfigModel ConfigModel = new ConfigModel();
    /// <summary>
    /// Stays null until UtilityCsv_Load has finished its setup. Both buttons and SendStockFileToApi
    /// turn Enabled off during their work and back on at each return, so no new tick is raised
    /// meanwhile.
    /// </summary>
    private static Timer aTimer;
    private ArqLog arqLog = new ArqLog();
    private ApiRetornoModel apiRetornoModel = new ApiRetornoModel();
    #endregion

    public UtilityCsv()
    {
      InitializeComponent();
      notifyIcon.ContextMenuStrip = contextMenuStrip1;
      formLeft = Left;
    }

    /// <summary>
    /// Shows at most two login dialogs before the fixed setup order runs. Cancelling a dialog
    /// closes the form and returns before the timer exists.
    /// </summary>
    private void UtilityCsv_Load(object sender, EventArgs e)
    {
      bool Ok = false;

      LoginBD frmLogin = new LoginBD();

      m_ConfigFile.Ler();

      // Caso o arquivo BeltaroUtilities.cfg ainda não exista
      if (m_ConfigFile.InfoCon.objCon == null)
      {
        // Exibe a tela de Login
        frmLogin.ShowDialog(this);

        if (frmLogin.Ok)
        {
          Ok = true;
          ConfigurarAmbiente(frmLogin);
        }
        else
        {
          // Closing the login without connecting ends the program: nothing below runs.
          this.Close();
          return;
        }
      }

      m_InfoConexao = m_ConfigFile.InfoCon;
      // Tenta conexão

      frmLogin.Servidor = m_InfoConexao.Servidor;
      frmLogin.BD = m_InfoConexao.BD;
      frmLogin.Usuario = m_InfoConexao.Usuario;
      frmLogin.Senha = m_InfoConexao.Senha;
      frmLogin.AutenticacaoWindows = m_InfoConexao.AW;
      // The test uses a string rebuilt from the parts, not the CONSTR value from the file.
      frmLogin.ConnectionString = RetornarConexaoDb(m_InfoConexao).ConnectionString;
      
      // Caso seja informado login e senha incorretos
      try
      {
        // A failed open or a rejected login throws and leads to the dialog in the catch. A false
        // result, meaning no row came back, leads to the dialog after it.
        Ok = ConexaoComSQL(frmLogin.ConnectionString);
      }
      catch (Exception ex)
      {
        frmLogin.ShowDialog(this);

        if (frmLogin.Ok)
        {
          Ok = true;
          ConfigurarAmbiente(frmLogin);
        }
        else
        {
          this.Close();
          return;
        }
      }

      // On a successful test, ConfigurarAmbiente runs with the form filled from the stored values.
      // After a dialog in the catch it runs a second time with the same form.
      if (!Ok)
      {
        frmLogin.ShowDialog(this);
        if (frmLogin.Ok)
          ConfigurarAmbiente(frmLogin);
        else
        {
          Close();
          return;
        }
      }
      else
        ConfigurarAmbiente(frmLogin);

      // Order matters: LerOutrasConfiguracoes sets codigoFilial before LerParametros copies it
      // into ConfigModel, and the scripts run before the parameters are listed.
      LerOutrasConfiguracoes();
      CriarObjetosDb();
      LerParametros();
      CriarDiretorios();

      // TempoProcessamento counts minutes: 15 gives 15 × 60000 = 900000 ms, and zero or less falls
      // back to 3600000 ms, one hour.
      aTimer = new Timer(ConfigModel.TempoProcessamento > 0 ? 60000 * ConfigModel.TempoProcessamento : 3600000);      
      aTimer.Elapsed += OnTimedEvent;
      // No SynchronizingObject is set, so Elapsed is raised on a thread-pool thread and the timed
      // run happens off the UI thread.
      aTimer.AutoReset = true;
      aTimer.Enabled = true;
    }

    /// <summary>
    /// PendignFiles must match exactly the paths in both runs and the Replace that moves files to
    /// SentFiles. CreateDirectory also creates the StockCsvFiles parent.
    /// </summary>
    private void CriarDiretorios()
    {
      string pathPendingFiles = Application.StartupPath + @"\StockCsvFiles\PendignFiles";
      string pathSentFiles = Application.StartupPath + @"\StockCsvFiles\SentFiles";
      string pathLog = Application.StartupPath + @"\Logs";

      if (!Directory.Exists(pathPendingFiles))
        Directory.CreateDirectory(pathPendingFiles);

      if (!Directory.Exists(pathSentFiles))
        Directory.CreateDirectory(pathSentFiles);

      if (!Directory.Exists(pathLog))
        Directory.CreateDirectory(pathLog);
    }

    /// <summary>
    /// The return value is always 1, and the caller ignores it.
    /// </summary>
    private int CriarObjetosDb()
    {
      string script = Resources.CREATE_LX_CONFIG_INTEGRACAO_FAST_SELLER;
      SqlUtil.ExecuteScripts(m_InfoConexao.ConnectionString, script);

      script = Resources.CREATE_LX_FAST_SELLER_GERA_CSV_ESTOQUE;
      SqlUtil.ExecuteScripts(m_InfoConexao.ConnectionString, script);

      return 1;
    }

    /// <summary>
    /// Takes CODIGO_FILIAL from the LOJA_VENDA row with the latest DATA_VENDA. With no rows,
    /// codigoFilial keeps its earlier value and the label shows empty. A SqlException is rethrown
    /// as a plain Exception that carries only its message.
    /// </summary>
    private void LerOutrasConfiguracoes()
    {
      #region TRATATIVA PARA OBTER O CODIGO_FILIAL DA TABELA LOJA_VENDA.

      try
      {
        lblCodigoFilial.Text = "";

        var cmd = new SqlCommand("SELECT TOP 1 CODIGO_FILIAL FROM LOJA_VENDA ORDER BY DATA_VENDA DESC", m_InfoConexao.objCon);
        if (m_InfoConexao.objCon.State != System.Data.ConnectionState.Open)
          m_InfoConexao.objCon.Open();

        var rc = cmd.ExecuteReader();

        while (rc.Read())
        {
          codigoFilial = rc.GetString(rc.GetOrdinal("CODIGO_FILIAL"));
        }

        rc.Close();
      }
      catch (SqlException ex)
      {
        throw new Exception(ex.Message);
      }
      finally
      {
        // Closing the connection also closes a reader left open by an error.
        m_InfoConexao.objCon.Close();
      }

      lblCodigoFilial.Visible = true;
      lblCodigoFilial.Text = codigoFilial;
      lblCodigoFilialText.Visible = true;
      lblCodigoFilialText.Text = "Código da filial: ";

      #endregion
    }

    /// <summary>
    /// Replaces ConfigModel from the database. With no rows it shows an alert and returns before
    /// CodigoFilial is set, so callers check HasRows themselves. DoEvents lets the label repaint
    /// while the UI thread is busy.
    /// </summary>
    private void LerParametros()
    {
      string msgErro = "";

      lblProcesso.Text = "Consultando parâmetros.Aguarde...";
      Application.DoEvents();

      ConfigModel = SqlUtil.ListarParametros(m_InfoConexao.ConnectionString);

      if (!ConfigModel.HasRows)
      {
        msgErro = "Não foram econtrados parâmetros de configuração para a geração do arquivo.\nEntre na opção Configurações e preencha corretamente os parâmetros necessários.";
        MsgBox caixaerro = new MsgBox("Alerta", msgErro, false);
        caixaerro.ShowDialog();
        lblProcesso.Text = "";
        return;
      }

      ConfigModel.CodigoFilial = codigoFilial;
      lblProcesso.Text = "";
      Application.DoEvents();
    }

    /// <summary>
    /// Uses integrated security when AW is set, and otherwise the user id and password. It points a
    /// closed SqlConnection at the string without opening it.
    /// </summary>
    public static SqlConnection RetornarConexaoDb(sInfoConexao dadosConexao)
    {
      string connectionString = string.Empty;
      if (dadosConexao.AW)
      {
        connectionString = "packet size=4096; Integrated Security=SSPI ;" + "data source=" + dadosConexao.Servidor + ";persist security info=false; initial catalog=" + dadosConexao.BD + ";";
      }
      else
      {
        connectionString = "packet size=4096;user id=" + dadosConexao.Usuario + ";" + "password=" + dadosConexao.Senha + ";" + "data source=" + dadosConexao.Servidor + ";persist security info=false; initial catalog=" + dadosConexao.BD + ";";
      }

      // dadosConexao is a copy of the caller's struct, so a connection created here reaches the
      // caller only through the return value.
      if (dadosConexao.objCon == null)
        dadosConexao.objCon = new SqlConnection();

      // SqlConnection accepts a new ConnectionString only while it is closed.
      if (dadosConexao.objCon.State != System.Data.ConnectionState.Closed)
        dadosConexao.objCon.Close();
      dadosConexao.objCon.ConnectionString = connectionString;
      return dadosConexao.objCon;
    }

    /// <summary>
    /// Opens its own connection and runs SELECT 1, and Open throws for an unreachable server or a
    /// rejected login. The using blocks dispose the connection on both returns.
    /// </summary>
    public static bool ConexaoComSQL(string connectionString)
    {
      string strSql = "SELECT 1";

      using (var Conexao = new SqlConnection(connectionString))
      {
        using (var Comando = new SqlCommand(strSql, Conexao))
        {
          Conexao.Open();
          Comando.CommandType = System.Data.CommandType.Text;
          var Leitor = Comando.ExecuteReader();
          Leitor.Read();

          if (Leitor.HasRows)
          {
            return true;
          }
          return false;
        }
      }
    }

    /// <summary>
    /// Copies the login form's values into m_InfoConexao, rebuilds objCon from them, and mirrors
    /// the result into m_ConfigFile. The file is written only when the user asked to save the
    /// login.
    /// </summary>
    private void ConfigurarAmbiente(LoginBD loginBD)
    {
      // Grava a string de conexão na estutura do arquivo de configuração
      // para atualizar o arquivo
      m_InfoConexao.Servidor = loginBD.Servidor;
      m_InfoConexao.BD = loginBD.BD;
      m_InfoConexao.Usuario = loginBD.Usuario;
      m_InfoConexao.Senha = loginBD.Senha;
      m_InfoConexao.AW = loginBD.AutenticacaoWindows;
      m_InfoConexao.ConnectionString = loginBD.ConnectionString;
      m_InfoConexao.objCon = RetornarConexaoDb(m_InfoConexao);

      m_ConfigFile.InfoCon = m_InfoConexao;

      if (loginBD.SalvarDadosLogin)
        m_ConfigFile.Gravar();
    }
    
    /// <summary>
    /// The timer pauses while the modal dialog is open and restarts either way; only updated
    /// parameters set a new interval.
    /// </summary>
    private void btnConfiguracoes_Click(object sender, EventArgs e)
    {
      aTimer.Enabled = false;

      var configUtil = new ConfigUtil(m_InfoConexao.ConnectionString);
      configUtil.ShowDialog();
      
      if (!configUtil.AtualizouParametros)
      {
        aTimer.Enabled = true;
        return;
      }

      // The value is taken as is. ConfigModel turns a zero typed in the dialog into 60, so
      // Timer.Interval never gets zero here.
      aTimer.Interval = 60000 * configUtil.TempoProcessamento;            
      aTimer.Enabled = true;
      arqLog.Info("Processo automático. Processo reiniciado. Configurações atualizadas.");
    }
    
    /// <summary>
    /// The run starts only when DateTimeExtension.TimeBetween accepts the current time against the
    /// 9:00 start. Otherwise the tick does nothing and the timer keeps running.
    /// </summary>
    private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
    {
      // Define o horário final como 22h
      var startTime = new TimeSpan(9, 0, 0);
      var endTime = new TimeSpan(22, 0, 0);

      var timeBetweenresult = DateTimeExtension.TimeBetween(DateTime.Now, startTime, endTime);
      if (timeBetweenresult)
      {
        arqLog.Info("Processo automático. Processo iniciado.");

        SendStockFileToApi();
      }
    }

    private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      this.Show();
      this.WindowState = FormWindowState.Normal;
      this.notifyIcon.Visible = false;
    }

    private void closeToolStripMenuItem_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void executeToolStripMenuItem_Click(object sender, EventArgs e)
    {
      this.Show();
      this.WindowState = FormWindowState.Normal;
      this.notifyIcon.Visible = false;
    }

    /// <summary>
    /// Minimizing hides the form and shows the tray icon with a balloon for 5000 ms. The timer
    /// keeps running.
    /// </summary>
    private void UtilityCsv_Resize(object sender, EventArgs e)
    {
      if (this.WindowState == FormWindowState.Minimized)
      {
        Hide();
        this.notifyIcon.Visible = true;
        this.notifyIcon.ShowBalloonTip(5000);
      }
    }

    /// <summary>
    /// recebe um DataTable e o caminho do arquivo .csv a ser gerado.
    /// </summary>
    /// <param name="dataTable"></param>
    /// <param name="pathFile"></param>
    private void GerarCsvFiles(DataTable dataTable, string pathFile)
    {
      //Chamo a extensão
      dataTable.ToCSV(pathFile);
    }

    /// <summary>
    /// aTimer is off for the whole run and is turned back on at every return, including after a
    /// caught exception, so a slow upload does not overlap the next tick.
    /// </summary>
    private void SendStockFileToApi()
    {
      aTimer.Enabled = false;
      var fileNameCSV = string.Empty;
      try
      {
        // Parameters are read on every run, so changes in the database apply without a restart.
        ConfigModel = SqlUtil.ListarParametros(m_InfoConexao.ConnectionString);
        if (!ConfigModel.HasRows)
        {
          aTimer.Enabled = true;
          return;
        }
        ConfigModel.CodigoFilial = codigoFilial;
        // The interval is refreshed from the parameters on each run. ConfigModel turns a stored
        // zero into 60, so it is never zero here.
        aTimer.Interval = 60000 * ConfigModel.TempoProcessamento;
        arqLog.Info("Processo automático. Gerando dados de estoque.");
        var stockTable = SqlUtil.ExecStoredProcedure(m_InfoConexao.ConnectionString, ConfigModel);
        if (stockTable.Rows.Count > 0)
        {
          // The name is NomeLojaPortal or File, then CodigoFilialPortal or Stock_price, then the
          // time to the second. Example: store LojaA with no portal code gives LojaA-Stock_price-,
          // then the timestamp, then .csv.
          fileNameCSV = Application.StartupPath + @"\StockCsvFiles\PendignFiles" +
                       $@"\{(string.IsNullOrEmpty(ConfigModel.NomeLojaPortal) ? "File" : ConfigModel.NomeLojaPortal)}-{(string.IsNullOrEmpty(ConfigModel.CodigoFilialPortal) ? "Stock_price" : ConfigModel.CodigoFilialPortal)}-{DateTime.Now.ToString("yyyy'-'MM'-'dd'-'HH'-'mm'-'ss")}.csv";
          arqLog.Info("Processo automático. Gerando arquivo .csv com dados de estoque.");
          GerarCsvFiles(stockTable, fileNameCSV);
          arqLog.Info("Processo automático. Fazendo upload de arquivo para a API.");
          var jsonReturn = ApiUtil.Post(ConfigModel.UrlApi, fileNameCSV, ConfigModel.SecretKey);
          apiRetornoModel = JsonConvert.DeserializeObject<ApiRetornoModel>(jsonReturn);
          arqLog.Info($"Processo automático. Json de retorno após upload do arquivo:\n{jsonReturn}");
          // The file is moved to SentFiles only when the reply has a clientId. Otherwise it stays
          // in PendignFiles and the success message below is not logged.
          if (!string.IsNullOrEmpty(apiRetornoModel.clientId))
          {
            // File.Move throws when SentFiles already holds that name, and the catch logs it.
            File.Move(fileNameCSV, fileNameCSV.Replace("PendignFiles", "SentFiles"));
            arqLog.Info("Processo automático. O arquivo .csv de estoque foi movido para o diretório:SentFiles.");
          }
          else
          {
            aTimer.Enabled = true;
            return;
          }
        }
        else
        {
          arqLog.Info($"Não foram encontrados produtos movimentados no periodo de {ConfigModel.DiasGeracaoEstoque} dias com saldo em estoque igual ou superior a {ConfigModel.QtdeProtecaoEstoque} configurado.");
          aTimer.Enabled = true;
          return;
        }
      }
      catch (Exception ex)
      {
        foreach (var innerMessages in ex.GetExceptionMessages())
        {
          arqLog.Error($"Processo automático. Erro ao processar o arquivo de estoque devido ao seguinte erro:\nExcpetion: {innerMessages}. ");
        }

        aTimer.Enabled = true;
        return;
      } 

      arqLog.Info($"Processo automático. O arquivo de estoque foi entregue no portal corretamente. Caso queira visualizar o arquivo foi salvo em:\n{fileNameCSV.Replace(@"PendignFiles", @"SentFiles")}");

      aTimer.Enabled = true;
    }

    /// <summary>
    /// Manual run with the same parameters, procedure and file name as the timed run. It has no
    /// row-count check, no upload and no move, so the file stays in PendignFiles, and errors appear
    /// in a message box.
    /// </summary>
    private void btnGerarRegistros_Click(object sender, EventArgs e)
    {
      aTimer.Enabled = false;
      string msg = "";

      string pathPendingFiles = Application.StartupPath + @"\StockCsvFiles\PendignFiles";
      string fileNameCSV = string.Empty;
      try
      {
        LerParametros();

        if (!ConfigModel.HasRows)
        {
          aTimer.Enabled = true;
          return;
        }

        lblProcesso.Text = "Gerando dados de estoque.Aguarde...";
        Application.DoEvents();

        var stockTable = SqlUtil.ExecStoredProcedure(m_InfoConexao.ConnectionString, ConfigModel);                
        
        if (!Directory.Exists(pathPendingFiles))
          Directory.CreateDirectory(pathPendingFiles);

        fileNameCSV = pathPendingFiles + $@"\{(string.IsNullOrEmpty(ConfigModel.NomeLojaPortal) ? "File" : ConfigModel.NomeLojaPortal)}-{(string.IsNullOrEmpty(ConfigModel.CodigoFilialPortal) ? "Stock_price" : ConfigModel.CodigoFilialPortal)}-{DateTime.Now.ToString("yyyy'-'MM'-'dd'-'HH'-'mm'-'ss")}.csv";

        lblProcesso.Text = "Gerando arquivo de estoque.Aguarde...";
        Application.DoEvents();

        GerarCsvFiles(stockTable, fileNameCSV);
      }
      catch (Exception ex)
      {
        lblProcesso.Text = "";
        Application.DoEvents();
        msg = ex.Message;

        MsgBox caixaerro = new MsgBox("Alerta", msg, false);
        caixaerro.ShowDialog();
        aTimer.Enabled = true;
        return;
      }

      lblProcesso.Text = "";

      Application.DoEvents();

      msg = $"O arquivo de estoque foi gerado corretamente no caminho:\n{fileNameCSV}";
      MsgBox caixamsg = new MsgBox("Informação", msg, true);
      caixamsg.ShowDialog();
      aTimer.Enabled = true;
    }

    #region Designer
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblCodigoFilial;
    private System.Windows.Forms.Label lblCodigoFilialText;
    private System.Windows.Forms.Button btnConfiguracoes;
    private System.Windows.Forms.NotifyIcon notifyIcon;
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
    private System.Windows.Forms.ToolStripMenuItem executeToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
    private System.Windows.Forms.Button btnGerarRegistros;
    private System.Windows.Forms.Label lblProcesso;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Wires Load, Resize, both buttons, the tray double-click and both menu items to their
    /// handlers, so renaming a handler also means changing its line here.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UtilityCsv));
      this.lblCodigoFilial = new System.Windows.Forms.Label();
      this.lblCodigoFilialText = new System.Windows.Forms.Label();
      this.btnConfiguracoes = new System.Windows.Forms.Button();
      this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.executeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.btnGerarRegistros = new System.Windows.Forms.Button();
      this.lblProcesso = new System.Windows.Forms.Label();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblCodigoFilial
      // 
      this.lblCodigoFilial.AutoSize = true;
      this.lblCodigoFilial.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblCodigoFilial.Location = new System.Drawing.Point(187, 9);
      this.lblCodigoFilial.Name = "lblCodigoFilial";
      this.lblCodigoFilial.Size = new System.Drawing.Size(63, 20);
      this.lblCodigoFilial.TabIndex = 4;
      this.lblCodigoFilial.Text = "000000";
      this.lblCodigoFilial.Visible = false;
      // 
      // lblCodigoFilialText
      // 
      this.lblCodigoFilialText.AutoSize = true;
      this.lblCodigoFilialText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblCodigoFilialText.Location = new System.Drawing.Point(18, 9);
      this.lblCodigoFilialText.Name = "lblCodigoFilialText";
      this.lblCodigoFilialText.Size = new System.Drawing.Size(163, 20);
      this.lblCodigoFilialText.TabIndex = 8;
      this.lblCodigoFilialText.Text = "Codigo Filial BeltaroPOS:";
      this.lblCodigoFilialText.Visible = false;
      // 
      // btnConfiguracoes
      // 
      this.btnConfiguracoes.BackColor = System.Drawing.Color.DarkOrange;
      this.btnConfiguracoes.Font = new System.Drawing.Font("Dosis", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnConfiguracoes.Location = new System.Drawing.Point(279, 6);
      this.btnConfiguracoes.Name = "btnConfiguracoes";
      this.btnConfiguracoes.Size = new System.Drawing.Size(117, 35);
      this.btnConfiguracoes.TabIndex = 9;
      this.btnConfiguracoes.Text = "Configurações";
      this.btnConfiguracoes.UseVisualStyleBackColor = false;
      this.btnConfiguracoes.Click += new System.EventHandler(this.btnConfiguracoes_Click);
      // 
      // notifyIcon
      // 
      this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
      this.notifyIcon.BalloonTipText = "Abra este utilitário para gerar arquivos .csv";
      this.notifyIcon.BalloonTipTitle = "Beltaro Fast Seller";
      this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
      this.notifyIcon.Text = "Gerar CSV";
      this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.executeToolStripMenuItem,
        this.closeToolStripMenuItem});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(151, 48);
      // 
      // executeToolStripMenuItem
      // 
      this.executeToolStripMenuItem.Name = "executeToolStripMenuItem";
      this.executeToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
      this.executeToolStripMenuItem.Text = "Gerar arquivos";
      this.executeToolStripMenuItem.Click += new System.EventHandler(this.executeToolStripMenuItem_Click);
      // 
      // closeToolStripMenuItem
      // 
      this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
      this.closeToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
      this.closeToolStripMenuItem.Text = "Close";
      this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
      // 
      // btnGerarRegistros
      // 
      this.btnGerarRegistros.BackColor = System.Drawing.Color.DarkOrange;
      this.btnGerarRegistros.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.btnGerarRegistros.Font = new System.Drawing.Font("Dosis", 11.99F);
      this.btnGerarRegistros.Location = new System.Drawing.Point(91, 179);
      this.btnGerarRegistros.Name = "btnGerarRegistros";
      this.btnGerarRegistros.Size = new System.Drawing.Size(218, 35);
      this.btnGerarRegistros.TabIndex = 15;
      this.btnGerarRegistros.Text = "Gerar arquivo .csv";
      this.btnGerarRegistros.UseVisualStyleBackColor = false;
      this.btnGerarRegistros.Click += new System.EventHandler(this.btnGerarRegistros_Click);
      // 
      // lblProcesso
      // 
      this.lblProcesso.AutoSize = true;
      this.lblProcesso.Font = new System.Drawing.Font("Dosis", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblProcesso.Location = new System.Drawing.Point(29, 107);
      this.lblProcesso.Name = "lblProcesso";
      this.lblProcesso.Size = new System.Drawing.Size(0, 27);
      this.lblProcesso.TabIndex = 16;
      // 
      // UtilityCsv
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(399, 237);
      this.Controls.Add(this.lblProcesso);
      this.Controls.Add(this.btnGerarRegistros);
      this.Controls.Add(this.btnConfiguracoes);
      this.Controls.Add(this.lblCodigoFilialText);
      this.Controls.Add(this.lblCodigoFilial);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "UtilityCsv";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Fast Seller - Gerador";
      this.Load += new System.EventHandler(this.UtilityCsv_Load);
      this.Resize += new System.EventHandler(this.UtilityCsv_Resize);
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
