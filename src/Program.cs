/*
 * Starts the editor, or passes the command-line arguments to an instance that is already running.
 * Reuse is considered only when arguments were given and more than one process has this
 * executable's name. The settings, a two-argument start in compare mode 1 or 2, or a particular
 * argument prefix can each rule reuse out. If another instance's window handle is found, the
 * arguments are sent to it and this process ends. Otherwise a MainForm runs here, receiving null
 * when there were no arguments.
 */
namespace XmlEditor {
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    static class Program {
        [STAThread]
        static void Main(string[] args) {
            IntPtr targetWindow = IntPtr.Zero;
            string[] startArgs = null;
            if ((args.Length > 0)) {
                startArgs = args;
            }
            if ((startArgs != null)) {
                string exePath = Assembly.GetEntryAssembly().Location;
                string processName = System.IO.Path.GetFileNameWithoutExtension(exePath);
                Process[] processes = Process.GetProcessesByName(processName);
                // The list includes this process, so a count above one means another copy exists.
                if ((processes.Count() > 1)) {
                    bool reuseInstance = true;
                    AppSettings settings = null;
                    // Any failure while loading the settings is swallowed; reuseInstance then
                    // keeps its default of true.
                    try {
                        settings = new AppSettings();
                        settings.TryLoadStartupSettings();
                    } catch  {
                        settings = null;
                    }
                    if ((settings != null)) {
                        reuseInstance = settings.InstanceReuse;
                        // With exactly two arguments and CompareModeStartUp set to 1 or 2, a new
                        // instance is started even when reuse is enabled.
                        if ((reuseInstance && (startArgs.Length == 2))) {
                            if (((settings.CompareModeStartUp == 2)
                                        || (settings.CompareModeStartUp == 1))) {
                                reuseInstance = false;
                            }
                        }
                    }
                    // Any argument that starts with this prefix forces a new instance, whatever
                    // the settings say.
                    foreach (string arg in args) {
                        if (arg.StartsWith(UiHelper.Decode(new byte[] {207, 147, 131, 146, 137, 144, 148, 221}, 224), StringComparison.Ordinal)) {
                            reuseInstance = false;
                        }
                    }
                    if (reuseInstance) {
                        Process runningInstance = null;
                        int currentId = System.Diagnostics.Process.GetCurrentProcess().Id;
                        foreach (Process process in processes) {
                            // Picks the first other process whose main window title does not
                            // contain TableConstants.SixthDecodedText.
                            if (((process.Id != currentId)
                                        && (process.MainWindowTitle.Contains(TableConstants.SixthDecodedText) == false))) {
                                runningInstance = process;
                                break;
                            }
                        }
                        if ((runningInstance != null)) {
                            targetWindow = runningInstance.MainWindowHandle;
                            // MainWindowHandle is zero when the process has no main window that it
                            // can report. UiHelper.FindMainWindowHandle is the fallback lookup by
                            // process id.
                            if ((targetWindow == IntPtr.Zero)) {
                                targetWindow = UiHelper.FindMainWindowHandle(runningInstance.Id);
                            }
                        }
                    }
                }
            }
            // If no handle was found, even after reuse was chosen, this process runs its own
            // MainForm.
            if ((targetWindow != IntPtr.Zero)) {
                UiHelper.SendArguments(targetWindow, startArgs);
            } else {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm(startArgs));
            }
        }
    }
}
