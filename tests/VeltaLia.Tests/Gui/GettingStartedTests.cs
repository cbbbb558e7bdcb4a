/*
 * Opens the Getting Started window and checks that it shows a picture and the first of seven tips,
 * that Previous on tip 1 wraps to tip 7, and that closing clears GettingStarted.Current.
 */
using System.Linq;
using System.Windows.Forms;
using VeltaLia.Gui;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	public class GettingStartedTests
	{
		[Fact]
		public void OpensAndStepsThroughItsTips()
		{
			Ui.Run(() =>
			{
				GettingStarted form = new GettingStarted();
				form.Show();
				Application.DoEvents();
				Label count = Ui.Field<Label>(form, "lblTipCount");
				PictureBox picture = Ui.Field<PictureBox>(form, "pbxContent");
				Assert.NotNull(picture.Image);
				Assert.Equal("Tip 1 of 7", count.Text);
				Ui.Field<Button>(form, "btnPrevious").PerformClick();
				Assert.Equal("Tip 7 of 7", count.Text);
				form.Close();
				Assert.Null(GettingStarted.Current);
			});
		}
	}
}
