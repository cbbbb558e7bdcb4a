#region Using declarations
using System;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Exhaustive optimization: every combination of the parameters' values from Min to Max by
	/// Increment is run once.
	/// </summary>
	[Gui.Design.DisplayName("Default")]
	public class DefaultOptimizationMethod : OptimizationMethod
	{
		public override object Clone()
		{
			return new DefaultOptimizationMethod();
		}

		/// <summary>
		/// The number of runs: the product of each parameter's number of values.
		/// </summary>
		public override int Iterations
		{
			get
			{
				int iterations = 1;
				foreach (Parameter parameter in Parameters)
					iterations *= Steps(parameter);
				return iterations;
			}
		}

		public override void Optimize()
		{
			if (Parameters.Count > 0)
				Run(0);
			WaitForIterationsCompleted(true);
		}

		private void Run(int index)
		{
			Parameter parameter = Parameters[index];
			for (int step = 0; step < Steps(parameter) && !UserAbort; step++)
			{
				parameter.Value = parameter.Min + step * parameter.Increment;
				if (index + 1 < Parameters.Count)
					Run(index + 1);
				else
					RunIteration(null, null);
			}
		}

		private static int Steps(Parameter parameter)
		{
			if (parameter.Increment <= 0 || parameter.Max < parameter.Min)
				return 1;
			return (int) Math.Floor((parameter.Max - parameter.Min) / parameter.Increment + 1e-9) + 1;
		}
	}
}
