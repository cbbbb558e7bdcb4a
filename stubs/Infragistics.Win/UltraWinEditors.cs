// Stand-in for Infragistics.Win.UltraWinEditors (UltraNumericEditor), which no registry serves: a NumericUpDown
// whose editor (and its data filter) grid columns can use. Only the members VeltaLia.Core calls.
using System;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinEditors
{
	public enum NumericType { Integer, Double, Decimal }

	public class UltraNumericEditor : NumericUpDown, IProvidesEmbeddableEditor
	{
		private readonly EditorWithMask editor = new EditorWithMask(new DefaultEditorOwner(new DefaultEditorOwnerSettings { DataType = typeof(double) }));

		public UltraNumericEditor()
		{
			Minimum = decimal.MinValue;
			Maximum = decimal.MaxValue;
			DecimalPlaces = 2;
		}

		public EmbeddableEditorBase Editor { get { return editor; } }
		public IEditorDataFilter DataFilter { get { return editor.DataFilter; } set { editor.DataFilter = value; } }
		public string MaskInput { get; set; }
		public NumericType NumericType
		{
			get { return numericType; }
			set
			{
				numericType = value;
				editor.Owner.Settings.DataType = value == NumericType.Integer ? typeof(int) : value == NumericType.Decimal ? typeof(decimal) : typeof(double);
				DecimalPlaces = value == NumericType.Integer ? 0 : DecimalPlaces;
			}
		}
		private NumericType numericType = NumericType.Double;
	}
}
