using System;
using System.Collections;
using System.ComponentModel;
using Wilson.ORMapper;

namespace VeltaLia.Data
{
	/// <summary>
	/// Property grid choices for a session value: the instrument's own session or one of the
	/// session templates stored in the database.
	/// </summary>
	public class SessionDataConverter : StringConverter
	{
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			ArrayList names = new ArrayList();
			lock (Db.Globals.Engine)
				foreach (Session session in Db.Globals.Engine.GetObjectSet(new SelectProcedure(typeof(Session), "select * from nt_sessiontemplate")))
					names.Add(session.TemplateName);
			names.Sort();
			names.Insert(0, Session.UseInstrumentSettings);
			return new StandardValuesCollection(names);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}
}
