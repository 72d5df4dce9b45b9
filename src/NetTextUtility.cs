using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Hydrurga
{
	/// <summary>
	/// ホスト名とポート番号。
	/// </summary>
	public class HostNameAndPort
	{
		public string HostName;
		public ushort Port;
	}

	/// <summary>
	/// ネットワーク通信のための演算。
	/// </summary>
	public static class NetTextUtility
	{
		/// <summary>
		/// IP アドレスとポート番号。
		/// </summary>
		public static Regex rIPEndPoint = new Regex(
			@"(?<address>[^:]+):(?<port>\d{1,5})",
			RegexOptions.ExplicitCapture
		);
		
		/// <summary>
		/// ホスト名とポートを得る。
		/// </summary>
		/// <param name="Text"></param>
		/// <returns></returns>
		public static HostNameAndPort GetHostNameAndPort(string Text)
		{
			// The pattern is unanchored, so the first host:port found anywhere in Text is used. A
			// five-digit port over 65535, such as 99999, passes the pattern but makes
			// Convert.ToUInt16 throw OverflowException.
			Match m = rIPEndPoint.Match(Text);
			if (! m.Success) {
				throw new ArgumentException();
			}
			string hostname = m.Result("${address}");
			int port = int.Parse(m.Result("${port}"));
			return new HostNameAndPort() {
				HostName = hostname,
				Port = Convert.ToUInt16(port),
			};
		}
		
		/// <summary>
		/// 文字列を ASCII と Base64 を用いて BASE64 エンコードする。
		/// </summary>
		/// <param name="Text"></param>
		/// <returns></returns>
		public static string StringToBase64AsciiString(string Text)
		{
			// Characters outside ASCII become '?' before encoding.
			return Convert.ToBase64String(
				Encoding.ASCII.GetBytes(Text)
			);
		}

		/// <summary>
		/// 文字列を UTF-8 と Base64 を用いて、改行付きで BASE64 エンコードする。
		/// </summary>
		/// <param name="Text"></param>
		/// <returns></returns>
		public static string StringToLineBreakedBase64Utf8String(string Text)
		{
			// 76 characters is the MIME line limit for base64 bodies.
			int length = 76;
			
			// Base64 による文字 
			string s64 = Convert.ToBase64String(
				Encoding.UTF8.GetBytes(Text)
			);
			byte[] s64bytes = Encoding.ASCII.GetBytes(s64);
			
			// 結果
			List<byte> result = new List<byte>();
			
			int textLength = s64bytes.Length;
			
			// 改行記号を挿入しながら整える
			int segments = (s64bytes.Length + length - 1) / length;
			// Example: 160 base64 characters give (160 + 75) / 76 = 3 segments of 76, 76 and 8,
			// with CRLF between them but none after the last. Empty input returns an empty string.
			for (int i = 0; i < segments; i++) {
				int start = i * length;
				
				// 項目を追加する
				int thisLength = Math.Min(length, textLength - start);
				for (int j = 0; j < thisLength; j++) {
					result.Add(s64bytes[start + j]);
				}
				
				// 行末でないなら改行する
				if (i < segments - 1) {
					result.Add(13); // 改行文字。\r
					result.Add(10); // 改行文字。\n
				}
			}
			
			return Encoding.ASCII.GetString(result.ToArray());
		}
		
		/// <summary>
		/// ネットワークストリームに文字列を送る。
		/// </summary>
		/// <param name="s"></param>
		/// <param name="Text"></param>
		public static void WriteAsciiText(this Stream s, string Text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(Text);
			s.Write(bytes, 0, bytes.Length);
		}
		
		/// <summary>
		/// ネットワークストリームに一行を送る。
		/// </summary>
		/// <param name="s"></param>
		/// <param name="Text"></param>
		public static void WriteAsciiLine(this Stream s, string Text)
		{
			// POP3 and SMTP commands end in CRLF.
			byte[] bytes = Encoding.ASCII.GetBytes(Text + "\r\n");
			s.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// ストリームを TLS に切り替え、サーバーの証明書とホスト名を確かめる。
		/// </summary>
		/// <param name="s"></param>
		/// <param name="HostName"></param>
		/// <returns></returns>
		public static Stream StartTls(this Stream s, string HostName)
		{
			// AuthenticateAsClient checks the certificate against HostName and throws on failure.
			// The returned stream wraps s and must be used from here on.
			SslStream ssl = new SslStream(s);
			ssl.AuthenticateAsClient(HostName);
			return ssl;
		}

		/// <summary>
		/// 受信済みで読めるデータがあるか。TLS のストリームでは分からないため false を返す。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static bool DataAvailable(this Stream s)
		{
			NetworkStream n = s as NetworkStream;
			return n != null && n.DataAvailable;
		}

		/// <summary>
		/// 応答の終わり。行末で終わり、最後の行が SMTP の続きの行（『250-』など）でない。
		/// </summary>
		private static Regex rReplyEnd = new Regex(@"(^|\n)(?!\d{3}-)[^\n]*\n$");

		/// <summary>
		/// ネットワークストリームから文字列を受ける。
		/// 応答が何回かに分かれて届いても、最後の行を受け取るまで読む。
		/// 何も受けていない状態で呼び出すと、
		/// データを受け取るまで永遠に待機するため注意すること。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string ReadAsciiText(this Stream s)
		{
			List<byte> bytes = new List<byte>();
			// The first byte blocks until the server sends. A closed connection throws rather than
			// returning a partial reply.
			int c = s.ReadByte();
			if (c < 0) {
				throw new EndOfStreamException();
			}
			bytes.Add(Convert.ToByte(c));
			// A short pause lets the rest of the reply arrive. Over TLS, DataAvailable is false,
			// so only the end pattern stops the loop.
			if (s.DataAvailable()) {
				Thread.Sleep(5);
			} else {
				Thread.Sleep(20);
			}
			// Reading continues while bytes are buffered or the text does not yet end in a final
			// line. For example, "250-A\r\n250 B\r\n" stops after the second line.
			while (s.DataAvailable() || !rReplyEnd.IsMatch(Encoding.ASCII.GetString(bytes.ToArray()))) {
				c = s.ReadByte();
				if (c < 0) {
					throw new EndOfStreamException();
				}
				bytes.Add(Convert.ToByte(c));
			}
			
			return Encoding.ASCII.GetString(bytes.ToArray());
		}
		
		/// <summary>
		/// ネットワークストリームから一行を受ける。
		/// なお、0x0A, 0x0D は読み込まれない。
		/// 何も受けていない状態で呼び出すと、
		/// データを受け取るまで永遠に待機するため注意すること。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string ReadAsciiLine(this Stream s)
		{
			List<byte> bytes = new List<byte>();
			while (true) {
				int c = s.ReadByte();
				if (c < 0) {
					throw new EndOfStreamException();
				}
				// CR is dropped wherever it appears, not only before LF.
				if (c == 13) {
					continue;
				}
				if (c == 10) {
					break;
				}
				bytes.Add(Convert.ToByte(c));
			}
			return Encoding.ASCII.GetString(bytes.ToArray());
		}
	}
}
