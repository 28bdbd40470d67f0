// Stand-in for Office's start and for regasm, which this machine lacks. "regasm [/u] ADDIN.dll"
// calls the add-in's [ComRegisterFunction] (with /u its [ComUnregisterFunction]) method.
// "Word|PowerPoint [FILE...] [--press ribbon|commandbar]" loads the add-ins registered for that
// application, opens the files, shows the add-ins' controls, presses a button when asked and
// lists the documents still open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Microsoft.Win32;

namespace OfficeHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: OfficeHost.exe regasm [/u] ADDIN.dll | Word|PowerPoint [FILE...] [--press ribbon|commandbar]");
                return 2;
            }
            if (args[0] == "regasm")
                return Regasm(args[1] == "/u", args[args.Length - 1]);

            var kind = (ADXOfficeHostApp)Enum.Parse(typeof(ADXOfficeHostApp), "oha" + args[0], true);
            HostApplication application = kind == ADXOfficeHostApp.ohaWord ? new WordApplication() : (HostApplication)new PowerPointApplication();
            var modules = Load(kind, application);
            string press = null;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--press")
                    press = args[++i];
                else if (System.IO.File.Exists(args[i]))
                    application.Open(args[i]);
                else
                    Console.WriteLine("not found: " + args[i]);
            }
            var components = modules.SelectMany(module => module.GetContainer().Components.OfType<ADXComponent>()).ToList();
            foreach (var control in components.Where(c => c is ADXRibbonTab || c is ADXCommandBar))
                Print(control, "");
            if (press == "ribbon")
                components.OfType<ADXRibbonButton>().ToList().ForEach(button => button.Press());
            if (press == "commandbar")
                components.OfType<ADXCommandBarButton>().ToList().ForEach(button => button.Press());
            Console.WriteLine("open: " + (application.Documents.Count == 0 ? "(none)" : string.Join(", ", application.Documents.Select(d => d.FullName))));
            return 0;
        }

        // Creates each add-in registered for the application by its ProgId, and connects it.
        static List<ADXAddinModule> Load(ADXOfficeHostApp kind, object application)
        {
            var modules = new List<ADXAddinModule>();
            foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
                using (var addins = root.OpenSubKey(ADXAddinModule.AddinsKey(kind)))
                    foreach (var progId in addins?.GetSubKeyNames() ?? new string[0])
                        using (var record = addins.OpenSubKey(progId))
                        {
                            // Office creates an add-in through COM from its ProgId and honours the
                            // key's LoadBehavior value; this stub ignores LoadBehavior and loads
                            // the assembly and class named by CodeBase and Class directly.
                            var assembly = Assembly.LoadFrom((string)record.GetValue("CodeBase"));
                            var module = (ADXAddinModule)assembly.CreateInstance((string)record.GetValue("Class"));
                            module.Connect(application);
                            modules.Add(module);
                            Console.WriteLine("loaded add-in " + progId);
                        }
            return modules;
        }

        static int Regasm(bool unregister, string path)
        {
            var attribute = unregister ? typeof(ComUnregisterFunctionAttribute) : typeof(ComRegisterFunctionAttribute);
            // Unlike regasm, which first registers the assembly's COM-visible classes, this only
            // calls the marked register or unregister methods, passing each their declaring type.
            foreach (var type in Assembly.LoadFrom(path).GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(m => m.IsDefined(attribute)))
                {
                    method.Invoke(null, new object[] { type });
                    Console.WriteLine((unregister ? "unregistered " : "registered ") + type.FullName);
                }
            return 0;
        }

        static void Print(ADXComponent control, string indent)
        {
            var line = indent + control.GetType().Name.Substring(3) + " \"" + (control.Caption ?? (control as ADXCommandBar)?.CommandBarName) + "\"";
            if (control is ADXRibbonButton button)
                line += " image " + button.ImageList?.Images.Keys[button.Image];
            if (control is ADXCommandBarPopup popup)
                line += popup.Visible ? " visible" : " hidden";
            Console.WriteLine(line);
            foreach (var child in control.Controls)
                Print(child, indent + "  ");
        }
    }
}
