using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Ralrozo.Tests
{
	/// <summary>Reaches the forms' own controls and handlers, and answers their modal dialogs.</summary>
	static class Ui
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		static readonly List<Timer> Timers = new List<Timer>();

		static Ui()
		{
			WindowsFormsSynchronizationContext.AutoInstall = false;
		}

		public static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, Any).GetValue(o);

		public static object Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, Any).Invoke(o, args);

		/// <summary>Runs an event handler of the form as the control would.</summary>
		public static void Raise(object o, string handler, object sender = null) => Call(o, handler, sender, EventArgs.Empty);

		/// <summary>Answers the next dialog of the named type that opens on this thread.</summary>
		public static void Answer(string typeName, Action<Form> answer)
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
				if (form == null)
					return;
				timer.Stop();
				Timers.Remove(timer);
				answer(form);
			};
			Timers.Add(timer);
			timer.Start();
		}

		/// <summary>Answers the next message box with the given result and keeps its text.</summary>
		public static void AnswerMessageBox(DialogResult result, List<string> texts) => Answer("MessageBoxForm", box =>
		{
			texts.Add(Get<string>(box, "msgbox_text"));
			box.DialogResult = result;
		});

		public static void StopAnswering()
		{
			foreach (Timer timer in Timers)
				timer.Dispose();
			Timers.Clear();
		}

		public static void Pump(Func<bool> until, int seconds = 20)
		{
			for (DateTime end = DateTime.Now.AddSeconds(seconds); !until() && DateTime.Now < end; )
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}
	}
}
