/*
 * Holds shared encodings for exchanging text with the outside: the system default, and UTF-8 for
 * writing.
 */
using System.Text;

namespace Hydrurga
{
    /// <summary>
    /// 外部とテキスト交換する時の文字列コーディングを提供します。
    /// </summary>
    public sealed class TextEncoding
    {
        public static Encoding Default = Encoding.Default;
        public static Encoding WritingDefault = Encoding.UTF8;

        private TextEncoding() { }
    }
}
