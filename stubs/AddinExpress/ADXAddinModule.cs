// Stand-in for Add-in Express (AddinExpress.MSO), which this machine lacks: only the members the
// two add-ins call, plus what the Office host stand-in needs to connect a module, press its
// buttons and register it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    [Flags] public enum ADXOfficeHostApp { ohaWord = 1, ohaPowerPoint = 4 }
    [Flags] public enum ADXRibbons { msrWordDocument = 1, msrPowerPointPresentation = 2 }
    public enum ADXRibbonXControlSize { Large = 1 }
    public enum ADXMsoBarPosition { msoBarMenuBar = 6 }
    public enum ADXOLItemTypeAction { None, olMailItem }

    public interface IRibbonControl { }
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXClick_EventHandler(object sender);

    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; private set; }
        public event EventHandler AddinInitialize;
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public virtual IContainer GetContainer() => null;
        public virtual void UninstallControls() { }

        // What Office does when it loads a module: the host application is handed in, then
        // AddinInitialize is raised.
        public void Connect(object hostApplication)
        {
            HostApplication = hostApplication;
            CurrentInstance = this;
            AddinInitialize?.Invoke(this, EventArgs.Empty);
        }

        // The key under which an application's add-ins are recorded, one subkey a ProgId.
        public static string AddinsKey(ADXOfficeHostApp app) => @"Software\Microsoft\Office\" + app.ToString().Substring(3) + @"\Addins";

        public static void ADXRegister(Type t)
        {
            var module = (ADXAddinModule)Activator.CreateInstance(t);
            foreach (var key in Keys(module, t))
                using (var record = Root(module).CreateSubKey(key))
                {
                    // Only CodeBase and Class are written here, which is what this stub's host
                    // reads. Add-in Express instead registers the module as a COM add-in, with
                    // values such as LoadBehavior and FriendlyName under this key. Office reads no
                    // CodeBase or Class there.
                    record.SetValue("CodeBase", t.Assembly.Location);
                    record.SetValue("Class", t.FullName);
                }
        }

        public static void ADXUnregister(Type t)
        {
            var module = (ADXAddinModule)Activator.CreateInstance(t);
            module.UninstallControls();
            foreach (var key in Keys(module, t))
                Root(module).DeleteSubKeyTree(key, false);
        }

        static RegistryKey Root(ADXAddinModule module) => module.RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser;

        static IEnumerable<string> Keys(ADXAddinModule module, Type t) =>
            Enum.GetValues(typeof(ADXOfficeHostApp)).Cast<ADXOfficeHostApp>().Where(app => module.SupportedApps.HasFlag(app))
                .Select(app => AddinsKey(app) + "\\" + t.GetCustomAttribute<ProgIdAttribute>().Value);
    }

    // What the ribbon and command-bar components share: a caption and the controls they hold.
    public class ADXComponent : Component
    {
        public ADXComponent(IContainer container) { container.Add(this); }
        public string Caption { get; set; }
        public List<ADXComponent> Controls { get; } = new List<ADXComponent>();
        public Color ImageTransparentColor { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXRibbonComponent : ADXComponent
    {
        public ADXRibbonComponent(IContainer container) : base(container) { }
        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
    }

    public class ADXRibbonTab : ADXRibbonComponent { public ADXRibbonTab(IContainer container) : base(container) { } }

    public class ADXRibbonGroup : ADXRibbonComponent { public ADXRibbonGroup(IContainer container) : base(container) { } }

    public class ADXRibbonButton : ADXRibbonComponent, IRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;
        // The user's click, as the host stand-in passes it on.
        public void Press() => OnClick?.Invoke(this, this, false);
    }

    public class ADXCommandBar : ADXComponent
    {
        public ADXCommandBar(IContainer container) : base(container) { }
        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public ADXMsoBarPosition Position { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
    }

    public class ADXCommandBarPopup : ADXComponent
    {
        public ADXCommandBarPopup(IContainer container) : base(container) { }
        public int AfterID { get; set; }
        public bool BeginGroup { get; set; }
        public string ControlTag { get; set; }
        public ADXOLItemTypeAction OlItemTypeAction { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ADXCommandBarButton : ADXComponent
    {
        public ADXCommandBarButton(IContainer container) : base(container) { }
        public string ControlTag { get; set; }
        public event ADXClick_EventHandler Click;
        // The user's click, as the host stand-in passes it on.
        public void Press() => Click?.Invoke(this);
    }
}
