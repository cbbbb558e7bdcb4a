/*
 * Stores one user-defined news filter and tests incoming news items against it. Filter holds the
 * alert colours, priority, sound, provider list and keyword text, and exposes each colour as a
 * string as well, so XML serialization writes the strings and skips the Color values. A RowFilter
 * is built from a Filter and parses its keyword once into an ordered list of and/not/or terms.
 * FilterNow then checks each news event against the provider list and those terms. RowFilter keeps
 * a reference to its Filter, so provider changes take effect at once, but a changed keyword needs
 * a new RowFilter.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Media;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Serialization;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.News
{
	public class Filter : ICloneable
	{
		private bool			active							= false;
		private Color			alertBackColor					= Color.Yellow;
		private Color			alertForeColor					= Color.Black;
		private VeltaLia.Cbi.Priority alertPriority			= Priority.Low;
		private	bool			alertsEnabled					= false;
		private	bool			anyProvider						= true;
		private bool			dontFilter						= true;
		private string			keyword							= String.Empty;
		private bool			linkingEnabled					= false;
		private string			name							= String.Empty;
		private NewsProvider[]	newsProviders					= new NewsProvider[0]{};
		private RowFilter		rowFilter;
		private string			soundLocation					= String.Empty;
		
		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		[XmlIgnore]
		public Color AlertBackColor
		{
			get { return alertBackColor; }
			set { alertBackColor = value; }
		}

		/// <summary>
		/// String form of AlertBackColor, which the serializer writes in place of the ignored
		/// Color; setting it converts the text back and updates the colour.
		/// </summary>
		public string AlertBackColorSerialize
		{
			get { return SerializableColor.ToString(AlertBackColor); }
			set { AlertBackColor = SerializableColor.FromString(value); }
		}
		
		[XmlIgnore]
		public Color AlertForeColor
		{
			get { return alertForeColor; }
			set { alertForeColor = value; }
		}

		public string AlertForeColorSerialize
		{
			get { return SerializableColor.ToString(AlertForeColor); }
			set { AlertForeColor = SerializableColor.FromString(value); }
		}

		public VeltaLia.Cbi.Priority AlertPriority
		{
			get { return alertPriority; }
			set { alertPriority = value; }
		}
		
		public bool AlertsEnabled
		{
			get { return alertsEnabled; }
			set { alertsEnabled = value; }
		}

		internal static string All
		{
			get { return "<ALL>"; }
		}

		public bool AnyProvider
		{
			get { return anyProvider; }
			set { anyProvider = value; }
		}

		public object Clone()
		{
			Filter filter = new Filter();
			Copy(this, filter);
			return filter;
		}
		
		/// <summary>
		/// Copies every serialized setting. NewsProviders gets a new array, so changing the copy's
		/// list leaves the source alone, but the provider objects are shared. RowFilter is not
		/// copied, so the target keeps its own.
		/// </summary>
		internal static void Copy(Filter from, Filter to)
		{
			to.Active					= from.Active;
			to.AlertBackColor			= from.AlertBackColor;
			to.AlertForeColor			= from.AlertForeColor;
			to.AlertPriority			= from.AlertPriority;
			to.AlertsEnabled			= from.AlertsEnabled;
			to.AnyProvider				= from.AnyProvider;
			to.DontFilter				= from.DontFilter;
			to.Keyword					= from.Keyword;
			to.LinkingEnabled			= from.LinkingEnabled;
			to.Name						= from.Name;
			to.NewsProviders			= (NewsProvider[]) from.NewsProviders.Clone();
			to.SoundLocation			= from.SoundLocation;
		}

		public bool DontFilter
		{
			get { return dontFilter; }
			set { dontFilter = value; }
		}

		public string Keyword
		{
			get{ return keyword; }
			set{ keyword = value; }
		}

		public bool LinkingEnabled
		{
			get { return linkingEnabled; }
			set { linkingEnabled = value; }
		}
		
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public NewsProvider[] NewsProviders
		{
			get { return newsProviders; }
			set { newsProviders = value; }
		}
		
		/// <summary>
		/// Holds a News reference and terms parsed from Keyword, so it is excluded from XML.
		/// </summary>
		[XmlIgnore]
		public RowFilter RowFilter
		{
			get{ return rowFilter; }
			set{ rowFilter = value;}
		}
		
		public string SoundLocation
		{
			get { return soundLocation; }
			set { soundLocation = value; }
		}
	}

	public class RowFilter
	{
		private ArrayList	expressions	= new ArrayList();
		private Filter	filter;
		private News	news;

		public RowFilter(News news, Filter filter)
		{
			this.filter		= filter;
			this.news		= news;
			
			// replace all the seperator words with some unique printable charater
			// that we can then split the string on.  use a character that is not
			// normally found in media headlines, such as \t (tab)
			string keyword	= filter.Keyword.Replace(" and ", " \tand ");
			keyword			= keyword.Replace(" not ", " \tnot ");
			keyword			= keyword.Replace(" or ", " \tor ");
				
			// Example: "oil and gas not coal" becomes "oil \tand gas \tnot coal" and splits into
			// "oil ", "and gas " and "not coal". Separators split only when they are lowercase and
			// have a space on each side.
			string[] keywords = keyword.Split('\t');
				
			foreach (string s in keywords)
			{
				string ks = s.TrimStart();
				// Substring(3) drops "and" or "not" and Trim removes the space after it. Text with
				// no leading operator counts as And. An empty keyword gives one And term with an
				// empty string, which IndexOf finds in every headline, so every item passes.
				if (ks.IndexOf("and ") == 0)
					expressions.Add(new Expression(ExpressionType.And, ks.Substring(3).Trim()));
				else if (ks.IndexOf("not ") == 0)
					expressions.Add(new Expression(ExpressionType.Not, ks.Substring(3).Trim()));
				else if (ks.IndexOf("or ") == 0)
					expressions.Add(new Expression(ExpressionType.Or, ks.Substring(2).Trim()));
				else
					expressions.Add(new Expression(ExpressionType.And, ks.Trim()));
			}
		}

		internal bool FilterNow(NewsEventArgs e)
		{
			// The provider check comes first, so an unlisted provider fails whatever the keywords
			// are.
			if ( (!filter.AnyProvider) && (Array.IndexOf(filter.NewsProviders, e.NewsProvider) < 0) )
				return false;
					
			bool valid = true;
				
			// Terms apply left to right with no precedence. For "a or b and c", an item with b and
			// c but not a goes false, then true, then true.
			foreach(Expression expression in expressions)
			{
				if (expression.type == ExpressionType.And)
				{
					// Matching ignores case under the current culture. The body is searched only
					// when it is non-empty.
					valid = valid && ((e.HeadLine.IndexOf(expression.keyword, StringComparison.CurrentCultureIgnoreCase) >= 0)
						|| ((e.Text.Length > 0) && (e.Text.IndexOf(expression.keyword, StringComparison.CurrentCultureIgnoreCase) >= 0)));
				}
				else if (expression.type == ExpressionType.Not)
				{
					// A Not term passes only if its keyword is in neither the headline nor the
					// body.
					valid = valid && ((e.HeadLine.IndexOf(expression.keyword, StringComparison.CurrentCultureIgnoreCase) < 0)
						&& ((e.Text.Length == 0) || (e.Text.IndexOf(expression.keyword, StringComparison.CurrentCultureIgnoreCase) < 0)));
				}
				else if (expression.type == ExpressionType.Or)
				{
					// An Or term makes valid true if its keyword matches, even after earlier terms
					// failed.
					valid = valid || (e.HeadLine.IndexOf(expression.keyword, StringComparison.CurrentCultureIgnoreCase) >= 0)
						|| ((e.Text.Length > 0) && (e.Text.IndexOf(expression.keyword, StringComparison.CurrentCultureIgnoreCase) >= 0));
				}
			}
				
			return valid;
		}

		private enum ExpressionType{ And, Not, Or }
		/// <summary>
		/// One parsed term: its operator and its trimmed keyword.
		/// </summary>
		class Expression
		{
			public string		keyword;
			public ExpressionType	type;

			public Expression(ExpressionType type, string keyword)
			{
				this.keyword	= keyword;
				this.type		= type;
			}
		}
	}
}
