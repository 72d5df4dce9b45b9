/*
 * Exercises Smtp and Pop3 against local mail servers with two fixed accounts, always delivering to
 * Bob's mailbox. Before sending, a test lists the ids in that mailbox. ReceiveNew then polls until
 * an id outside that list appears. Because the tests share one mailbox, they rely on nothing else
 * delivering to it meanwhile.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Hydrurga.Tests {
    /// <summary>
    /// Runs against the Postfix and Dovecot that .ci/mail-server.sh starts on this machine.
    /// </summary>
    public class MailTests {
        public static readonly EmailAccount Alice = new EmailAccount() { Address = "alice@example.test", Password = "alicepass" };
        public static readonly EmailAccount Bob = new EmailAccount() { Address = "bob@example.test", Password = "bobpass" };

        /// <summary>
        /// Waits for the delivery of a mail that was not in the mailbox when Known was listed.
        /// </summary>
        public static ReceivedMailMessage ReceiveNew(Pop3 Pop3, MailMessageIdAndLength[] Known) {
            // Polls at most 100 times with a 100 ms pause, about ten seconds plus the time of each
            // listing, then gives up with a TimeoutException.
            for (int i = 0; i < 100; i++) {
                int[] ids = Pop3.GetIdAndLengths().Select(l => l.Id).Except(Known.Select(l => l.Id)).ToArray();
                if (ids.Length > 0) {
                    // Every new id is fetched, and Single expects exactly one message back.
                    return Pop3.Receive(ids).Single();
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException();
        }

        [Fact]
        public void SentTextArrivesFromTheSenderAsItWasTyped() {
            Smtp smtp = new Smtp(Alice, "localhost:25");
            Pop3 pop3 = new Pop3(Bob, "localhost:110");
            int sent = 0, failed = 0;
            smtp.Sent += () => sent++;
            smtp.SendFailed += () => failed++;
            MailMessageIdAndLength[] known = pop3.GetIdAndLengths();
            // Mixes a CRLF line break, non-ASCII text and a line over a hundred characters, all of
            // which must come back unchanged.
            string text = "Hello Bob,\r\nünïcödé 日本語 ✓ " + new string('x', 100);

            smtp.SendText(new Buddy() { EmailAddress = Bob.Address }, text);

            // The counters are read right after SendText returns, so the events are expected to
            // have been raised by then.
            Assert.Equal(1, sent);
            Assert.Equal(0, failed);
            ReceivedMailMessage received = ReceiveNew(pop3, known);
            Assert.Equal(Alice.Address, received.EmailAddress);
            Assert.Equal(text, received.Text);
        }

        [Fact]
        public void AMailFromAnotherClientIsReadWhateverTheOrderOfItsHeaders() {
            Pop3 pop3 = new Pop3(Bob, "localhost:110");
            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes("Written elsewhere"));
            // The second header set reorders the headers and folds Content-Type onto a
            // continuation line that starts with a space.
            foreach (string headers in new[] {
                "MIME-Version: 1.0\nFrom: Alice <alice@example.test>\nContent-Type: text/plain; charset=UTF-8\n",
                "From: Alice <alice@example.test>\nContent-Type: text/plain;\n charset=UTF-8\nMIME-Version: 1.0\n" }) {
                MailMessageIdAndLength[] known = pop3.GetIdAndLengths();
                // sendmail takes the recipient as its argument and the message on standard input.
                // Closing the input ends the message, and waiting for exit hands it over before
                // polling starts.
                using (Process sendmail = Process.Start(new ProcessStartInfo("/usr/sbin/sendmail", Bob.Address) {
                    UseShellExecute = false, RedirectStandardInput = true })) {
                    sendmail.StandardInput.Write(headers + "To: " + Bob.Address + "\nContent-Transfer-Encoding: base64\n\n" + body + "\n");
                    sendmail.StandardInput.Close();
                    sendmail.WaitForExit();
                }

                ReceivedMailMessage received = ReceiveNew(pop3, known);
                Assert.Equal(Alice.Address, received.EmailAddress);
                Assert.Equal("Written elsewhere", received.Text);
            }
        }

        [Fact]
        public void AnIdTheServerRejectsLeavesTheRestOfTheBatch() {
            Pop3 pop3 = new Pop3(Bob, "localhost:110");
            MailMessageIdAndLength[] known = pop3.GetIdAndLengths();
            new Smtp(Alice, "localhost:25").SendText(new Buddy() { EmailAddress = Bob.Address }, "Still here");
            int id = ReceiveNew(pop3, known).Id;

            // 999999 is taken to be an id not in the mailbox. The result keeps the order of the
            // ids asked for and has no text for the rejected one.
            ReceivedMailMessage[] received = pop3.Receive(new[] { 999999, id });

            Assert.Equal(new[] { 999999, id }, received.Select(m => m.Id));
            Assert.Null(received[0].Text);
            Assert.Equal("Still here", received[1].Text);
        }

        [Fact]
        public void AWrongPasswordFailsTheSend() {
            Smtp smtp = new Smtp(new EmailAccount() { Address = Alice.Address, Password = "wrong" }, "localhost:25");
            int sent = 0, failed = 0;
            smtp.Sent += () => sent++;
            smtp.SendFailed += () => failed++;

            // A failed login is expected to raise SendFailed once and then throw, with Sent never
            // raised.
            Assert.Throws<InvalidOperationException>(() => smtp.SendText(new Buddy() { EmailAddress = Bob.Address }, "hi"));
            Assert.Equal(0, sent);
            Assert.Equal(1, failed);
        }
    }
}
