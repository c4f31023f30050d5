// Stand-in for CefSharp and CefSharp.WinForms (Windows-only, not served): only the members the
// report viewer calls. ChromiumWebBrowser is a plain control that shows, and writes to standard
// output, one line for each thing it is given; it takes the page's part by reading lines
// "jsBinding.<method>(<JSON values>)" from standard input and calling that method.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp
{
    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public object Result { get; set; }
    }

    public class JavascriptObjectRepository
    {
        static readonly Dictionary<string, object> objects = new Dictionary<string, object>();
        static Thread page;

        public void Register(string name, object objectToBind)
        {
            lock (objects) objects[name] = objectToBind;
        }

        // Starts, once, the thread that plays the page: each line read from standard input calls a bound method.
        internal static void StartPage()
        {
            lock (objects)
            {
                if (page != null) return;
                page = new Thread(ReadPage) { IsBackground = true };
                page.Start();
            }
        }

        static void ReadPage()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try
                {
                    Call(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
                }
            }
        }

        static void Call(string line)
        {
            Match call = Regex.Match(line, @"^(\w+)\.(\w+)\((.*)\);?$");
            if (!call.Success) throw new FormatException("not a call: " + line);
            object target;
            lock (objects) target = objects[call.Groups[1].Value];
            JArray values = JArray.Parse("[" + call.Groups[3].Value + "]");
            MethodInfo method = target.GetType().GetMethods().First(m => m.Name == call.Groups[2].Value && m.GetParameters().Length == values.Count);
            method.Invoke(target, method.GetParameters().Select((p, i) => values[i].ToObject(p.ParameterType)).ToArray());
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Label
    {
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public ChromiumWebBrowser(string address)
        {
            UseMnemonic = false;
            Load(address);
        }

        public void Load(string address) => Show("load: " + address);

        public void Back() => Show("back");

        public void Reload() => Show("reload");

        public void ShowDevTools() => Show("devtools");

        public void ExecuteScriptAsync(string script) => Show("script: " + script);

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            Show("script: " + script);
            return Task.FromResult(new JavascriptResponse { Success = true });
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            JavascriptObjectRepository.StartPage();
        }

        void Show(string line)
        {
            Console.WriteLine(line);
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)(() => Text += line + Environment.NewLine));
            else
                Text += line + Environment.NewLine;
        }
    }
}
