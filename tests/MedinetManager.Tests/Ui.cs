using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MedinetManager;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MedinetManager.Tests
{
    /// <summary>
    /// Drives the program's forms as a user would: each test runs on its own UI thread, and the
    /// modal boxes that a click opens are answered in turn.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Runs the test in a new empty current directory, with no backup settings saved.
        /// </summary>
        public static void Run(Action<string> test)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            ClinNetSetting.BackupSetting.Instance.Reset();
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    test(dir);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Dispose();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // An assertion failure can't cross out of WithSetting's domain; its text can.
                throw new Exception(error.ToString());
            }
        }

        /// <summary>
        /// Starts the stand-in SQL Server on the configured port, unless it is running already.
        /// </summary>
        public static void StartServer()
        {
            try
            {
                SqlServerStub.Program.Start(14330, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
        }

        /// <summary>
        /// Opens the dialog as the program does, and lets it load.
        /// </summary>
        public static frmBackup Open()
        {
            frmBackup form = new frmBackup();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs the action in a new application domain whose configuration file has the
        /// appSetting set to the value, as if the program were started with it.
        /// </summary>
        public static void WithSetting(string key, string value, CrossAppDomainDelegate action)
        {
            XDocument config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            config.Descendants("add").First(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            config.Save(file);
            AppDomain domain = AppDomain.CreateDomain(key, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
            try
            {
                domain.DoCallBack(action);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Calls the form's handler, as for a click on a control the user can't reach here.
        /// </summary>
        public static void Call(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        public static T Get<T>(object form, string field)
        {
            return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Does the action, answering each box it opens with the next answer, and returns the
        /// boxes' messages (a dialog's title where it is no message box).
        /// </summary>
        public static List<string> Answering(Action action, params Action<Form>[] answers)
        {
            List<string> seen = new List<string>();
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            HashSet<Form> answered = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Assembly == typeof(Form).Assembly);
                if (box == null || answered.Contains(box))
                {
                    return;
                }
                answered.Add(box);
                FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(text != null ? (string)text.GetValue(box) : box.Text);
                if (queue.Count == 0)
                {
                    // Closed here and reported below: thrown from the timer, it would leave the box open.
                    box.Close();
                    return;
                }
                queue.Dequeue()(box);
            };
            timer.Start();
            try
            {
                action();
                Application.DoEvents();
            }
            finally
            {
                timer.Dispose();
            }
            if (seen.Count > answers.Length)
            {
                throw new InvalidOperationException("Unexpected box: " + seen.Last());
            }
            return seen;
        }

        /// <summary>
        /// Clicks the box's button of that text.
        /// </summary>
        public static Action<Form> Press(string button)
        {
            return box => All(box).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        }

        /// <summary>
        /// Picks the folder in a folder browser, down the tree from My Computer, and clicks OK.
        /// </summary>
        public static Action<Form> PickFolder(string path)
        {
            return box =>
            {
                TreeView tree = All(box).OfType<TreeView>().First();
                tree.Nodes[0].Expand();
                TreeNode node = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "My Computer");
                node.Expand();
                node = node.Nodes[0];
                foreach (string part in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    node.Expand();
                    node = node.Nodes.Cast<TreeNode>().First(n => n.Text == part);
                }
                tree.SelectedNode = node;
                Press("OK")(box);
            };
        }

        /// <summary>
        /// Types the names into a file dialog's file name box, and clicks Open.
        /// </summary>
        public static Action<Form> TypeFiles(string names)
        {
            return box =>
            {
                All(box).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = names;
                Press("Open")(box);
            };
        }

        public static void Click(frmBackup form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in All(child))
                {
                    yield return grandchild;
                }
            }
        }
    }
}
