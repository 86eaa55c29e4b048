// Stand-ins for the maker's user-interface pieces that the console (ALTool) uses, which cannot be had:
// EllaVanLib.About / AboutForm (the about box), EllaVanLib.Updater (the update checker) and
// EllaVanLib.DirectoryObjectPicker (the Active Directory object picker dialog).
// They are plain stand-ins that let the code run: the about box shows the product, version and licence
// status; the update checker has no update source and finds no update; the object picker asks for the
// objects by name or LDAP path instead of browsing the directory.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace EllaVanLib
{
    public static class About
    {
        public static string title = string.Empty;
        public static string version = string.Empty;
        public static string productCode = string.Empty;
        public static Image iconImage;
        public static bool bShowUpdSettingsBtn;
        public static string status = string.Empty;
        public static LicenseHelper licenseHelper;

        public static AboutForm CurrentAboutForm { get; internal set; }

        public static void SetProductInfoByAssembly()
        {
            var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var attr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
            title = attr != null && !string.IsNullOrEmpty(attr.Title) ? attr.Title : asm.GetName().Name;
            version = asm.GetName().Version.ToString();
        }

        public static void SetProductTypeAndStatus(LicenseHelper lh)
        {
            status = lh.IsEval() ? string.Format("Evaluation version, {0} days left", lh.GetDaysLeft()) : "Licensed to " + lh.licenseName;
        }

        public static void SetCheckLicenseInfo(LicenseHelper lh)
        {
            licenseHelper = lh;
        }

        public static void SetUrlsDefault(string code)
        {
        }

        public static void SetTechSupportDefault()
        {
        }
    }

    public class AboutForm : Form
    {
        public Button btnChangeLicense = new Button { Text = "Change License", Enabled = false };

        public AboutForm()
        {
            Text = "About " + About.title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 160);
            var label = new Label { Left = 12, Top = 12, Width = 336, Height = 90, Text = About.title + "\r\nVersion " + About.version + "\r\n" + About.status };
            var ok = new Button { Text = "OK", Left = 273, Top = 120, DialogResult = DialogResult.OK };
            btnChangeLicense.SetBounds(12, 120, 120, 25);
            btnChangeLicense.Click += (s, e) => MessageBox.Show(this, About.licenseHelper == null ? About.status : "Licence code: " + About.licenseHelper.licenseCode, Text);
            Controls.AddRange(new Control[] { label, ok, btnChangeLicense });
            AcceptButton = ok;
            Load += (s, e) => About.CurrentAboutForm = this;
            FormClosed += (s, e) => About.CurrentAboutForm = null;
        }
    }

    public class Updater
    {
        public Updater(string title, string productCode, string version, string productName, bool silent, object owner)
        {
        }

        public Form LastUpdatesFoundDialog { get; private set; }

        public bool IsUpdateRunning { get; private set; }

        public bool IgnoreNeverRemind { get; set; }

        /// <summary>There is no update source: no update is ever found.</summary>
        public void StartUpdate(LicenseHelper lh, bool showNoUpdates)
        {
        }
    }
}

namespace EllaVanLib.DirectoryObjectPicker
{
    [Flags]
    public enum ObjectTypes
    {
        None = 0,
        Users = 1,
        Groups = 2,
        Computers = 4,
        BuiltInGroups = 8,
        WellKnownPrincipals = 16,
    }

    [Flags]
    public enum Locations
    {
        None = 0,
        JoinedDomain = 1,
    }

    public class DirectoryObject
    {
        public DirectoryObject(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; private set; }

        /// <summary>The LDAP path, or null when the object was given by name.</summary>
        public string Path { get; private set; }
    }

    public class DirectoryObjectPickerDialog
    {
        public ObjectTypes AllowedObjectTypes { get; set; }
        public Locations DefaultLocations { get; set; }
        public bool MultiSelect { get; set; }

        public DirectoryObject[] SelectedObjects { get; private set; }

        public DirectoryObject SelectedObject
        {
            get { return SelectedObjects == null ? null : SelectedObjects.FirstOrDefault(); }
        }

        /// <summary>Asks for the objects by name or LDAP path (LDAP://...), several separated by ';' when MultiSelect.</summary>
        public DialogResult ShowDialog()
        {
            SelectedObjects = new DirectoryObject[0];
            using (var form = new Form { Text = "Select " + AllowedObjectTypes, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(400, 80) })
            {
                var box = new TextBox { Left = 12, Top = 12, Width = 376 };
                var ok = new Button { Text = "OK", Left = 232, Top = 45, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", Left = 313, Top = 45, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                var result = form.ShowDialog();
                if (result != DialogResult.OK)
                    return DialogResult.Cancel;
                var names = box.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0);
                if (!MultiSelect)
                    names = names.Take(1);
                SelectedObjects = names.Select(x => x.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase)
                    ? new DirectoryObject(x.Substring(x.LastIndexOf('/') + 1).Split(',')[0].Split('=').Last(), x)
                    : new DirectoryObject(x, null)).ToArray();
                return result;
            }
        }
    }
}
