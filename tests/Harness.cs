namespace ConsentDb.Tests
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Diagnostics;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Windows.Forms;

	/// <summary>
	/// Starts the program as a user does: the SQL Server stand-in on a fresh database holding
	/// tests/Data.sql, then Form1, whose Login dialog is answered. Each dialog that a later action
	/// opens is handed to the next handler in Dialogs (or closed); message boxes are recorded in
	/// Messages and closed.
	/// </summary>
	public class Harness : IDisposable
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Harness).Assembly.Location), "../.."));
		public const int Port = 14333;

		public Form1 Main;
		public List<string> Messages = new List<string>();
		public Queue<Action<Form>> Dialogs = new Queue<Action<Form>>();
		Process stub;
		Timer timer = new Timer();
		List<Form> seen = new List<Form>();

		public Harness() : this("consent", "")
		{
		}

		public Harness(string strPassword) : this(strPassword, "")
		{
		}

		// strSql runs on the fresh database after tests/Data.sql; a null password cancels the login.
		public Harness(string strPassword, string strSql)
		{
			// The program's dates follow the user's culture; the tests read them as en-US.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
			string strDb = Path.Combine(Path.GetTempPath(), "consentdb-test.db");
			string strScript = Path.Combine(Path.GetTempPath(), "consentdb-test.sql");
			File.Delete(strDb);
			File.WriteAllText(strScript, strSql);
			ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}/stubs/bin/SqlServer.exe\" \"{1}\" sa consent {2} \"{0}/db/Core.sql\" \"{0}/tests/Data.sql\" \"{3}\"", Root, strDb, Port, strScript));
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			stub = Process.Start(info);
			stub.StandardOutput.ReadLine();

			timer.Interval = 50;
			timer.Tick += Tick;
			timer.Start();
			Dialogs.Enqueue(delegate(Form login)
			{
				Get<Control>(login, "txtUser").Text = "sa";
				Get<Control>(login, "txtPassword").Text = strPassword;
				Get<Control>(login, "txtServer").Text = "localhost," + Port;
				Click(login, strPassword == null ? "btnCancel" : "btnOK");
			});
			Main = new Form1();
			Main.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			timer.Stop();
			Main.Dispose();
			SqlConnection.ClearAllPools();
			stub.Kill();
			stub.WaitForExit();
		}

		void Tick(object sender, EventArgs e)
		{
			foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
			{
				if (f == Main || !f.Visible || seen.Contains(f))
				{
					continue;
				}
				seen.Add(f);
				if (f.GetType().Name == "MessageBoxForm")
				{
					Messages.Add(Get<string>(f, "msgbox_text"));
					f.Close();
				}
				else if (Dialogs.Count > 0)
				{
					// run outside the tick, so that dialogs the handler opens are answered too
					Action<Form> handler = Dialogs.Dequeue();
					f.BeginInvoke(handler, f);
				}
				else
				{
					f.Close();
				}
			}
		}

		public static T Get<T>(object o, string strField)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(strField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null)
				{
					return (T) field.GetValue(o);
				}
			}
			throw new MissingFieldException(o.GetType().Name, strField);
		}

		public static object Call(object o, string strMethod, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == strMethod && m.GetParameters().Length == args.Length)
					{
						return m.Invoke(o, args);
					}
				}
			}
			throw new MissingMethodException(o.GetType().Name, strMethod);
		}

		public static void Click(Form f, string strButton)
		{
			Get<Button>(f, strButton).PerformClick();
		}

		// Sets a box of the main window as typing would.
		public void Type(string strControl, string strText)
		{
			Get<Control>(Main, strControl).Text = strText;
		}

		public void Click(string strButton)
		{
			Click(Main, strButton);
		}

		public void Toolbar(int nButton)
		{
			ToolBar bar = Get<ToolBar>(Main, "toolBar1");
			Call(Main, "toolBar1_ButtonClick", bar, new ToolBarButtonClickEventArgs(bar.Buttons[nButton]));
		}

		// Double-clicks the row of the main list whose first cell is strText.
		public void Activate(string strText)
		{
			ListView list = Get<ListView>(Main, "list");
			list.SelectedItems.Clear();
			foreach (ListViewItem item in list.Items)
			{
				item.Selected = item.Text == strText;
			}
			Call(list, "OnItemActivate", EventArgs.Empty);
		}

		// The rows of a list, each as its cells joined by '|'.
		public static List<string> Rows(ListView list)
		{
			List<string> rows = new List<string>();
			foreach (ListViewItem item in list.Items)
			{
				List<string> cells = new List<string>();
				foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
				{
					cells.Add(sub.Text);
				}
				rows.Add(string.Join("|", cells.ToArray()));
			}
			return rows;
		}

		public List<string> Rows()
		{
			return Rows(Get<ListView>(Main, "list"));
		}

		// The first value of a query, run on the program's own connection.
		public object Scalar(string strSql)
		{
			Main.cmd.CommandText = strSql;
			Main.cmd.Parameters.Clear();
			return Main.cmd.ExecuteScalar();
		}
	}
}
