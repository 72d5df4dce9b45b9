using System.Collections.Generic;

namespace Hydrurga
{
	/// <summary>
	/// MIME で使用する属性。
	/// </summary>
	public class MimeAttribute
	{
		/// <summary>
		/// 名前。
		/// </summary>
		public string Name;
		
		/// <summary>
		/// 値。
		/// </summary>
		public string Value;
		
		/// <summary>
		/// 特殊属性 : 属性の名前、属性の値。
		/// </summary>
		public Dictionary<string, string> Parameters;
	}
	
	/// <summary>
	/// MIME で使用するコンテンツ。
	/// </summary>
	public class MimeContent
	{
		/// <summary>
		/// メタ情報。
		/// </summary>
		public Dictionary<string, MimeAttribute> Metas;
		
		/// <summary>
		/// 本体。
		/// </summary>
		public string Value;
	}
}
