/*
 * Holds four integer key codes for editor commands, all in the "\rGeneral" category. Each one has
 * a nonzero default from its field initializer. Clone builds a fresh instance and calls CopyTo,
 * which copies all four properties onto it. ToString appends each string KeyConverter.GetHotKeys
 * yields for this instance after a header.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VeltaLia.Gui.Design;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;

namespace VeltaLia.Data
{
	[TypeConverter(typeof(HotKeyConverter))]
	public class NinjaScriptEditorHotKeys : ICloneable
	{
		#region Category(General)
		/// <summary>
		/// "\rGeneral" is a different string from the "General" used by GridHotKeys, because of its
		/// leading '\r'. All four properties here repeat it exactly.
		/// </summary>
		[Category("\rGeneral")]
		[DisplayName("\rCompile")]
		[TypeConverter(typeof(KeyConverter))]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		public int Compile { get { return compile; } set { compile = value; } }
		#endregion
		
		#region ICloneable methods
		public object Clone()
		{
			NinjaScriptEditorHotKeys p = new NinjaScriptEditorHotKeys();
		 	CopyTo(p);
		  	return p;
		}
		#endregion

		#region CopyTo
		/// <summary>
		/// The copy order differs from the declaration order, which is harmless because each
		/// assignment is independent. Every field has a nonzero initializer, so a property left out
		/// would silently keep its default on a clone, for example 131155 for InlineSyntaxChecking.
		/// </summary>
		public void CopyTo(NinjaScriptEditorHotKeys hotKeys)
		{
			hotKeys.Compile					= Compile;
			hotKeys.InsertCodeSnippet		= InsertCodeSnippet;
			hotKeys.GoToLine				= GoToLine;
			hotKeys.InlineSyntaxChecking	= InlineSyntaxChecking;
		}
		#endregion

		#region Category(General)
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("\rGeneral")]
		[TypeConverter(typeof(KeyConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[DisplayName("Go To Line...")]
		public int GoToLine  { get { return goToLine; } set { goToLine = value; } }
		#endregion
		
		#region Category(General)
		[DisplayName("Inline Syntax Checking")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[Category("\rGeneral")]
		[RefreshProperties(RefreshProperties.All)]
		public int InlineSyntaxChecking { get { return inlineSyntaxChecking; } set { inlineSyntaxChecking = value; } }
		#endregion
		
		#region Category(General)
		[RefreshProperties(RefreshProperties.All)]
		[Category("\rGeneral")]
		[Editor(typeof(KeyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(KeyConverter))]
		[DisplayName("\rInsert Code Snippet")]
		public int InsertCodeSnippet { get { return insertCodeSnippet; } set { insertCodeSnippet = value; } }
		#endregion

		#region ToString
		public override string ToString()
		{
			string s = "NinjaScript Editor Hot Keys:";
			foreach (string hotKey in KeyConverter.GetHotKeys(this)) 
				s += " " + hotKey;
			return s;
		}
		#endregion
		
		private int compile = 116; // F5
		private int insertCodeSnippet = 113; // F2
		private int goToLine = 131143; // CTRL G
		/// <summary>
		/// The value 131155 is the default a fresh instance reports for InlineSyntaxChecking.
		/// </summary>
		private int inlineSyntaxChecking = 131155;
	}
}
