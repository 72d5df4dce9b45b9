/*
 * Drives the add-account dialog on a shown form. Open points Program's model at the test model and
 * wires the dialog's two events to Program's own handlers, so a click on Add changes the model the
 * way it does in the program. Type focuses a named box before setting its text, and the tests
 * check the server boxes and the model after each step.
 */
using System.Windows.Forms;
using Xunit;

namespace Hydrurga.Tests {
    public class FormAddAccountTests {
        private static FormAddAccount Open(Model Model) {
            Ui.SetProgramModel(Model);
            FormAddAccount dialog = new FormAddAccount() { Model = Model };
            // The handlers are Program's private static methods, so the model they change is the
            // one set by SetProgramModel above.
            dialog.AddAccount += Ui.ProgramHandler<FormAddAccount.AddAccountHandler>("AddAccountHandler");
            dialog.AddServer += Ui.ProgramHandler<FormAddAccount.AddServerHandler>("AddServerHandler");
            dialog.Show();
            return dialog;
        }

        private static void Type(FormAddAccount Dialog, string Name, string Text) {
            TextBox box = Ui.Find<TextBox>(Dialog, Name);
            // Focusing first moves focus off whichever box had it. Typing into the password box
            // therefore makes the address box lose focus, and the server-filling test relies on
            // that to run the dialog's handling of a changed address.
            box.Focus();
            box.Text = Text;
        }

        [Fact]
        public void LeavingTheAddressFillsTheServersFromConfigElseFromTheDomain() {
            Model model = Ui.NewModel(null, null, null);
            model.Config.SmtpDict.Add("example.test", "localhost:25");
            model.Config.Pop3Dict.Add("example.test", "localhost:110");
            using (FormAddAccount dialog = Open(model)) {
                Type(dialog, "TextBoxEmailAddress", "alice@example.test");
                Type(dialog, "TextBoxPassword", "");
                Assert.Equal("localhost:25", Ui.Find<TextBox>(dialog, "TextBoxSmtpAddress").Text);
                Assert.Equal("localhost:110", Ui.Find<TextBox>(dialog, "TextBoxPop3Address").Text);

                // This domain has no config entry, so the expected addresses are built from the
                // domain itself.
                Type(dialog, "TextBoxEmailAddress", "carol@other.test");
                Type(dialog, "TextBoxPassword", "");
                Assert.Equal("smtp.other.test:25", Ui.Find<TextBox>(dialog, "TextBoxSmtpAddress").Text);
                Assert.Equal("pop.other.test:110", Ui.Find<TextBox>(dialog, "TextBoxPop3Address").Text);
            }
        }

        [Fact]
        public void AddPutsAValidAccountAndItsServersIntoTheModel() {
            Model model = Ui.NewModel(null, null, null);
            using (FormAddAccount dialog = Open(model)) {
                Type(dialog, "TextBoxEmailAddress", "alice");
                Type(dialog, "TextBoxPassword", "alicepass");
                // An address with no domain is expected to be refused: nothing is added and the
                // dialog stays open.
                Ui.Find<Button>(dialog, "ButtonAdd").PerformClick();
                Assert.Empty(model.Profile.EmailAccounts);
                Assert.False(dialog.IsDisposed);

                Type(dialog, "TextBoxEmailAddress", "alice@example.test");
                Type(dialog, "TextBoxSmtpAddress", "localhost:25");
                Type(dialog, "TextBoxPop3Address", "localhost:110");
                Ui.Find<Button>(dialog, "ButtonAdd").PerformClick();
                Assert.Equal("alice@example.test", model.Self.Address);
                Assert.Equal("alicepass", model.Self.Password);
                Assert.Equal("localhost:25", model.GetSmtpServerAddress("example.test"));
                Assert.Equal("localhost:110", model.GetPop3ServerAddress("example.test"));
                Assert.True(dialog.IsDisposed);
            }
        }
    }
}
