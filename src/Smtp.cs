/*
 * Sends one text message to a buddy over SMTP. The body is built as a MIME multipart message with
 * a single base64 UTF-8 text part. One TCP session then greets the server, upgrades to TLS, logs
 * in with AUTH LOGIN and submits the message. SendText wraps that session and raises Sent or
 * SendFailed. The account and server address set in the constructor are shared by every send, and
 * server replies are checked by their leading status number.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Hydrurga
{
    public class Smtp
    {
        #region -- 構築 --
        public Smtp(EmailAccount Self, string ServerAddress)
        {
            this.Self = Self;
            // The address string is split into host name and port once here, and Send opens each
            // connection from this parsed value.
            this.ServerAddress = NetTextUtility.GetHostNameAndPort(ServerAddress);
        }
        #endregion
        #region -- 送信 --
        #region 静的
        /// <summary>
        /// Takes the leading digits of a reply, so "250 OK" gives 250. Text that does not start
        /// with digits followed by whitespace throws ArgumentException, which SendText reports as a
        /// failed send.
        /// </summary>
        private static int GetResponseNumber(string Text)
        {
            Match Result = rResponseNumber.Match(Text);
            if (!Result.Success)
            {
                throw new ArgumentException();
            }
            return int.Parse(Result.Result("${num}"));
        }

        /// <summary>
        /// Builds the whole message text in memory: the headers, one part holding the text as
        /// line-wrapped base64 UTF-8, and then the closing boundary. Because the body is base64, it
        /// stays ASCII and passes through the ASCII writer unchanged.
        /// </summary>
        private string ComposeMail(Buddy Buddy, string Text)
        {
            using (MemoryStream MemoryStream = new MemoryStream())
            using (StreamWriter StreamWriter = new StreamWriter(MemoryStream, Encoding.ASCII))
            {
                StreamWriter.WriteLine(string.Format("From: \"{0}\" <{1}>", EmailAddressParser.GetUserName(Self.Address), Self.Address));
                StreamWriter.WriteLine(string.Format("To: \"{0}\" <{1}>", EmailAddressParser.GetUserName(Buddy.EmailAddress), Buddy.EmailAddress));
                StreamWriter.WriteLine(string.Format("Subject: {0}", "Hydrurga Message"));
                StreamWriter.WriteLine("MIME-Version: 1.0");
                StreamWriter.WriteLine("Content-Type: multipart/mixed; ");
                StreamWriter.WriteLine(" boundary=\"----=_Part_239494_1868722430.1288843541248\"");
                StreamWriter.WriteLine("");
                StreamWriter.WriteLine("------=_Part_239494_1868722430.1288843541248");
                StreamWriter.WriteLine("Content-Type: text/plain; charset=utf-8");
                StreamWriter.WriteLine("Content-Transfer-Encoding: base64");
                StreamWriter.WriteLine("");
                StreamWriter.WriteLine(NetTextUtility.StringToLineBreakedBase64Utf8String(Text));
                StreamWriter.WriteLine("------=_Part_239494_1868722430.1288843541248--");
                StreamWriter.Flush();
                // Rewinding after the flush lets the reader return everything written so far as
                // one string.
                MemoryStream.Position = 0;
                using (StreamReader StreamReader = new StreamReader(MemoryStream))
                {
                    return StreamReader.ReadToEnd();
                }
            }
        }
        #endregion

        private void Send(Buddy Buddy, string Text)
        {
            // The message is composed before connecting, so an error while composing throws before
            // any network traffic.
            string Message = ComposeMail(Buddy, Text);
            using (TcpClient TcpClient = new TcpClient(ServerAddress.HostName, ServerAddress.Port))
            {
                // Ten-second limits on each socket read and write keep a silent server from
                // blocking the send without end.
                TcpClient.ReceiveTimeout = 10000;
                TcpClient.SendTimeout = 10000;
                Stream Stream = TcpClient.GetStream();
                // The greeting and the first EHLO reply are read only to keep the exchange in
                // step, and their codes are not checked.
                string ResponseText = NetTextUtility.ReadAsciiText(Stream);
                NetTextUtility.WriteAsciiLine(Stream, string.Format("EHLO {0}", Self.Address));
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                // The password goes out only after STARTTLS, and EHLO is sent again over TLS.
                NetTextUtility.WriteAsciiLine(Stream, "STARTTLS");
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                if (GetResponseNumber(ResponseText) != 220)
                {
                    throw new InvalidOperationException();
                }
                // From here on, every command goes through the stream returned by StartTls rather
                // than the plain stream.
                Stream = NetTextUtility.StartTls(Stream, ServerAddress.HostName);
                NetTextUtility.WriteAsciiLine(Stream, string.Format("EHLO {0}", Self.Address));
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                NetTextUtility.WriteAsciiLine(Stream, "AUTH LOGIN");
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                // AUTH LOGIN sends the user part of the address and then the password, each
                // base64-encoded on its own line. Only the last reply is checked, and 235 means
                // the login succeeded.
                NetTextUtility.WriteAsciiLine(Stream, NetTextUtility.StringToBase64AsciiString(EmailAddressParser.GetUserName(Self.Address)));
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                NetTextUtility.WriteAsciiLine(Stream, NetTextUtility.StringToBase64AsciiString(Self.Password));
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                if (GetResponseNumber(ResponseText) != 235)
                {
                    throw new InvalidOperationException();
                }
                NetTextUtility.WriteAsciiLine(Stream, string.Format("MAIL FROM:<{0}>", this.Self.Address));
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                if (GetResponseNumber(ResponseText) != 250)
                {
                    throw new InvalidOperationException();
                }
                NetTextUtility.WriteAsciiLine(Stream, string.Format("RCPT TO:<{0}>", Buddy.EmailAddress));
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                if (GetResponseNumber(ResponseText) != 250)
                {
                    throw new InvalidOperationException();
                }
                NetTextUtility.WriteAsciiLine(Stream, "DATA");
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                if (GetResponseNumber(ResponseText) != 354)
                {
                    throw new InvalidOperationException();
                }
                // The composed message is sent as it is, and a line holding only a dot ends the
                // DATA section. A 250 reply afterwards means the server accepted the message.
                NetTextUtility.WriteAsciiLine(Stream, Message);
                NetTextUtility.WriteAsciiLine(Stream, ".");
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
                if (GetResponseNumber(ResponseText) != 250)
                {
                    throw new InvalidOperationException();
                }
                NetTextUtility.WriteAsciiLine(Stream, "QUIT");
                // The QUIT reply is read but not checked, so the send already counts as done at
                // this point.
                ResponseText = NetTextUtility.ReadAsciiText(Stream);
            }
        }

        /// <summary>
        /// Runs one whole session. On success Sent fires; on any exception SendFailed fires and the
        /// same exception is rethrown to the caller.
        /// </summary>
        public void SendText(Buddy Buddy, string Text)
        {
            try
            {
                this.Send(Buddy, Text);
                if (this.Sent != null)
                {
                    this.Sent();
                }
            }
            catch
            {
                if (this.SendFailed != null)
                {
                    this.SendFailed();
                }
                throw;
            }
        }

        public event Action Sent;

        public event Action SendFailed;
        #endregion

        #region -- フィールド --
        /// <summary>
        /// Matches a reply that begins with digits and then whitespace. With ExplicitCapture, only
        /// the named group num is captured.
        /// </summary>
        static private Regex rResponseNumber
                                = new Regex("^(?<num>\\d+)\\s(.|\\n)*", RegexOptions.ExplicitCapture);
        /// <summary>
        /// Supplies the EHLO name, the From address, the login user name and the password.
        /// </summary>
        private EmailAccount Self;
        private HostNameAndPort ServerAddress;
        #endregion
    }
}
