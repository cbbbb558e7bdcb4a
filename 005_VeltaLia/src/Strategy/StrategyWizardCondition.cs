/*
 * Holds one comparison of the strategy wizard, two items joined by an operator, and renders it as
 * a C# boolean expression. GetCode can prefix the And/Or connector so a caller can chain several
 * conditions. It turns CrossAbove and CrossBelow into function calls with the look-back period,
 * wraps time and date items in ToTime or ToDay, and strips known namespace prefixes.
 * StrategyWizardConditionCollection is a typed list of conditions.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Xml.Serialization;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Strategy
{
	/// <summary>
	/// The VeltaLia.Strategy.StrategyWizardCondition class holds information
	/// about a strategy wizard condition
	/// </summary>
	public class StrategyWizardCondition
	{
		#region Variables

		/// <summary>
		/// Defaults: joined with And, equality operator, look-back period 1.
		/// </summary>
		private string				andOr			= "And";
		private StrategyWizardItem	left;
		private int					lookBackPeriod	= 1;
		private string				op				= "==";
		private StrategyWizardItem	right;

		#endregion
			
		#region Methods
		
		#region Internal
		
		/// <summary>
		/// Gets the code representation of this StrategyWizardCondition
		/// </summary>
		/// <returns></returns>
		internal string GetCode(bool printAndOr)
		{
			// A condition missing either side yields an empty string with no connector.
			if (left != null && right != null)
			{
				// Any AndOr other than "And" gives "||"; for example, AndOr "Or", operator ">" and
				// sides L and R give "|| L > R".
				string conditionCode = printAndOr ? (AndOr == "And" ? "&& " : "|| ") : string.Empty;
				
				if (op == "CrossAbove")
				{
					// Cross operators become calls, so with a look-back of 1 the result reads
					// CrossAbove(L, R, 1).
					conditionCode += "CrossAbove(" + 
						left.GetCode(false, true, true) + ", " +
						right.GetCode(false, true, true) + ", " +
						LookBackPeriod + ")";
				}
				else if (op == "CrossBelow")
				{
					conditionCode += "CrossBelow(" + 
						left.GetCode(false, true, true) + ", " +
						right.GetCode(false, true, true) + ", " +
						LookBackPeriod + ")";
				}
                else
				{						
					string leftCode = string.Empty;
					string rightCode = string.Empty;
					// Items shown as Time series or Time value are compared through ToTime, and
					// items shown as Date value through ToDay; every other item is used as
					// generated.
					if (left.DisplayName == "Time series")
						leftCode = "ToTime(" + left.GetCode() + ")";
					else if (left.DisplayName == "Time value")
						leftCode = "ToTime(" + left.GetCode() + ")";
					else if (left.DisplayName == "Date value")
						leftCode = "ToDay(" + left.GetCode() + ")";
					else
						leftCode = left.GetCode();
					
					if (right.DisplayName == "Time series")
						rightCode = "ToTime(" + right.GetCode() + ")";
					else if (right.DisplayName == "Time value")
						rightCode = "ToTime(" + right.GetCode() + ")";
					else if (right.DisplayName == "Date value")
						rightCode = "ToDay(" + right.GetCode() + ")";
					else
						rightCode = right.GetCode();
					
					conditionCode += leftCode + " " + op + " " + rightCode;
				}

				// System.Drawing. is removed before System. so no Drawing. prefix is left behind.
				conditionCode = conditionCode.Replace("System.Drawing.", string.Empty);
				conditionCode = conditionCode.Replace("System.", string.Empty);
				conditionCode = conditionCode.Replace("VeltaLia.Cbi.", string.Empty);
				conditionCode = conditionCode.Replace("VeltaLia.Data.", string.Empty);
				conditionCode = conditionCode.Replace("VeltaLia.Strategy.", string.Empty);
				return conditionCode;
			}
			
			// Reached only when Left or Right is null.
			return string.Empty;
		}

		#endregion
		
		#endregion
		
		#region Properties
		
		public string AndOr
		{
            get { return andOr; }
            set { andOr = value; }
        }
		
		public StrategyWizardItem Left
		{
            get { return left; }
            set { left = value; }
        }
		
		public int LookBackPeriod
		{
			get{return lookBackPeriod;}
			set{lookBackPeriod = value;}	
		}
		
		public string Operator
		{
            get { return op; }
            set { op = value; }
        }
			
		public StrategyWizardItem Right
		{
            get { return right; }
            set { right = value; }
        }
		
		#endregion
	}
	
	#region StrategyWizardConditionCollection
	
	/// <summary>
	/// Typed wrapper that casts the entries of the base collection's List to
	/// StrategyWizardCondition.
	/// </summary>
	public class StrategyWizardConditionCollection : VeltaLia.Cbi.NTCollection
	{
		public void Add(StrategyWizardCondition value)
		{
			List.Add(value);
		}
		
		public StrategyWizardCondition this[int index]
		{
			get { return (StrategyWizardCondition)List[index]; }
			set { List[index] = value; }
		}

		public bool Contains(StrategyWizardCondition value)
		{
			return List.Contains(value);
		}
		
		public void CopyTo(StrategyWizardCondition[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(StrategyWizardCondition value)
		{
			return List.IndexOf(value);
		}
		
		public void Remove(StrategyWizardCondition value)
		{
			List.Remove(value);
		}
	}
	
	#endregion
}
