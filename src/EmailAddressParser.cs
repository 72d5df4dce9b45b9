using System;

namespace Hydrurga
{
	/// <summary>
	/// メールアドレスのパーサー。
	/// </summary>
	public sealed class EmailAddressParser
	{
		/// <summary>
		/// 文字列を持つ。
		/// </summary>
		public string Value;
		
		/// <summary>
		/// デフォルトのインスタンスは存在しない。
		/// </summary>
		private EmailAddressParser(){}

		/// <summary>
		/// EmailAddress の内容からユーザー名を取得する。
		/// </summary>
		/// <param name="EmailAddress"></param>
		/// <returns></returns>
		public static string GetUserName(string EmailAddress)
		{
			// Splits at the first '@' only. With no '@', the whole string comes back as the user
			// name.
			return EmailAddress.Split(new char[]{'@'}, 2)[0];
		}


		/// <summary>
		/// EmailAddress の内容からドメイン名を取得する。
		/// </summary>
		/// <param name="EmailAddress"></param>
		/// <returns></returns>
		public static string GetServerName(string EmailAddress)
		{
			// Keeps everything after the first '@'. With no '@' the split has one element, and
			// indexing [1] throws.
			return EmailAddress.Split(new char[]{'@'}, 2)[1];
		}
	}
}
