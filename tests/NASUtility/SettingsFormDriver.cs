using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using Security.Tests.NasService;
using Security.Tests.Database;

namespace Security.Tests.NASUtility
{
    /// <summary>
    /// An install folder as the setup leaves it (Config\MachineID.xml, Config\DBConfig.cfg naming a database made
    /// from out/Database/NASDatabase.sql) on the tests' own SQL Server stand-in, and the filer stand-in.
    /// </summary>
    public sealed class SettingsFixture : IDisposable
    {
        public readonly NASDatabaseFixture Server = new NASDatabaseFixture();
        public readonly FilerFixture Filer = new FilerFixture();
        public readonly string InstallFolder = Path.Combine(Path.GetTempPath(), "NASUtility-" + Guid.NewGuid().ToString("N"));
        public readonly string ConfigPath;

        public SettingsFixture()
        {
            ConfigPath = Install(InstallFolder, "NASSettings");
        }

        /// <summary>
        /// A database made from the script, and in the folder's Config the two files that name it, as the setup writes
        /// them; gives the path of DBConfig.cfg as the form builds it (the folder, then "\Config\DBConfig.cfg").
        /// </summary>
        public string Install(string folder, string database)
        {
            global::DatabaseConInfoSetup.BLBDBInfoConfig setup = new global::DatabaseConInfoSetup.BLBDBInfoConfig();
            setup.OpenConnection(Server.ConInfo("master"));
            setup.CreateDatabase(database);
            setup.CloseConnection();
            Server.RunScript(database, "NASDatabase.sql");
            global::DatabaseConInfoSetup.BLMDBConSQL info = Server.ConInfo(database);

            Guid machineID = Guid.NewGuid();
            Directory.CreateDirectory(Path.Combine(folder, "Config"));
            File.WriteAllText(Path.Combine(folder, "Config", "MachineID.xml"),
                "<Configuration>\n<MachineID>\n<Guid>{" + machineID + "}</Guid>\n</MachineID>\n</Configuration>\n");
            XmlDocument config = new XmlDocument();
            config.LoadXml("<MSSQL><ServerName>" + info.ServerName + "</ServerName><Database>" + database + "</Database><ConnectionType>enmSQL</ConnectionType><UserName>"
                + info.UserName + "</UserName><Password>" + SecurityElement.Escape(info.Password) + "</Password></MSSQL>");
            PELNETORijndaelProvider.EncryptFile(config, folder + "\\Config\\DBConfig.cfg", machineID);
            return folder + "\\Config\\DBConfig.cfg";
        }

        public void Dispose()
        {
            Filer.Dispose();
            Server.Dispose();
            Directory.Delete(InstallFolder, true);
        }
    }

    /// <summary>
    /// NASUtility's frmSettings opened in this process on the Xvfb display, pointed at an install folder's
    /// DBConfig.cfg; the message boxes it shows are recorded and closed.
    /// </summary>
    public sealed class SettingsFormDriver : IDisposable
    {
        public readonly global::NASUtility.frmSettings Form = new global::NASUtility.frmSettings();
        public readonly List<string> Messages = new List<string>();
        private readonly Timer mMessageCloser = new Timer();

        public SettingsFormDriver(string configPath, bool isSetup = false)
        {
            Form.mstrDBConfigFilePath = configPath;
            Form.IsSetup = isSetup;
            mMessageCloser.Interval = 50;
            mMessageCloser.Tick += CloseMessageBox;
            mMessageCloser.Start();
            Form.Show();
            Application.DoEvents();
        }

        /// <summary>Mono's message box draws its text itself and keeps it in this field.</summary>
        private void CloseMessageBox(object sender, EventArgs e)
        {
            foreach (Form open in Application.OpenForms)
            {
                FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text == null)
                    continue;
                Messages.Add((string)text.GetValue(open));
                open.Close();
                return;
            }
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true)[0];
        }

        public void Set(string textBox, string text)
        {
            Get<TextBox>(textBox).Text = text;
        }

        /// <summary>Brings the button's tab to the front (a hidden button cannot be clicked) and clicks it.</summary>
        public void Click(string button)
        {
            Button target = Get<Button>(button);
            for (Control parent = target.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is TabPage)
                    ((TabControl)parent.Parent).SelectedTab = (TabPage)parent;
            }
            Application.DoEvents();
            target.PerformClick();
            Application.DoEvents();
        }

        /// <summary>Selects the filer with this IP address in the list; false if it is not listed.</summary>
        public bool SelectFiler(string ipAddress)
        {
            foreach (ListViewItem item in Get<ListView>("lstFilers").Items)
            {
                item.Selected = item.SubItems[1].Text == ipAddress;
                if (item.Selected)
                    return true;
            }
            return false;
        }

        public string LastMessage
        {
            get { return Messages.Count == 0 ? null : Messages[Messages.Count - 1]; }
        }

        public void Dispose()
        {
            mMessageCloser.Stop();
            Form.Close();
            Form.Dispose();
            Application.DoEvents();
        }
    }
}
