/*
 * POP3 client that opens a new connection for each call, switches to TLS with STLS before sending
 * USER and PASS, and throws InvalidOperationException on any reply not starting with +OK.
 * GetIdAndLengths lists message numbers and sizes; Receive retrieves the given numbers through
 * ReceiveRaw and pairs each raw text with its number by position. ParseMail takes the sender from
 * the first From: header and passes the Content-* headers and body to Mime.ParseMime, and
 * GetPlainText walks the result, recursing into multipart bodies, to decode a base64 text/plain
 * part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Hydrurga
{
	/// <summary>
	/// メール。識別子とサイズの対。
	/// </summary>
	public class MailMessageIdAndLength
	{
		/// <summary>
		/// Message number from the LIST reply, as sent later in RETR.
		/// </summary>
		public int Id;
		/// <summary>
		/// Size in octets as reported by the server.
		/// </summary>
		public long Length;
	}
	
	/// <summary>
	/// 受信したメール。
	/// </summary>
	public class ReceivedMailMessage
	{
		/// <summary>
		/// 識別子。
		/// </summary>
		public int Id;
		/// <summary>
		/// Address inside the angle brackets of the first From: header; null when there is no such
		/// header or it has no bracketed address.
		/// </summary>
		public string EmailAddress;
		/// <summary>
		/// Decoded plain text; null when the mail is not MIME 1.0 or has no base64 text/plain part
		/// with a usable charset.
		/// </summary>
		public string Text;
	}

	/// <summary>
	/// POP3 クライアントクラス。
	/// </summary>
	public class Pop3
	{
		/// <summary>
		/// メール受信者の情報。
		/// </summary>
		private EmailAccount Self;
		
		/// <summary>
		/// POP3 サーバーのアドレス。
		/// </summary>
		private HostNameAndPort ServerAddress;

		/// <summary>
		/// LIST の応答からメールの識別子とサイズの一覧を取得する。
		/// </summary>
		/// <param name="Text"></param>
		/// <returns></returns>
		private static MailMessageIdAndLength[] GetMailMessageIdAndLengths(string Text)
		{
			List<MailMessageIdAndLength> a = new List<MailMessageIdAndLength>();
			// Line endings are normalized so splitting on '\n' works for CRLF, bare CR or bare LF.
			string t = Text.Replace("\r\n", "\n").Replace("\r", "\n");
			foreach (string l in t.Split('\n')) {
				// The +OK status line starts with no digit and is skipped; a line "3 1024" yields
				// Id 3 and Length 1024.
				Match m = rMailMessageIdAndLength.Match(l);
				if (m.Success) {
					a.Add(new MailMessageIdAndLength() {
					      	Id = int.Parse(m.Result("${id}")),
					      	Length = long.Parse(m.Result("${length}")),
					      });
				}
			}
			return a.ToArray();
		}
		
		/// <summary>
		/// メールの識別子とサイズの行を示すパターン。
		/// </summary>
		private static Regex rMailMessageIdAndLength = new Regex(
			@"^(?<id>\d+)\s+(?<length>\d+)(.|\n)*",
			RegexOptions.ExplicitCapture
		);

		/// <summary>
		/// Pop3 クラスを作る。
		/// </summary>
		/// <param name="Self"></param>
		/// <param name="ServerAddress"></param>
		public Pop3(EmailAccount Self, string ServerAddress)
		{
			this.Self = Self;
			// The configured address must have the form host:port, otherwise GetHostNameAndPort
			// throws ArgumentException; a port above 65535 makes Convert.ToUInt16 throw, so a bad
			// entry fails here rather than in later calls.
			this.ServerAddress = NetTextUtility.GetHostNameAndPort(ServerAddress);
		}

		/// <summary>
		/// メールのID一覧を取得する。
		/// </summary>
		/// <returns></returns>
		public MailMessageIdAndLength[] GetIdAndLengths()
		{
			MailMessageIdAndLength[] a = null;
			
			using (TcpClient c = new TcpClient(ServerAddress.HostName, ServerAddress.Port)) {
				// A read or write that stalls for 10 seconds fails with an exception instead of
				// blocking ReadAsciiText or ReadAsciiLine forever.
				c.ReceiveTimeout = 1000 * 10;
				c.SendTimeout = 1000 * 10;
				
				Stream s = c.GetStream();

				// 初回の応答
				string text = NetTextUtility.ReadAsciiText(s);

				// パスワードを平文で送らないよう、TLS に切り替える
				s.WriteAsciiLine("STLS");
				text = NetTextUtility.ReadAsciiText(s);

				// The greeting above is not checked; a server that refuses STLS ends the session
				// here, so credentials are never sent over the plain socket.
				if (!text.StartsWith("+OK")) {
					throw new InvalidOperationException();
				}
				// From here every command goes through the SslStream; the certificate is checked
				// against the configured host name, and a failed check throws from
				// AuthenticateAsClient.
				s = s.StartTls(ServerAddress.HostName);

				// Only the part before the first '@' is sent as the user name.
				s.WriteAsciiLine(string.Format("USER {0}", EmailAddressParser.GetUserName(Self.Address)));
				text = NetTextUtility.ReadAsciiText(s);

				if (!text.StartsWith("+OK")) {
					throw new InvalidOperationException();
				}

				s.WriteAsciiLine(string.Format("PASS {0}", Self.Password));
				text = NetTextUtility.ReadAsciiText(s);

				if (!text.StartsWith("+OK")) {
					throw new InvalidOperationException();
				}

				// The multi-line LIST reply is read line by line until the lone "." terminator;
				// its leading +OK line is kept and later filtered out by the pattern.
				s.WriteAsciiLine("LIST");

				List<string> lists = new List<string>();
				while (true) {
					string l = NetTextUtility.ReadAsciiLine(s);
					if (l == ".") {
						break;
					}
					lists.Add(l);
				}
				// Rejoined with CRLF only to be split again by GetMailMessageIdAndLengths.
				text = String.Join("\r\n", lists.ToArray());
				
				a = GetMailMessageIdAndLengths(text);

				// No DELE is sent, so messages stay on the server and appear again in later LIST
				// replies; the cache check in FormMain keeps them from being fetched twice.
				s.WriteAsciiLine("QUIT");
				text = NetTextUtility.ReadAsciiText(s);
			}
			
			return a;
		}

		/// <summary>
		/// メール受信を行なう。
		/// </summary>
		/// <param name="Ids"></param>
		/// <returns></returns>
		private string[] ReceiveRaw(int[] Ids)
		{
			List<string> a = new List<string>();
			
			using (TcpClient c = new TcpClient(ServerAddress.HostName, ServerAddress.Port)) {
				c.ReceiveTimeout = 1000 * 10;
				c.SendTimeout = 1000 * 10;
				
				Stream s = c.GetStream();

				// 初回の応答
				string text = NetTextUtility.ReadAsciiText(s);

				// パスワードを平文で送らないよう、TLS に切り替える
				s.WriteAsciiLine("STLS");
				text = NetTextUtility.ReadAsciiText(s);

				if (!text.StartsWith("+OK")) {
					throw new InvalidOperationException();
				}
				s = s.StartTls(ServerAddress.HostName);

				s.WriteAsciiLine(string.Format("USER {0}", EmailAddressParser.GetUserName(Self.Address)));
				text = NetTextUtility.ReadAsciiText(s);

				if (!text.StartsWith("+OK")) {
					throw new InvalidOperationException();
				}

				s.WriteAsciiLine(string.Format("PASS {0}", Self.Password));
				text = NetTextUtility.ReadAsciiText(s);

				if (!text.StartsWith("+OK")) {
					throw new InvalidOperationException();
				}

				// Exactly one string is added per requested number, so a[i] belongs to Ids[i] as
				// Receive assumes.
				foreach (int i in Ids) {
					s.WriteAsciiLine(string.Format("RETR {0}", i));

					// 拒否された識別子には一行の -ERR だけが返り、終端の行は来ない
					List<string> lists = new List<string>();
					while (true) {
						string l = NetTextUtility.ReadAsciiLine(s);
						// A refused number adds an empty string; a successful reply keeps its +OK
						// status line as the first line of the text.
						if (l == "." || (lists.Count == 0 && l.StartsWith("-ERR"))) {
							break;
						}
						// 先頭のドットはサーバーが重ねたものなので一つ外す
						lists.Add(l.StartsWith(".") ? l.Substring(1) : l);
					}
					a.Add(String.Join("\r\n", lists.ToArray()));
				}

				s.WriteAsciiLine("QUIT");
				text = NetTextUtility.ReadAsciiText(s);
			}
			
			return a.ToArray();
		}
		
		/// <summary>
		/// 送信アドレスを調査するパターン。
		/// </summary>
		private static Regex rSourceAddress = new Regex(
			@"^From:\s*(?<name>.*?)\s*\<(?<address>.*?)\>\s*",
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture
		);

		/// <summary>
		/// メールを解析する。
		/// </summary>
		/// <param name="Id"></param>
		/// <param name="Text"></param>
		/// <returns></returns>
		private static ReceivedMailMessage ParseMail(int Id, string Text)
		{
			string sourceAddress = null;
			
			// The text is re-encoded as ASCII into a MemoryStream so it can be scanned twice; any
			// non-ASCII character becomes '?', while base64 bodies pass through unchanged.
			using (MemoryStream ms = new MemoryStream()) {
				byte[] textBytes = Encoding.ASCII.GetBytes(Text);
				
				ms.Write(textBytes, 0, textBytes.Length);
				ms.Position = 0;
				
				using (StreamReader sr = new StreamReader(ms, Encoding.ASCII)) {
					// 『From:』の内容を見る
					while (!sr.EndOfStream) {
						string l = sr.ReadLine();
						// Only the first From: line is used, and it must carry an address in angle
						// brackets; a bare address gives a message with null address and text.
						if (l.StartsWith("From:", StringComparison.OrdinalIgnoreCase)) {
							Match fromMatch = rSourceAddress.Match(l);
							if (! fromMatch.Success) {
								return new ReceivedMailMessage() {
									Id = Id,
									EmailAddress = null,
									Text = null
								};
							}
							sourceAddress = fromMatch.Result("${address}");
							break;
						}
					}
					
					// もし From が見つからなかったなら
					if (sourceAddress == null) {
						// Raw text with no From: line, including the empty string left for a
						// refused RETR, yields null address and text.
						return new ReceivedMailMessage() {
							Id = Id,
							EmailAddress = null,
							Text = null
						};
					}
					
					// ヘッダーを初めから読み直し、『MIME-Version: 1.0』の行を探しながら
					// 順番を問わず Content-* の行（続きの行も含む）を集める
					ms.Position = 0;
					// Rewinding the MemoryStream alone is not enough: the reader has already
					// buffered data, which must be discarded so the second pass starts at the top.
					sr.DiscardBufferedData();
					bool mimeVersion = false;
					bool inContent = false;
					List<string> contentHeaders = new List<string>();
					while (!sr.EndOfStream) {
						string l = sr.ReadLine();
						// The first empty line separates headers from body.
						if (l == "") {
							break;
						}
						if (l.StartsWith("MIME-Version: 1.0", StringComparison.OrdinalIgnoreCase)) {
							mimeVersion = true;
						}
						// Lines starting with whitespace continue the previous header and keep its
						// inContent value, so a folded boundary parameter stays with its
						// Content-Type line; l[0] exists because empty lines have already ended
						// the loop.
						if (!char.IsWhiteSpace(l[0])) {
							inContent = l.StartsWith("Content-", StringComparison.OrdinalIgnoreCase);
						}
						if (inContent) {
							contentHeaders.Add(l);
						}
					}
					// Without MIME-Version 1.0, or with nothing after the blank line, the sender
					// is still returned but Text stays null.
					if (!mimeVersion || sr.EndOfStream) {
						return new ReceivedMailMessage() {
							Id = Id,
							EmailAddress = sourceAddress,
							Text = null
						};
					}
					
					// Mime として解析する
					string content = String.Join("\r\n", contentHeaders.ToArray()) + "\r\n\r\n" + sr.ReadToEnd();
					// Mime.ParseMime receives only the collected Content-* headers, a blank line
					// and the body.
					MimeContent m = Mime.ParseMime(content);

					// プレーンテキストの部分を得る
					string plainText = GetPlainText(m);

					// 返答を返す
					return new ReceivedMailMessage() {
						Id = Id,
						EmailAddress = sourceAddress,
						Text = plainText
					};
				}
			}
		}

		/// <summary>
		/// Mime の情報から、プレーンテキストを取り出す。
		/// </summary>
		/// <param name="Content"></param>
		/// <returns></returns>
		private static string GetPlainText(MimeContent Content)
		{
			if (!Content.Metas.ContainsKey("Content-Type")) {
				return null;
			}
			
			// Only the exact values multipart/mixed, multipart/alternative and text/plain are
			// handled; any other type returns null at the end.
			MimeAttribute ct = Content.Metas["Content-Type"];
			
			// マルチパート
			if (ct.Value == "multipart/mixed" || ct.Value == "multipart/alternative") {
				if (!ct.Parameters.ContainsKey("boundary")) {
					return null;
				}
				
				// パラメータを得る
				string b = "--" + ct.Parameters["boundary"];
				// A delimiter line is "--" plus the boundary, and the closing one adds a trailing
				// "--"; lines must match exactly, so trailing whitespace prevents a match.
				string bb = b + "--";
				
				// パートを得る
				string[] lines = Content.Value.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
				List<string[]> Parts = new List<string[]>();
				List<string> single = new List<string>();
				bool startSection = false;
				foreach (string l in lines) {
					// Lines before the first delimiter, the preamble, are skipped.
					if (!startSection) {
						if (l == b) {
							startSection = true;
						}
						continue;
					}

					if (l == b) {
						// 次のセクションが始まった
						Parts.Add(single.ToArray());
						single = new List<string>();
						continue;
					}
				
					// If the closing delimiter never appears, the lines after the last opening
					// delimiter are not added as a part.
					if (l == bb) {
						// もはやすべてのセクションが終わったので抜ける
						Parts.Add(single.ToArray());
						break;
					}
					
					single.Add(l);
				}
				
				// パートそれぞれを調査する
				string text = null;
				// Each part is parsed and searched recursively, so nested multiparts work; when
				// several parts yield text, the last one wins.
				foreach (string[] s in Parts) {
					MimeContent part = Mime.ParseMime(s);
					string partText = GetPlainText(part);
					if (partText != null) {
						text = partText;
					}
				}
				return text;
			}
			
			// テキスト
			if (ct.Value == "text/plain") {
				// 文字コードによるエンコーディングを得る
				if (!ct.Parameters.ContainsKey("charset")) {
					return null;
				}
				
				// Encoding.GetEncoding throws ArgumentException for unrecognised names, which is
				// caught and treated as no text.
				string c = ct.Parameters["charset"];
				Encoding e = null;
				try {
					e = Encoding.GetEncoding(c);
				} catch (ArgumentException) {
					// 未対応の文字コード
					return null;
				}
				
				// Content-Transfer-Encoding
				if (!Content.Metas.ContainsKey("Content-Transfer-Encoding")) {
					return null;
				}
				MimeAttribute cta = Content.Metas["Content-Transfer-Encoding"];
				// Only base64 bodies are decoded, so 7bit or quoted-printable parts yield null;
				// Convert.FromBase64String skips the body's line breaks, and invalid base64 throws
				// FormatException out of Receive.
				if (! String.Equals(cta.Value, "base64", StringComparison.OrdinalIgnoreCase)) {
					return null;
				}
					
				// 文字列を読む
				return e.GetString(Convert.FromBase64String(Content.Value));
			}
			
			// 未対応
			return null;
		}

		/// <summary>
		/// メール受信を行なう。
		/// </summary>
		/// <param name="Ids"></param>
		/// <returns></returns>
		public ReceivedMailMessage[] Receive(int[] Ids)
		{
			List<ReceivedMailMessage> a = new List<ReceivedMailMessage>();
			
			// ロウ文字列を得る
			string[] rawTexts = ReceiveRaw(Ids);
			
			// i walks Ids in step with rawTexts, relying on ReceiveRaw returning one string per
			// number; an empty Ids array still opens and logs in a session and returns an empty
			// array.
			int i = 0;
			
			// 解析する
			foreach (string s in rawTexts) {
				a.Add(ParseMail(Ids[i], s));
				i++;
			}
			
			return a.ToArray();
		}
	}
}
