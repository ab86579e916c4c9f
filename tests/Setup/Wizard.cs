using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using NASSetupDelegate;

namespace Security.Tests.Setup
{
    /// <summary>Drives the setup wizard in the test process as a user would. SetupFlow keeps one instance of each
    /// page in static fields, so there is one wizard (and one install folder) for all tests; each test starts it
    /// again with Start. Application.Exit would close and dispose every page: each page cancels that close and
    /// counts it instead, as "the wizard asked to exit". Message boxes are answered by a timer, which runs inside
    /// their modal loop, and their texts collected.</summary>
    internal static class Wizard
    {
        public static readonly string InstallPath =
            Path.Combine(Path.GetDirectoryName(typeof(Wizard).Assembly.Location), "SetupInstall");
        public static int ExitRequests;
        public static readonly List<string> Messages = new List<string>();
        public static DialogResult Answer = DialogResult.OK;

        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private static bool Initialized;

        static Wizard()
        {
            // Timers and message boxes belong to the thread that made them: every step runs on this one.
            Thread ui = new Thread(delegate() { foreach (Action step in Work.GetConsumingEnumerable()) step(); });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        /// <summary>Runs a test's steps on the wizard's thread and passes on what they threw.</summary>
        public static void Run(Action test)
        {
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Work.Add(delegate
            {
                try { Initialize(); Messages.Clear(); test(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            if (!done.WaitOne(TimeSpan.FromMinutes(2))) throw new TimeoutException("wizard test");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void Initialize()
        {
            if (Initialized) return;
            Initialized = true;
            Directory.CreateDirectory(Path.Combine(InstallPath, "Config"));
            Directory.CreateDirectory(Path.Combine(InstallPath, "Database"));
            // Read by ServiceInstaller's constructor, which runs with SetupFlow's static fields.
            Program.strNASInstallPath = InstallPath;
            foreach (Form page in Pages())
                page.FormClosing += delegate(object sender, FormClosingEventArgs e)
                {
                    if (e.CloseReason == CloseReason.ApplicationExitCall) { ExitRequests++; e.Cancel = true; }
                };
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate { AnswerMessageBoxes(); };
            timer.Start();
        }

        /// <summary>Shows the first page again in the given mode, with every page hidden and nothing recorded.</summary>
        public static InstallDatabase Start(Program.ENInstaltionModes mode)
        {
            Program.lintInstallationMode = (int)mode;
            Program.bIsCancelSetup = true;
            ExitRequests = 0;
            Answer = DialogResult.OK;
            foreach (Form page in Pages())
                page.Hide();
            SetupFlow.CURRENT_SETUP_STAGE = 0;
            SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Start);
            // The page's Load sets this stage, but Load runs only the first time it is shown.
            SetupFlow.CURRENT_SETUP_STAGE = (int)SetupFlow.SetupScreens.InstallDatabase;
            return SetupFlow.frmInstallDatabaseForm;
        }

        public static T Page<T>() where T : Form
        {
            foreach (Form page in Pages())
                if (page is T)
                    return (T)page;
            throw new ArgumentException(typeof(T).Name);
        }

        /// <summary>The one page on screen (the wizard shows one at a time).</summary>
        public static Form Visible()
        {
            Form shown = null;
            foreach (Form page in Pages())
                if (page.Visible)
                {
                    if (shown != null) throw new InvalidOperationException(shown.Name + " and " + page.Name + " are both visible");
                    shown = page;
                }
            return shown;
        }

        public static T Control<T>(Form page, string name) where T : Control
        {
            return (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(page);
        }

        public static void Type(Form page, string textBox, string text)
        {
            Control<TextBox>(page, textBox).Text = text;
        }

        /// <summary>Clicks a button of the page's navigation bar: "btnNext", "btnBack" or "btnCancel".</summary>
        public static void Click(Form page, string button)
        {
            Button target = (Button)typeof(Navigation).GetField(button).GetValue(Control<Navigation>(page, "navigation1"));
            if (!target.Enabled) throw new InvalidOperationException(page.Name + "." + button + " is disabled");
            target.PerformClick();
        }

        private static IEnumerable<Form> Pages()
        {
            foreach (FieldInfo field in typeof(SetupFlow).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(Form).IsAssignableFrom(field.FieldType))
                    yield return (Form)field.GetValue(null);
        }

        private static void AnswerMessageBoxes()
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                    form.DialogResult = Answer;
                }
        }
    }
}
