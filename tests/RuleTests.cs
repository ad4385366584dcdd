using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Ralrozo.Utility.DatabaseEx;
using Ralrozo.Win.SqlDataToScript;
using Xunit;

namespace Ralrozo.Tests
{
	/// <summary>The rules the script writer and the options dialog rest on.</summary>
	[Collection("stand-ins")]
	public class RuleTests : IDisposable
	{
		public void Dispose() => Ui.StopAnswering();

		[Fact]
		public void ValuesAreFormattedForSql()
		{
			// Each kind of value maps one way. DBNull becomes the bare word null, true and false
			// become 1 and 0, and a DateTime is quoted with milliseconds. A string is quoted with
			// its single quotes doubled, and a number such as 42 is quoted as well. Non-ASCII text
			// passes through unchanged.
			Assert.Equal(new[] { "null", "1", "0", "'2005-01-02 17:45:30.123'", "'O''Brien'", "'42'", "'张三'" },
				ColumnValueFormatUtility.FormatSqlValuesFromArray(new object[] { DBNull.Value, true, false, new DateTime(2005, 1, 2, 17, 45, 30, 123), "O'Brien", 42, "张三" }));
			// An empty input array gives an empty result, not null or an error.
			Assert.Empty(ColumnValueFormatUtility.FormatSqlValuesFromArray(new object[0]));
		}

		[Fact]
		public void NamesAreBracketed()
		{
			// A closing bracket inside a name is doubled before the whole name is bracketed, so
			// Order]s becomes [Order]]s]. A space needs nothing beyond the brackets.
			Assert.Equal("[Order]]s]", EncodeUtility.TableNameEncode("Order]s"));
			Assert.Equal("[a b]", EncodeUtility.ColumnNameEncode("a b"));
		}

		[Fact]
		public void OptionsAreStoredOnOkAndRestoredOnCancel()
		{
			ScriptOptions options = new ScriptOptions();
			// ScriptOption is assigned before any control changes, so the asserts below can read
			// the results back from this same instance.
			using (FormOptions form = new FormOptions { ScriptOption = options })
			{
				Ui.Get<RadioButton>(form, "RdoMakeWhenRefresh").Checked = true;
				Ui.Get<CheckBox>(form, "CbxHasDelete").Checked = true;
				Ui.Get<CheckBox>(form, "CbxDeleteWithWhere").Checked = true;
				Ui.Get<CheckBox>(form, "CbxHasConfirm").Checked = false;
				Ui.Get<TextBox>(form, "TxtConfirmRowCount").Text = "500";
				// OK copies every control into the options: the radio choice, both delete flags,
				// the confirm flag and the count parsed as 500.
				Ui.Raise(form, "BtnOK_Click");
				Assert.Equal(MakeScriptEnum.MakeWhenRefresh, options.MakeScript);
				Assert.True(options.HasDeleteCommand && options.HasDeleteCommandWithWhere && !options.ConfirmWhenOverRowCount);
				Assert.Equal(500, options.ConfirmRowCount);

				Ui.Get<CheckBox>(form, "CbxHasDelete").Checked = false;
				Ui.Get<RadioButton>(form, "RdoMakeWhenSelect").Checked = true;
				Ui.Get<TextBox>(form, "TxtConfirmRowCount").Text = "7";
				// Cancel puts the controls back to the last stored values and leaves the options
				// object as it was after OK.
				Ui.Raise(form, "BtnCancel_Click");
				Assert.True(Ui.Get<CheckBox>(form, "CbxHasDelete").Checked);
				Assert.False(Ui.Get<RadioButton>(form, "RdoMakeWhenSelect").Checked);
				Assert.Equal("500", Ui.Get<TextBox>(form, "TxtConfirmRowCount").Text);
				Assert.True(options.HasDeleteCommand);
			}
		}

		[Fact]
		public void RowCountMustBeAPositiveInteger()
		{
			List<string> messages = new List<string>();
			using (FormOptions form = new FormOptions())
			{
				TextBox count = Ui.Get<TextBox>(form, "TxtConfirmRowCount");
				// Zero, a negative number, text and an empty box each fail. Every one must cancel
				// validation and show the same message once, which gives four messages in all.
				foreach (string text in new[] { "0", "-3", "abc", "" })
				{
					count.Text = text;
					CancelEventArgs e = new CancelEventArgs();
					Ui.AnswerMessageBox(DialogResult.OK, messages);
					Ui.Call(form, "TxtConfirmRowCount_Validating", count, e);
					Assert.True(e.Cancel);
				}
				Assert.Equal(4, messages.Count);
				Assert.All(messages, m => Assert.Equal("记录数必须是一个正整数！", m));
				count.Text = "12";
				// Cancel starts as true here, so the check passes only if the handler clears it
				// for a valid count such as 12.
				CancelEventArgs ok = new CancelEventArgs(true);
				Ui.Call(form, "TxtConfirmRowCount_Validating", count, ok);
				Assert.False(ok.Cancel);

				// A click on Cancel closes the dialog whatever the box holds.
				messages.Clear();
				count.Text = "abc";
				Ui.AnswerMessageBox(DialogResult.OK, messages);
				Ui.Answer("FormOptions", f =>
				{
					count.Focus();
					Ui.Get<Button>(f, "BtnCancel").Focus();
					Ui.Get<Button>(f, "BtnCancel").PerformClick();
					// If the click set no result, Abort ends ShowDialog, so the assert fails
					// instead of the dialog waiting forever.
					if (f.DialogResult == DialogResult.None)
						f.DialogResult = DialogResult.Abort;
				});
				Assert.Equal(DialogResult.Cancel, form.ShowDialog());
				Assert.Empty(messages);
			}
		}

		[Fact]
		public void FactoryPicksTheExecByTypeName()
		{
			// Three spellings of the SQL Server type name all give SqlExec, and Create accepts an
			// empty connection string.
			Assert.IsType<SqlExec>(DBExecFactory.Create("", "SQL Server"));
			Assert.IsType<SqlExec>(DBExecFactory.Create("", "sqlserver"));
			Assert.IsType<SqlExec>(DBExecFactory.Create("", "Sql"));
			Assert.IsType<OdbcExec>(DBExecFactory.Create("", "ODBC"));
			Assert.IsType<OracleExec>(DBExecFactory.Create("", "Oracle"));
			// A null argument throws ArgumentNullException naming that parameter. An unknown type
			// name such as mysql throws ArgumentException naming connectionType.
			Assert.Equal("connectionString", Assert.Throws<ArgumentNullException>(() => DBExecFactory.Create(null, "sql")).ParamName);
			Assert.Equal("connectionType", Assert.Throws<ArgumentNullException>(() => DBExecFactory.Create("", null)).ParamName);
			Assert.Equal("connectionType", Assert.Throws<ArgumentException>(() => DBExecFactory.Create("", "mysql")).ParamName);
		}
	}
}
