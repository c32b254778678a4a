using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norsavo.RapidSitemaps.Tests
{
	/// <summary>
	/// Runs each test on one UI thread and answers, in order, the modal dialogs that the program
	/// opens, as a user would. A dialog that no answer expects is closed after a while and fails
	/// the test, so nothing hangs.
	/// </summary>
	static class Ui
	{
		static Thread c_thread;
		static Queue c_work = Queue.Synchronized(new Queue());
		static AutoResetEvent c_signal = new AutoResetEvent(false);
		static ArrayList c_answers = new ArrayList();
		static System.Windows.Forms.Timer c_timer;
		static string c_failure;
		static int c_idleticks;
		static ArrayList c_busy = new ArrayList();

		public static void Run(Action test)
		{
			if (c_thread == null)
			{
				c_thread = new Thread(Loop);
				c_thread.SetApartmentState(ApartmentState.STA);
				c_thread.IsBackground = true;
				c_thread.Start();
			}
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			c_work.Enqueue(new ThreadStart(delegate
			{
				c_answers.Clear();
				c_failure = null;
				try
				{
					test();
					if (c_failure == null && c_answers.Count > 0)
						c_failure = "never shown: " + ((object[])c_answers[0])[0];
				}
				catch (Exception e)
				{
					error = e is TargetInvocationException ? e.InnerException : e;
				}
				// The filters are the program's own static state: each test starts with none.
				Set(MainForm.Filters, "c_filters", new ArrayList());
				foreach (Form form in Forms())
				{
					if (form is MainForm)
					{
						Set(form, "c_justsaved", true);
						form.Dispose();
					}
					else if (form.Visible)
						form.Close();
				}
				// Mono keeps the form that a dialog was shown over as its owner. A dialog finalized
				// at exit, after the fonts, lets go of its owner and owned forms and lays them out,
				// which crashes the runner: the program's two lasting dialogs let go of theirs here.
				foreach (Form lasting in new Form[] { MainForm.Options, MainForm.Filters })
				{
					lasting.Owner = null;
					foreach (Form owned in lasting.OwnedForms)
						owned.Owner = null;
				}
				done.Set();
			}));
			c_signal.Set();
			done.WaitOne();
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			Assert.Null(c_failure);
		}

		static void Loop()
		{
			c_timer = new System.Windows.Forms.Timer();
			c_timer.Interval = 50;
			c_timer.Tick += new EventHandler(Tick);
			c_timer.Start();
			while (true)
			{
				c_signal.WaitOne();
				while (c_work.Count > 0)
					((ThreadStart)c_work.Dequeue())();
			}
		}

		static ArrayList Forms()
		{
			ArrayList forms = new ArrayList();
			foreach (Form form in Application.OpenForms)
				forms.Add(form);
			return forms;
		}

		static void Tick(object sender, EventArgs e)
		{
			foreach (Form form in Forms())
			{
				if (!form.Visible)
					continue;
				if (c_answers.Count > 0 && form.GetType().Name == (string)((object[])c_answers[0])[0])
				{
					Delegate answer = (Delegate)((object[])c_answers[0])[1];
					c_answers.RemoveAt(0);
					c_idleticks = 0;
					// Posted, not run in the tick, so that the timer ticks again in the modal
					// loops that the answer opens.
					Form target = form;
					form.BeginInvoke(new MethodInvoker(delegate
					{
						c_busy.Add(target);
						try
						{
							answer.DynamicInvoke(target);
						}
						catch (Exception ex)
						{
							c_failure = c_failure ?? (ex.InnerException ?? ex).ToString();
							c_answers.Clear();
							target.DialogResult = DialogResult.Cancel;
						}
						c_busy.Remove(target);
					}));
					return;
				}
			}
			// A modal dialog that no answer takes is closed after about 20 seconds.
			foreach (Form form in Forms())
			{
				if (form.Visible && form.Modal && !c_busy.Contains(form) && ++c_idleticks > 400)
				{
					c_failure = c_failure ?? "unexpected dialog: " + form.GetType().Name + " " + Message(form);
					c_idleticks = 0;
					form.DialogResult = DialogResult.Cancel;
					return;
				}
			}
		}

		/// <summary>
		/// Answers the next dialog of type T.
		/// </summary>
		public static void On<T>(Action<T> answer) where T : Form
		{
			c_answers.Add(new object[] { typeof(T).Name, answer });
		}

		/// <summary>
		/// Answers the next message box, after checking its text.
		/// </summary>
		public static void OnMessage(string contains, DialogResult result)
		{
			c_answers.Add(new object[] { "MessageBoxForm", new Action<Form>(delegate(Form box)
			{
				Assert.Contains(contains, Message(box));
				box.DialogResult = result;
			}) });
		}

		/// <summary>
		/// Answers the next file dialog by typing a path into it and pressing Open or Save.
		/// </summary>
		public static void OnFile(string path)
		{
			c_answers.Add(new object[] { "DialogForm", new Action<Form>(delegate(Form dialog)
			{
				Button accept = null;
				foreach (Control control in dialog.Controls)
				{
					if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown && !(control.GetType().Name == "DirComboBox"))
						control.Text = path;
					if (control is Button && (control.Text == "Open" || control.Text == "Save"))
						accept = (Button)control;
				}
				if (accept != null)
					accept.PerformClick();
				else
					dialog.DialogResult = DialogResult.OK;
			}) });
		}

		public static string Message(Form box)
		{
			FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return text == null ? box.Text : (string)text.GetValue(box);
		}

		/// <summary>
		/// Runs a private handler or method as the program runs it.
		/// </summary>
		public static object Call(object target, string method, params object[] args)
		{
			Type type = target as Type ?? target.GetType();
			MethodInfo info = null;
			foreach (MethodInfo m in type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
				if (m.Name == method && m.GetParameters().Length == args.Length)
					info = m;
			try
			{
				return info.Invoke(target is Type ? null : target, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				return null;
			}
		}

		/// <summary>
		/// A handler as a click runs it: sender and empty event arguments.
		/// </summary>
		public static void Click(object target, string handler)
		{
			Call(target, handler, target, EventArgs.Empty);
		}

		public static T Get<T>(object target, string field)
		{
			Type type = target.GetType();
			while (type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static) == null)
				type = type.BaseType;
			return (T)type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(target);
		}

		public static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(target, value);
		}

		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "rsm-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// A started main window, as Main creates it.
		/// </summary>
		public static MainForm Main(string path)
		{
			MainForm main = new MainForm(path);
			main.Show();
			return main;
		}

		/// <summary>
		/// File > New Sitemap for an address, through NewSiteDialog.
		/// </summary>
		public static void NewSite(MainForm main, string address)
		{
			On<NewSiteDialog>(delegate(NewSiteDialog dialog)
			{
				Get<ComboBox>(dialog, "txtUrl").Text = address;
				Get<Button>(dialog, "btnOK").PerformClick();
			});
			Click(main, "mnuFileNew_Click");
		}
	}
}
