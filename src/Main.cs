/*
 * Starts the mail client. It loads the profile, config, buddy list and received-mail cache from
 * XML files under a User folder one level above the working directory, and uses empty objects for
 * any file that is absent. All four are wrapped in one Model kept in a static field, which the
 * dialog's event handlers also change. If the profile has no email accounts, an add-account dialog
 * runs first, and the program returns if there are still none. The main form then runs, and a
 * finally block writes all four objects back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Hydrurga {
    public static class Program {
        /// <summary>
        /// Set in Main before either form is shown; the static handlers below read and change it,
        /// so they depend on that assignment having happened.
        /// </summary>
        private static Model Model;
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        private static void Main() {
            // Paths are resolved against the working directory, not the executable's folder, so
            // launching from another directory reads and writes a different User tree.
            string AppPath = Environment.CurrentDirectory;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The same mapper array goes to every ReadFile and WriteFile call, so files are read
            // back with the mappers they were written with.
            Xml.IMapper[] Mappers = new Xml.IMapper[]{
                new KeyValuePairMapper<string, Buddy>(),
                new KeyValuePairMapper<string, string>(),
                new KeyValuePairMapper<int, ReceivedMailMessage>()
            };
            // Each path climbs one level, e.g. a working directory C:\App\bin gives
            // C:\App\User\Profile\Profile.xml.
            string Path_Profile = Path.Combine(AppPath, @"..\User\Profile\Profile.xml");
            string Path_Config = Path.Combine(AppPath, @"..\User\Config\Config.xml");
            string Path_Buddies = Path.Combine(AppPath, @"..\User\Data\Buddies.xml");
            string Path_ReceivedMails = Path.Combine(AppPath, @"..\User\Data\MailMessageCache.xml");
            Profile _Profile = null;
            if (File.Exists(Path_Profile)) {
                _Profile = Xml.ReadFile<Profile>(Path_Profile, Mappers);
            } else {
                // A missing profile yields an empty account list, which forces the add-account
                // dialog below.
                _Profile = new Profile() {
                    EmailAccounts = new List<EmailAccount>()
                };
            }
            Config _Config = null;
            if (File.Exists(Path_Config)) {
                _Config = Xml.ReadFile<Config>(Path_Config, Mappers);
            } else {
                // These case-insensitive comparers apply only to a freshly created config, so
                // server names differing only in case share one entry.
                Dictionary<string, string> SmtpDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                Dictionary<string, string> Pop3Dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                _Config = new Config() {
                    SmtpDict = SmtpDict,
                    Pop3Dict = Pop3Dict
                };
            }
            List<Buddy> Buddies = null;
            if (File.Exists(Path_Buddies)) {
                Buddies = Xml.ReadFile<List<Buddy>>(Path_Buddies, Mappers);
            } else {
                Buddies = new List<Buddy>();
            }
            Dictionary<int, ReceivedMailMessage> MailMessageCache = null;
            if (File.Exists(Path_ReceivedMails)) {
                MailMessageCache = Xml.ReadFile<Dictionary<int, ReceivedMailMessage>>(Path_ReceivedMails, Mappers);
            } else {
                MailMessageCache = new Dictionary<int, ReceivedMailMessage>();
            }
            Data _Data = new Data() {
                Buddies = Buddies,
                MailMessageCache = MailMessageCache
            };
            Model = new Model(_Profile, _Config, _Data);
            try {
                // The dialog's events add accounts and servers straight into Model while it is
                // open.
                if (Model.Profile.EmailAccounts.Count == 0) {
                    using (FormAddAccount dialog = new FormAddAccount()) {
                        dialog.Model = Model;
                        dialog.AddAccount += AddAccountHandler;
                        dialog.AddServer += AddServerHandler;
                        dialog.ShowDialog();
                    }
                }
                // Closing the dialog without adding an account ends the program here, before the
                // try whose finally saves, so nothing is written.
                if (Model.Profile.EmailAccounts.Count == 0) {
                    return;
                }
            } catch (Exception ex) {
                // If the dialog throws, the error is shown and execution still goes on to the main
                // form, even with no accounts.
                MessageBox.Show(ex.ToString(), "Hydrurga");
            }
            try {
                using (FormMain fm = new FormMain()) {
                    fm.Model = Model;
                    // Called before Application.Run so the form shows the loaded state when it
                    // first appears.
                    fm.UpdateByModel();
                    Application.Run(fm);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString(), "Hydrurga");
            } finally {
                // Runs whether the form closed normally or threw; each file's folder is created
                // first, so the writes below have a directory to go into.
                if (!Directory.Exists(Path.GetDirectoryName(Path_Profile))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path_Profile));
                }
                if (!Directory.Exists(Path.GetDirectoryName(Path_Config))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path_Config));
                }
                if (!Directory.Exists(Path.GetDirectoryName(Path_Buddies))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path_Buddies));
                }
                if (!Directory.Exists(Path.GetDirectoryName(Path_ReceivedMails))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path_ReceivedMails));
                }
                // All four files are rewritten on every pass through this block, including data
                // that was loaded and never changed.
                Xml.WriteFile<Profile>(Path_Profile, TextEncoding.WritingDefault, Model.Profile, Mappers);
                Xml.WriteFile<Config>(Path_Config, TextEncoding.WritingDefault, Model.Config, Mappers);
                Xml.WriteFile<List<Buddy>>(Path_Buddies, TextEncoding.WritingDefault, Model.Data.Buddies, Mappers);
                Xml.WriteFile<Dictionary<int, ReceivedMailMessage>>(Path_ReceivedMails, TextEncoding.WritingDefault, Model.Data.MailMessageCache, Mappers);
            }
        }
        /// <summary>
        /// Handler for the dialog's AddAccount event; it passes the address and password to
        /// Model.AddAccount as given and always returns true.
        /// </summary>
        private static bool AddAccountHandler(object sender, string EmailAddress, string Password) {
            EmailAccount a = new EmailAccount() {
                Address = EmailAddress,
                Password = Password
            };
            Model.AddAccount(a);
            return true;
        }
        /// <summary>
        /// Removes any existing entry before adding, so registering the same ServerName again
        /// overwrites both its SMTP and POP3 addresses instead of throwing on a duplicate key;
        /// always returns true.
        /// </summary>
        private static bool AddServerHandler(object sender, string ServerName, string SmtpAddress, string Pop3Address) {
            if (Model.Config.SmtpDict.ContainsKey(ServerName)) {
                Model.Config.SmtpDict.Remove(ServerName);
            }
            Model.Config.SmtpDict.Add(ServerName, SmtpAddress);
            if (Model.Config.Pop3Dict.ContainsKey(ServerName)) {
                Model.Config.Pop3Dict.Remove(ServerName);
            }
            Model.Config.Pop3Dict.Add(ServerName, Pop3Address);
            return true;
        }
    }
    public class SimpleKeyValuePair<TKey, TValue> {
        public TKey Key; public TValue Value;
    }
}
