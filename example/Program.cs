// Example host: does the phone client's part for vellaTra and no more. It loads the stand-in
// PBX from a data file, hands BlfForm its session and central services, sets the profile,
// connects, and shows the window once connected. Each line read on standard input,
// "Member arg1 arg2 ...", calls that member of IBlfForm, or else of ICSAdmin, by name (late
// binding, as a COM host does) on the window's thread, and prints what it returns.
// "BlfClosing true|false" sets the host's answer to the BlfClosing event.
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using vellaTra;

namespace Host
{
    static class Program
    {
        static bool s_bCloseAllowed = true;

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Host.exe pbx.xml [profile 0..3]");
                return 2;
            }
            // Mono's X11 driver gives each window an input context of the X input method; with
            // the window's UI thread beside the host's, one thread then adds to Xlib's list of
            // event filters while the other reads it (a crash in XFilterEvent). Typing needs no
            // input method here, so none is used.
            Environment.SetEnvironmentVariable("MONO_WINFORMS_XIM_STYLE", "disabled");
            Stubs.PbxModel model = Stubs.PbxModel.Load(args[0]);
            // The host's own thread, with its message loop, as the phone client has.
            Control host = new Control();
            host.CreateControl();
            IntPtr handle = host.Handle;

            BlfForm blf = new BlfForm();
            CSAdmin admin = new CSAdmin();
            blf.Session = new AocDial.Session(model);
            blf.CentralServices = new AocCS.CaocCentralServices(model);
            blf.Profile = args.Length > 1 ? int.Parse(args[1]) : 3;
            blf.BlfClosing += delegate(ref bool bCloseAllowed)
            {
                bCloseAllowed = s_bCloseAllowed;
                Print("event BlfClosing " + bCloseAllowed);
            };
            blf.Connected += delegate(bool bSuccess)
            {
                Print("event Connected " + bSuccess);
                if (bSuccess)
                {
                    host.BeginInvoke(new MethodInvoker(delegate { blf.DisplayBlf(true); }));
                }
            };
            blf.CallTransferred += delegate(string caller, string called) { Print("event CallTransferred " + caller + " " + called); };
            blf.MakeConsultCall += delegate(string dest, string first, string last) { Print("event MakeConsultCall " + dest + " " + first + " " + last); };
            blf.FormActivated += delegate { Print("event FormActivated"); };

            Thread reader = new Thread(delegate()
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string cmd = line.Trim();
                    if (cmd.Length > 0)
                    {
                        host.Invoke(new MethodInvoker(delegate { Print(Call(blf, admin, cmd)); }));
                    }
                }
                host.BeginInvoke(new MethodInvoker(Application.ExitThread));
            });
            reader.IsBackground = true;
            reader.Start();
            blf.Connect();
            Application.Run();
            return 0;
        }

        static void Print(string text)
        {
            Console.WriteLine(text);
            Console.Out.Flush();
        }

        /// <summary>Calls the member that the line names, on IBlfForm or else ICSAdmin.</summary>
        static string Call(BlfForm blf, CSAdmin admin, string line)
        {
            string[] words = Words(line);
            string name = words[0];
            string[] args = new string[words.Length - 1];
            Array.Copy(words, 1, args, 0, args.Length);
            if (name == "BlfClosing" && args.Length == 1)
            {
                s_bCloseAllowed = bool.Parse(args[0]);
                return "BlfClosing answer " + s_bCloseAllowed;
            }
            try
            {
                object result;
                if (Invoke(typeof(IBlfForm), blf, name, args, out result) || Invoke(typeof(ICSAdmin), admin, name, args, out result))
                {
                    return Show(result);
                }
                return "no member " + name;
            }
            catch (TargetInvocationException e)
            {
                return "error " + e.InnerException.Message;
            }
            catch (Exception e)
            {
                return "error " + e.Message;
            }
        }

        /// <summary>Splits a line at spaces; "double quotes" keep spaces in one argument.</summary>
        static string[] Words(string line)
        {
            System.Collections.Generic.List<string> words = new System.Collections.Generic.List<string>();
            System.Text.StringBuilder word = null;
            bool bQuoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    bQuoted = !bQuoted;
                    word = word ?? new System.Text.StringBuilder();
                }
                else if (c == ' ' && !bQuoted)
                {
                    if (word != null)
                    {
                        words.Add(word.ToString());
                    }
                    word = null;
                }
                else
                {
                    word = (word ?? new System.Text.StringBuilder()).Append(c);
                }
            }
            if (word != null)
            {
                words.Add(word.ToString());
            }
            return words.ToArray();
        }

        static bool Invoke(Type type, object target, string name, string[] args, out object result)
        {
            result = null;
            PropertyInfo property = type.GetProperty(name);
            if (property != null)
            {
                if (args.Length == 0)
                {
                    result = property.GetValue(target, null);
                    return true;
                }
                property.SetValue(target, Convert(string.Join(" ", args), property.PropertyType), null);
                result = property.GetValue(target, null);
                return true;
            }
            foreach (MethodInfo method in type.GetMethods())
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name == name && (parameters.Length == args.Length || (parameters.Length == 1 && args.Length > 1)))
                {
                    object[] values = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // A single text argument takes the rest of the line.
                        string text = parameters.Length == 1 ? string.Join(" ", args) : args[i];
                        values[i] = Convert(text, parameters[i].ParameterType);
                    }
                    result = method.Invoke(target, values);
                    if (method.ReturnType == typeof(void))
                    {
                        result = "ok";
                    }
                    return true;
                }
            }
            return false;
        }

        static object Convert(string text, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return System.Convert.ChangeType(text, type);
        }

        static string Show(object result)
        {
            if (result == null)
            {
                return "null";
            }
            IUserControl user = result as IUserControl;
            if (user != null)
            {
                return user.LastName + "," + user.FirstName + " " + user.Edn;
            }
            return result.ToString();
        }
    }
}
