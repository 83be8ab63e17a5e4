using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DialogStore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One UI thread for all tests, with a shown Form as the host's window, and a way to work a
    /// dialog as a user does: each step acts on the newest open window, one step per timer tick,
    /// while the code under test waits in its dialog.
    /// </summary>
    static class UI
    {
        static Form host;
        static IntPtr hwnd;

        public static IntPtr Hwnd
        {
            get { Start(); return hwnd; }
        }

        static void Start()
        {
            lock (typeof(UI))
            {
                if (host != null)
                {
                    return;
                }
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(() =>
                {
                    Form window = new Form { Text = "Host" };
                    window.Show();
                    hwnd = window.Handle;
                    new WindowHandleStack().Init(() => hwnd, top_most => { }, top_most => { });
                    host = window;
                    ready.Set();
                    Application.Run(window);
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
        }

        public static T Run<T>(Func<T> job)
        {
            T result = default(T);
            Exception failure = null;
            Start();
            host.Invoke((MethodInvoker)delegate
            {
                try { result = job(); }
                catch (Exception e) { failure = e; }
            });
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
            return result;
        }

        public static void Run(Action job)
        {
            Run(() => { job(); return 0; });
        }

        public static Form Newest()
        {
            return Application.OpenForms[Application.OpenForms.Count - 1];
        }

        /// <summary>
        /// Runs show, which opens a dialog, and works it with the steps. A step that fails, or a
        /// dialog left open after the last step, closes the open windows and fails the test.
        /// </summary>
        public static T Drive<T>(Func<T> show, params Action<Form>[] steps)
        {
            return Run(() =>
            {
                int next = 0, idle = 0;
                bool posted = false;
                Exception failure = null;
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 30 };
                // Mono holds a timer back while its Tick runs, so a step that opens a message
                // runs from the message queue instead, and the timer goes on ticking meanwhile.
                timer.Tick += delegate
                {
                    Form form = Newest();
                    if (posted)
                    {
                        return;
                    }
                    if (failure == null && next < steps.Length)
                    {
                        Action<Form> step = steps[next++];
                        posted = true;
                        host.BeginInvoke((MethodInvoker)delegate
                        {
                            posted = false;
                            try { step(Newest()); }
                            catch (Exception e) { failure = e; }
                        });
                    }
                    else if (form != host && ++idle > 100)
                    {
                        failure = failure ?? new Exception("A window stayed open: " + form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                T result = show();
                timer.Dispose();
                if (failure != null)
                {
                    ExceptionDispatchInfo.Capture(failure).Throw();
                }
                Assert.Equal(steps.Length, next);
                return result;
            });
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        public static Action<Form> Fill(string name, string text)
        {
            return form => Find<TextBox>(form, name).Text = text;
        }

        public static Action<Form> Select(string name, int index)
        {
            return form => Find<ListBox>(form, name).SelectedIndex = index;
        }

        public static Action<Form> Click(string text)
        {
            return form => Button(form, text).PerformClick();
        }

        static Button Button(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                Button found = control.Text == text ? control as Button : Button(control, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The dialog has shown a message; the user dismisses it.
        /// </summary>
        public static void Message(Form form)
        {
            Assert.Equal("MessageBoxForm", form.GetType().Name);
            Button(form, "OK").PerformClick();
        }

        /// <summary>
        /// Answers a file dialog with a full path, as a user types it.
        /// </summary>
        public static Action<Form> ChooseFile(string path)
        {
            return form =>
            {
                foreach (Control control in form.Controls)
                {
                    ComboBox box = control as ComboBox;
                    if (box != null && box.GetType() == typeof(ComboBox) && box.DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        box.Text = path;
                    }
                }
                Button(form, "Save").PerformClick();
            };
        }
    }
}
