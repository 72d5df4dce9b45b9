/*
 * Drives the main window against a model from Ui.NewModel and, for the mail tests, the local SMTP
 * and POP3 servers. Open refreshes the form from the model before showing it, and Listed reads the
 * buddy list back as text. A dialog opened by a click is driven from a timer whose ticks run while
 * that click has not yet returned. Background polling is awaited by pumping messages with
 * Ui.RunUntil.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Hydrurga.Tests {
    public class FormMainTests {
        private static FormMain Open(Model Model) {
            FormMain fm = new FormMain() { Model = Model };
            fm.UpdateByModel();
            fm.Show();
            return fm;
        }

        private static string[] Listed(FormMain Form) {
            return Ui.Find<ListView>(Form, "BuddyListView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void AddBuddyListsANewAddressAndRefusesItAgainInAnyCase() {
            Model model = Ui.NewModel("alice@example.test", "alicepass", "localhost:110");
            using (FormMain fm = Open(model))
            using (Timer driver = new Timer() { Interval = 100 }) {
                // Each tick does nothing until the add-buddy dialog is open, and Stop comes first
                // so that no later tick repeats the steps.
                driver.Tick += (s, e) => {
                    FormAddBuddy dialog = Application.OpenForms.OfType<FormAddBuddy>().FirstOrDefault();
                    if (dialog == null) {
                        return;
                    }
                    driver.Stop();
                    Ui.Find<TextBox>(dialog, "TextBoxEmailAddress").Text = "bob@example.test";
                    Ui.Find<Button>(dialog, "ButtonAdd").PerformClick();
                    // The same address in other letter case is expected to be refused, leaving one
                    // buddy both in the list and in the model.
                    Ui.Find<TextBox>(dialog, "TextBoxEmailAddress").Text = "BOB@Example.Test";
                    Ui.Find<Button>(dialog, "ButtonAdd").PerformClick();
                    Ui.Find<Button>(dialog, "ButtonClose").PerformClick();
                };
                driver.Start();
                // The test expects this call to return only after the timer's handler has closed
                // the dialog, with the main window enabled again.
                Ui.Find<Button>(fm, "ButtonAddBuddy").PerformClick();

                Assert.Equal(new[] { "bob@example.test" }, Listed(fm));
                Assert.Single(model.Buddies);
                Assert.True(fm.Enabled);
            }
        }

        [Fact]
        public void DoubleClickOpensOneChatWindowPerBuddy() {
            Model model = Ui.NewModel("alice@example.test", "alicepass", "localhost:110", "carol@example.test", "bob@example.test");
            using (FormMain fm = Open(model)) {
                ListView list = Ui.Find<ListView>(fm, "BuddyListView");
                // OnMouseDoubleClick is protected, so it is reached through reflection to stand in
                // for a real double click on the selected item.
                MethodInfo doubleClick = typeof(ListView).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // Index 1 is expected to hold the second buddy given to NewModel. The second
                // double click must reuse the chat that is already open rather than add one.
                list.Items[1].Selected = true;
                doubleClick.Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
                FormChat chat = fm.OpenedFormChats.Values.Single();
                doubleClick.Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });

                Assert.Same(chat, fm.OpenedFormChats.Values.Single());
                Assert.Equal("bob@example.test", chat.Text);
                Assert.Same(model.BuddyDict["bob@example.test"], chat.Buddy);
                chat.Close();
                Assert.Empty(fm.OpenedFormChats);
            }
        }

        [Fact]
        public void AMailFromABuddyOpensItsChatOnce() {
            Model model = Ui.NewModel(MailTests.Bob.Address, MailTests.Bob.Password, "localhost:110", MailTests.Alice.Address);
            Pop3 pop3 = new Pop3(MailTests.Bob, "localhost:110");
            MailMessageIdAndLength[] known = pop3.GetIdAndLengths();
            foreach (MailMessageIdAndLength l in known) {
                // Every mail already in the mailbox goes into the cache, so the one sent below is
                // the only mail the form has not seen.
                model.MailMessageCache.Add(l.Id, new ReceivedMailMessage() { Id = l.Id });
            }
            new Smtp(MailTests.Alice, "localhost:25").SendText(new Buddy() { EmailAddress = MailTests.Bob.Address }, "Are you there, Bob?");
            int id = MailTests.ReceiveNew(pop3, known).Id;

            using (FormMain fm = Open(model)) {
                Buddy alice = model.BuddyDict[MailTests.Alice.Address];
                Assert.True(Ui.RunUntil(() => fm.OpenedFormChats.ContainsKey(alice), 10));
                FormChat chat = fm.OpenedFormChats[alice];
                Assert.Contains("Are you there, Bob?", Ui.Find<RichTextBox>(chat, "RichTextBoxView").Text);
                Assert.Equal("Are you there, Bob?", model.MailMessageCache[id].Text);

                chat.Close();
                Label status = Ui.Find<Label>(fm, "LabelStatus");
                // The test takes Online reappearing as a sign that a later poll has run, and by
                // then the closed chat must not have been reopened.
                status.Text = "";
                Assert.True(Ui.RunUntil(() => status.Text == "Online", 10));
                Assert.Empty(fm.OpenedFormChats);
            }
        }

        [Fact]
        public void AWrongPop3PasswordShowsOffline() {
            Model model = Ui.NewModel(MailTests.Bob.Address, "wrong", "localhost:110");
            using (FormMain fm = Open(model)) {
                // The interval label reading 6000 is taken as the sign that the failed POP3 login
                // has been handled.
                Assert.True(Ui.RunUntil(() => Ui.Find<Label>(fm, "LabelTimerInterval").Text == "6000", 10));
                Assert.Equal("Offline", Ui.Find<Label>(fm, "LabelStatus").Text);
            }
        }
    }
}
