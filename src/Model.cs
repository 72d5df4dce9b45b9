using System;
using System.Collections.Generic;

namespace Hydrurga
{
	/// <summary>
	/// データ挿入クラス。
	/// </summary>
	public class Model
	{
		/// <summary>
		/// プロフィール情報。
		/// </summary>
		private Profile ProfileValue;
		
		/// <summary>
		/// 設定ファイルのデータ。
		/// </summary>
		private Config ConfigValue;
		
		/// <summary>
		/// データファイルのデータ。
		/// </summary>
		private Data DataValue;
		
		/// <summary>
		/// 一時的なデータ。外部には出さない。
		/// </summary>
		private TempData TempDataValue;
		
		/// <summary>
		/// データを初期化する。
		/// </summary>
		/// <param name="Profile"></param>
		/// <param name="Config"></param>
		/// <param name="Data"></param>
		public Model(
			Profile Profile,
			Config Config,
			Data Data
		)
		{
			// All three are required, because the accessors below dereference them without checks.
			if (Profile == null) {
				throw new ArgumentNullException();
			}
			if (Config == null) {
				throw new ArgumentNullException();
			}
			if (Data == null) {
				throw new ArgumentNullException();
			}

			ProfileValue = Profile;
			ConfigValue = Config;
			DataValue = Data;
			
			// 一時データを作る
			Dictionary<string, Buddy> BuddyDict = new Dictionary<string, Buddy>(StringComparer.OrdinalIgnoreCase);
			// This builds the case-insensitive address lookup. For addresses repeated in any case,
			// the last entry wins, while Data.Buddies still holds every entry.
			foreach (Buddy b in Data.Buddies) {
				if (BuddyDict.ContainsKey(b.EmailAddress)) {
					BuddyDict.Remove(b.EmailAddress);
				}
				BuddyDict.Add(b.EmailAddress, b);
			}
			TempDataValue = new TempData() {
				BuddyDict = BuddyDict,
			};
		}
		
		/// <summary>
		/// プロフィール情報。
		/// </summary>
		public Profile Profile {
			get {
				return ProfileValue;
			}
		}
		
		/// <summary>
		/// 設定情報。
		/// </summary>
		public Config Config {
			get {
				return ConfigValue;
			}
		}
		
		/// <summary>
		/// データファイルの情報。
		/// </summary>
		public Data Data {
			get {
				return DataValue;
			}
		}
		
		/// <summary>
		/// 一時データの情報。
		/// </summary>
		public TempData TempData {
			get {
				return TempDataValue;
			}
		}
		
		/// <summary>
		/// アカウント情報。
		/// プロフィール情報を直接指すクラスへの参照。
		/// </summary>
		public EmailAccount Self {
			get {
				// The first account is the identity used for POP3 and SMTP. An empty account list
				// throws here.
				return ProfileValue.EmailAccounts[0];
			}
		}
		
		/// <summary>
		/// アカウントを追加する。
		/// </summary>
		/// <param name="a"></param>
		public void AddAccount(EmailAccount a)
		{
			// Added accounts do not change Self, which stays the first entry.
			ProfileValue.EmailAccounts.Add(a);
		}
		
		/// <summary>
		/// フレンド。
		/// </summary>
		public IEnumerable<Buddy> Buddies {
			get {
				return DataValue.Buddies;
			}
		}
		
		/// <summary>
		/// フレンドのハッシュテーブル（メールアドレス=>バディ）。
		/// </summary>
		public IDictionary<string, Buddy> BuddyDict {
			get {
				return TempDataValue.BuddyDict;
			}
		}
		
		/// <summary>
		/// バディを挿入する。
		/// </summary>
		/// <param name="b"></param>
		public void AddBuddy(Buddy b)
		{
			// The dictionary is updated first. A duplicate address, ignoring case, throws here
			// before the list changes, so the two stay in step.
			TempDataValue.BuddyDict.Add(
				b.EmailAddress, b
			);
			DataValue.Buddies.Add(b);
		}

		/// <summary>
		/// SMTP サーバーのアドレス（ドメイン名）を得る。
		/// </summary>
		/// <param name="MailServerName"></param>
		/// <returns></returns>
		public string GetSmtpServerAddress(string MailServerName)
		{
			// The key is the domain after '@', matched with the default case-sensitive comparer.
			// An unconfigured domain throws KeyNotFoundException.
			return ConfigValue.SmtpDict[MailServerName];
		}
		
		/// <summary>
		/// POP3 サーバーのアドレス（ドメイン名）を得る。
		/// </summary>
		/// <param name="MailServerName"></param>
		/// <returns></returns>
		public string GetPop3ServerAddress(string MailServerName)
		{
			// Pop3 parses the value as host:port, for example host:110, and throws
			// ArgumentException without a port.
			return ConfigValue.Pop3Dict[MailServerName];
		}
		
		/// <summary>
		/// 受信済みメールのキャッシュ。
		/// </summary>
		public Dictionary<int, ReceivedMailMessage> MailMessageCache {
			get {
				// Keys are POP3 message numbers as returned by LIST.
				return DataValue.MailMessageCache;
			}
		}
	}

	/// <summary>
	/// プロフィールファイルに対応するクラス。
	/// </summary>
	public class Profile
	{
		/// <summary>
		/// 登録されているメールアカウントのリスト。
		/// </summary>
		public List<EmailAccount> EmailAccounts;
	}

	/// <summary>
	/// 設定ファイルに対応するクラス。
	/// </summary>
	public class Config
	{
		/// <summary>
		/// メールアドレスのドメインと、SMTP サーバのアドレスの辞書。
		/// </summary>
		public Dictionary<string, string> SmtpDict;
		/// <summary>
		/// メールアドレスのドメインと、POP3 サーバのアドレスの辞書。
		/// </summary>
		public Dictionary<string, string> Pop3Dict;
	}

	/// <summary>
	/// データファイルに対応するクラス。
	/// </summary>
	public class Data
	{
		/// <summary>
		/// フレンドのリスト。
		/// </summary>
		public List<Buddy> Buddies;
		
		/// <summary>
		/// 受信済みメールのキャッシュ。
		/// </summary>
		public Dictionary<int,ReceivedMailMessage> MailMessageCache;
	}
	
	/// <summary>
	/// 一時データに対応するクラス。
	/// </summary>
	public class TempData
	{
		/// <summary>
		/// フレンドのハッシュテーブル（メールアドレス=>バディ）。
		/// </summary>
		public Dictionary<string, Buddy> BuddyDict;
	}

	/// <summary>
	/// 『プロフィール』にあるメールアカウントに対応するクラス。
	/// </summary>
	public class EmailAccount
	{
		/// <summary>
		/// メールアドレス。
		/// </summary>
		public string Address;
		/// <summary>
		/// パスワード。
		/// </summary>
		public string Password;
	}

	/// <summary>
	/// 『データファイル』にある『フレンドリスト』に置かれているフレンドの情報に対応するクラス。
	/// </summary>
	public class Buddy
	{
		/// <summary>
		/// 相手のメールアドレス。
		/// </summary>
		public string EmailAddress;
	}
}
