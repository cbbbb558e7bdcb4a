using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Code;
using VeltaLia.Tests.Gui;
using VeltaLia.Tests.Start;
using Xunit;

namespace VeltaLia.Tests.Strategy
{
	/// <summary>
	/// The script editor opened from the Control Center's Tools menu on a strategy of the user's
	/// script folder, compiling it through the core's Compiler into the custom assembly; a
	/// successful compile plays its sound from the install folder's sounds folder.
	/// </summary>
	public class EditorTests
	{
		private static readonly string[] Broken = new string[] {
			"namespace VeltaLia.Strategy",
			"{",
			"	public class T15Edited : Strategy",
			"	{",
			"		protected override void Initialize() { CalculateOnBarClose = true; }",
			"		protected override void OnBarUpdate()",
			"		{",
			"			EnterLong(1, entryNam);",
			"		}",
			"	}",
			"}" };

		[Fact]
		public void EditorShowsTheCompileErrorOfAScriptAndCompilesItFixed()
		{
			global::VeltaLia.Gui.ControlCenterForm started = ProgramStart.ControlCenter;
			string custom = Cbi.Core.UserDataDir.Replace('\\', '/') + "bin/Custom/";
			// the templates the start copies into a fresh user folder
			string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Custom");
			foreach (string file in Directory.GetFiles(shipped, "*.cs", SearchOption.AllDirectories))
			{
				string target = custom + file.Substring(shipped.Length + 1);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
			// the install folder that the start registers, the one above the program's (read once by
			// Core.InstallDir; the registry of Mono is the machine's, so it is set here for this test only)
			FieldInfo installDir = typeof(Cbi.Core).GetField("installDir", BindingFlags.NonPublic | BindingFlags.Static);
			string installed = (string) installDir.GetValue(null);
			installDir.SetValue(null, Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')) + "/");
			Assert.True(File.Exists(Cbi.Core.InstallDir + "sounds/CompiledSuccessfully.wav"));
			StringWriter traced = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(traced);
			Trace.Listeners.Add(listener);
			// the start's first compile of the shipped scripts into the custom assembly
			TestEnvironment.OnUiThread(delegate { Assert.False(Code.Compiler.Compile(false, false, null).Errors.HasErrors); });
			string script = custom + "Strategy/T15Edited.cs";
			File.WriteAllText(script, string.Join("\n", Broken));

			List<string> messages = new List<string>();
			Editor editor = null;
			try
			{
				TestEnvironment.OnUiThread(delegate
				{
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
					timer.Tick += delegate
					{
						foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
							if (form.GetType().Name == "OpenFileForm" && form.Visible)
							{
								// the script picked from the list, then OK
								Ui.Field<ListBox>(form, "lstFiles").SelectedItem = "T15Edited";
								form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
							}
							else if (form.GetType().Name == "MessageBoxForm")
							{
								messages.Add(form.Text);
								form.Close();
							}
					};
					timer.Start();
					try
					{
						// Tools > Edit Strategy...
						typeof(Editor).Assembly.GetType("VeltaLia.Code.OpenFileForm").GetMethod("EditStrategy").Invoke(null, null);
						editor = Application.OpenForms.OfType<Editor>().Single();
						Assert.True(Ui.Until(() => editor.Visible && !editor.IsDisposed));
						Assert.Equal(string.Join("\n", Broken), editor.Code.Replace("\r\n", "\n"));

						Ui.Field<ToolStripButton>(editor, "btnCompile").PerformClick();
						Assert.Equal(new string[] { "Error" }, messages);
						UltraGrid errors = Ui.Field<UltraGrid>(editor, "grdErrors");
						UltraGridRow row = errors.Rows.Cast<UltraGridRow>().Single();
						Assert.Equal(@"Strategy\T15Edited.cs", ((string) row.Cells["NinjaScript File"].Value).Replace('/', '\\'));
						Assert.Equal("8", row.Cells["Line"].Value.ToString());
						Assert.Contains("entryNam", (string) row.Cells["Error"].Value);

						// a double-click on the error row takes the caret to the error's line
						RichTextBox box = Ui.Field<Control>(editor, "txtCode").Controls.OfType<RichTextBox>().Single();
						box.Select(0, 0);
						errors.ActiveRow = row;
						Assert.Same(row, errors.ActiveRow);
						typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(errors, new object[] { EventArgs.Empty });
						Assert.Equal(7, box.GetLineFromCharIndex(box.SelectionStart));

						// the name selected in the editor and typed over
						box.Select(box.Text.IndexOf("entryNam"), "entryNam".Length);
						box.SelectedText = "\"L\"";
						Assert.True(editor.Modified);

						messages.Clear();
						Ui.Field<ToolStripButton>(editor, "btnCompile").PerformClick();
						Assert.Empty(messages);
						Assert.Empty(errors.Rows.Cast<UltraGridRow>());
						Assert.Contains("EnterLong(1, \"L\");", File.ReadAllText(script));
						Assert.DoesNotContain("PlaySound", traced.ToString());
					}
					finally
					{
						timer.Dispose();
					}
				});
				// the New Strategy dialog lists the strategies of the compiled custom assembly
				Assert.Contains(Cbi.Globals.Assemblies.GetTypes(typeof(global::VeltaLia.Strategy.StrategyBase)), t => t.FullName == "VeltaLia.Strategy.T15Edited");
				Assert.DoesNotContain("PlaySound", traced.ToString());
			}
			finally
			{
				if (editor != null)
					TestEnvironment.OnUiThread(delegate { editor.Modified = false; editor.Close(); });
				File.Delete(script);
				installDir.SetValue(null, installed);
				Trace.Listeners.Remove(listener);
			}
		}

		/// <summary>
		/// An indicator opened from Tools > Edit Indicator...: Edit > Select All, then Edit > Delete
		/// empties the editor.
		/// </summary>
		[Fact]
		public void SelectAllThenDeleteEmptiesTheEditor()
		{
			global::VeltaLia.Gui.ControlCenterForm started = ProgramStart.ControlCenter;
			string script = TestEnvironment.UserDataDir + "bin/Custom/Indicator/T52Empty.cs";
			Directory.CreateDirectory(Path.GetDirectoryName(script));
			File.WriteAllText(script, string.Join("\n", Broken));
			Editor editor = null;
			try
			{
				TestEnvironment.OnUiThread(delegate
				{
					using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
					{
						timer.Tick += delegate
						{
							foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
								if (form.GetType().Name == "OpenFileForm" && form.Visible)
								{
									Ui.Field<ListBox>(form, "lstFiles").SelectedItem = "T52Empty";
									form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
								}
						};
						timer.Start();
						ProgramStart.Click("Tools", "Edit Indicator...");
					}
					editor = Application.OpenForms.OfType<Editor>().Single();
					Ui.Field<ToolStripMenuItem>(editor, "selectAllMenuItem").PerformClick();
					Ui.Field<ToolStripMenuItem>(editor, "deleteMenuItem").PerformClick();
					Assert.Equal(string.Empty, editor.Code);
				});
			}
			finally
			{
				if (editor != null)
					TestEnvironment.OnUiThread(delegate { editor.Modified = false; editor.Close(); });
				File.Delete(script);
			}
		}
	}
}
