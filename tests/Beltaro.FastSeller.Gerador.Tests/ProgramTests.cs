/*
 * Tests parts of the generator that need no database. The forms are built to check their icons and
 * titles, and the embedded SQL scripts are checked to name the objects they create. The connection
 * login is written by Gravar and read back by Ler through the config file, which the test then
 * deletes. TimeBetween is tried on a daytime window and on one that wraps past midnight. The
 * exception helpers are checked to flatten a chain from outer to inner message.
 */
using System;
using System.Windows.Forms;
using Beltaro.FastSeller.Gerador.Util;
using Xunit;

namespace Beltaro.FastSeller.Gerador.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Start_OpensEveryFormWithItsResources()
        {
            using (var login = new LoginBD())
            using (var main = new UtilityCsv())
            using (var config = new ConfigUtil(""))
            using (var msgBox = new MsgBox("Alerta", "mensagem", false))
            {
                Assert.NotNull(login.Icon);
                Assert.NotNull(main.Icon);
                Assert.Equal("Fast Seller - Gerador", main.Text);
                Assert.Equal("Alerta", msgBox.Text);
            }
            // These read the scripts from the embedded resources. Finding each object's name
            // checks that the right script sits behind each resource name.
            Assert.Contains("LX_CONFIG_INTEGRACAO_FAST_SELLER", Properties.Resources.CREATE_LX_CONFIG_INTEGRACAO_FAST_SELLER);
            Assert.Contains("LX_FAST_SELLER_GERA_CSV_ESTOQUE", Properties.Resources.CREATE_LX_FAST_SELLER_GERA_CSV_ESTOQUE);
        }

        [Fact]
        public void ConfigFile_GravarThenLer_KeepsTheLogin()
        {
            var saved = new UtilityCsv.sConfigFile();
            saved.InfoCon = new UtilityCsv.sInfoConexao { Servidor = "127.0.0.1,1433", BD = "LOJA", Usuario = "sa", Senha = "s3nha", AW = true, ConnectionString = "data source=x" };
            saved.Gravar();

            var read = new UtilityCsv.sConfigFile();
            read.Ler();

            Assert.Equal("127.0.0.1,1433", read.InfoCon.Servidor);
            Assert.Equal("LOJA", read.InfoCon.BD);
            Assert.Equal("sa", read.InfoCon.Usuario);
            Assert.Equal("s3nha", read.InfoCon.Senha);
            Assert.True(read.InfoCon.AW);
            Assert.Equal("data source=x", read.InfoCon.ConnectionString);
            // The saved value never sets objCon, so a non-null value here shows that Ler builds
            // the connection object itself after reading.
            Assert.NotNull(read.InfoCon.objCon);
            System.IO.File.Delete(Application.StartupPath + @"\BeltaroUtilities.cfg");
        }

        [Fact]
        public void TimeBetween_InsideOutsideAndAcrossMidnight()
        {
            var day = new DateTime(2024, 1, 15);
            // ten holds 22:00, so the first window runs from 09:00 to 22:00, and the second, from
            // ten to two, crosses midnight.
            TimeSpan nine = new TimeSpan(9, 0, 0), ten = new TimeSpan(22, 0, 0), two = new TimeSpan(2, 0, 0);

            Assert.True(DateTimeExtension.TimeBetween(day.AddHours(9), nine, ten));
            Assert.True(DateTimeExtension.TimeBetween(day.AddHours(22), nine, ten));
            // Both ends count as inside: 9 h and 22 h pass, but 8.99 h (08:59:24) and 22.01 h
            // (22:00:36) fall outside.
            Assert.False(DateTimeExtension.TimeBetween(day.AddHours(8.99), nine, ten));
            Assert.False(DateTimeExtension.TimeBetween(day.AddHours(22.01), nine, ten));

            // For 22:00 to 02:00, both 23:30 and 01:00 on the same calendar day pass, and noon
            // does not.
            Assert.True(DateTimeExtension.TimeBetween(day.AddHours(23.5), ten, two));
            Assert.True(DateTimeExtension.TimeBetween(day.AddHours(1), ten, two));
            Assert.False(DateTimeExtension.TimeBetween(day.AddHours(12), ten, two));
        }

        [Fact]
        public void ExceptionMessages_OuterToInnerWithoutWrapperText()
        {
            var ex = new Exception("Erro ao gravar. See the inner exception for details.",
                new Exception("An error occurred while executing the command definition.", new Exception("Tabela inexistente")));

            // The middle wrapper message is dropped, the trailing "See the inner exception"
            // sentence is cut, and what remains is joined with a blank line.
            Assert.Equal("Erro ao gravar.\n\nTabela inexistente", ex.GetCompleteExceptionMessage());
            Assert.Equal(new[] { "Erro ao gravar.", "Tabela inexistente" }, ex.GetExceptionMessages());
            var initial = new System.Collections.Generic.List<string> { "antes" };
            // The overload that takes a list appends to that same list and returns it, after the
            // entries already in it.
            Assert.Same(initial, ex.GetExceptionMessages(initial));
            Assert.Equal(new[] { "antes", "Erro ao gravar.", "Tabela inexistente" }, initial);
        }
    }
}
