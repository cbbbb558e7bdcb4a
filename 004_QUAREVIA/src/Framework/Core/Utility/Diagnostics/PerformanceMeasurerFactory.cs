using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	#region Class PerformanceMeasurerFactory
	/// <summary>
	/// <see cref="IPerformanceMeasurer"/> factory.
	/// </summary>
	internal static class PerformanceMeasurerFactory
	{
		#region Fields

		/// <summary>
		/// Holds one measurer per enum type for the life of the process, guarded by _syncObj.
		/// </summary>
		private static readonly IDictionary<Type, IPerformanceMeasurer> _typeToMeasurerMap;
		private static readonly object _syncObj;
		#endregion   // Fields

		#region Construction and Destruction

		/// <summary>
		/// Initializes static fields of <see cref="PerformanceMeasurerFactory"/> class. 
		/// </summary>
		static PerformanceMeasurerFactory()
		{
			_typeToMeasurerMap = new Dictionary<Type, IPerformanceMeasurer>();
			_syncObj = new object();
			// Measurers are disposed only here, at process exit, which also deletes their counter
			// categories.
			AppDomain.CurrentDomain.ProcessExit += currentDomainProcessExit;
		}

		private static void currentDomainProcessExit(object sender, EventArgs args)
		{
			// If any measurer failed to dispose, every category carrying this library's name and
			// description prefixes is deleted instead. That includes categories created by other
			// processes.
			if (!deleteMeasurers())
			{
				PerformanceMetricsCategory.DeleteAllCategories();
			}

		}

		private static bool deleteMeasurers()
		{
			bool result = true;
			lock (_syncObj)
			{
				if (_typeToMeasurerMap.Count > 0)
				{
					foreach (IPerformanceMeasurer measurer in _typeToMeasurerMap.Values)
					{
						try
						{
							using (measurer as IDisposable)
							{
							}
						}
						catch (Exception)
						{
							// Disposal continues with the remaining measurers. A failure only
							// switches to the fallback.
							result = false;
						}
					}
					_typeToMeasurerMap.Clear();
				}
			}
			return result;
		}

		#endregion  // Construction and Destruction

		#region Methods

		/// <summary>
		/// Gets <see cref="IPerformanceMeasurer"/> instance for <typeparamref name="EnumType"/>.
		/// </summary>
		/// <typeparam name="EnumType">The enum type with metrics to be observed.</typeparam>
		public static IPerformanceMeasurer GetInstance<EnumType>()
		{
			return GetInstance(typeof (EnumType));
		}

		/// <summary>
		/// Gets <see cref="IPerformanceMeasurer"/> instance for <paramref name="enumType"/>.
		/// </summary>
		/// <param name="enumType">The enum type with metrics to be observed.</param>
		public static IPerformanceMeasurer GetInstance(Type enumType)
		{
			lock (_syncObj)
			{
				IPerformanceMeasurer result;
				if (!_typeToMeasurerMap.TryGetValue(enumType, out result))
				{
					// This is checked only on the first request for a type. A non-enum type fails
					// here before any category exists.
					QUAREVIAUtils.Verify(enumType.IsEnum, "Factory could not create performance measurer from type {0}. Type should be Enum!", enumType.Name);
					result = new PerformanceMeasurer(enumType);
					_typeToMeasurerMap.Add(enumType, result);
				}
				return result;
			}
		}

		#endregion  // Methods
	}

	#endregion  // Class PerformanceMeasurerFactory
}
