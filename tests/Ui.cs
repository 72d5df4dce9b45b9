/*
 * Helpers for tests: a control lookup, a wait that keeps the UI thread handling messages, an
 * in-memory model builder, and reflection access to Program's private model field and handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Hydrurga.Tests {
    /// <summary>
    /// Reaches a form's controls by name and pumps its messages while a test waits.
    /// </summary>
    public static class Ui {
        public static T Find<T>(Control Parent, string Name) where T : Control {
            // Searches all nested controls and takes the first match. A missing name throws
            // IndexOutOfRangeException and a wrong type throws InvalidCastException.
            return (T)Parent.Controls.Find(Name, true)[0];
        }

        public static bool RunUntil(Func<bool> Done, int Seconds) {
            Stopwatch watch = Stopwatch.StartNew();
            // Returns false once more than Seconds have passed with Done still false. Between
            // checks, DoEvents runs timers and queued UI work so the form can make progress.
            while (!Done()) {
                if (watch.Elapsed.TotalSeconds > Seconds) {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static Model NewModel(string Address, string Password, string Pop3Address, params string[] Buddies) {
            List<Buddy> buddies = new List<Buddy>();
            foreach (string b in Buddies) {
                buddies.Add(new Buddy() { EmailAddress = b });
            }
            Model model = new Model(
                new Profile() { EmailAccounts = new List<EmailAccount>() },
                new Config() { SmtpDict = new Dictionary<string, string>(), Pop3Dict = new Dictionary<string, string>() },
                new Data() { Buddies = buddies, MailMessageCache = new Dictionary<int, ReceivedMailMessage>() });
            // With a null address the model has no account and both server maps stay empty.
            // Otherwise example.test maps to localhost:25 for SMTP and to the given POP3 address,
            // whatever the account's own domain.
            if (Address != null) {
                model.AddAccount(new EmailAccount() { Address = Address, Password = Password });
                model.Config.SmtpDict.Add("example.test", "localhost:25");
                model.Config.Pop3Dict.Add("example.test", Pop3Address);
            }
            return model;
        }

        /// <summary>
        /// Sets Program's model, which its handlers for the add-account dialog write to.
        /// </summary>
        public static void SetProgramModel(Model Model) {
            // If the field is missing, GetField returns null and SetValue then throws
            // NullReferenceException.
            typeof(Program).GetField("Model", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Model);
        }

        public static TDelegate ProgramHandler<TDelegate>(string Name) where TDelegate : Delegate {
            return (TDelegate)Delegate.CreateDelegate(typeof(TDelegate),
                typeof(Program).GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Static));
        }
    }
}
