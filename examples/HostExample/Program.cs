// Host example: does the part of the host program, and no more. It creates the plug-in
// (OBBEBEX.ObbebexCom), initialises it with a data folder, starts its scheduler, makes each pane
// in a window of its own and calls the pane members named on the command line, printing every
// message that GetNextMessage hands over. The windows run only on Windows.
//
//   HostExample <data folder> <product key> [command ...]
//   commands: import <route file> | export <route file> <route xml file> <file type>
//             | autoroute <from port> <to port> | drop <csv of files> | ports
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using OBBEBEX;

static class Program
{
    // The message id the plug-in posts to the host window when a message is queued (WM_APP + 1).
    const uint MessageId = 0x8001;

    static ObbebexCom plugin;

    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: HostExample <data folder> <product key> [import FILE | export FILE XMLFILE TYPE | autoroute FROM TO | drop CSV | ports] ...");
            return 1;
        }
        string dataFolder = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(dataFolder);

        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        Window host = MakeWindow("Host", 320, 120);
        IntPtr hostHandle = new WindowInteropHelper(host).Handle;
        // The plug-in posts MessageId to the host window; the host then pulls the text.
        HwndSource.FromHwnd(hostHandle).AddHook(OnHostMessage);

        plugin = new ObbebexCom();
        plugin.Initialise(hostHandle, MessageId, args[1], @"HKEY_CURRENT_USER\Software\HostExample\",
            "1.0", DateTime.UtcNow.Date, dataFolder, "Host example");
        plugin.StartScheduler();

        IPlanningPaneCom planning = plugin.MakePlanningPane(PaneParent("Planning"), 0, 0, 800, 600, MessageId);
        IObbebexPaneCom settings = plugin.MakeOBBEBEXPane(PaneParent("OBBEBEX"), 0, 0, 800, 600, MessageId, 0);
        settings.Initialise();
        plugin.MakeOtherInformationPane(PaneParent("Other information"), 0, 0, 800, 600, MessageId);
        plugin.MakeChartsPane(PaneParent("Charts"), 0, 0, 800, 600, MessageId);

        RunCommands(args, planning);
        PrintMessages();
        app.MainWindow = host;
        return app.Run();
    }

    static Window MakeWindow(string title, int width, int height)
    {
        var window = new Window { Title = title, Width = width, Height = height };
        window.Show();
        return window;
    }

    static IntPtr PaneParent(string title)
    {
        return new WindowInteropHelper(MakeWindow(title, 820, 640)).Handle;
    }

    static void RunCommands(string[] args, IPlanningPaneCom planning)
    {
        for (int i = 2; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "import":
                    planning.ImportRoute(Path.GetFullPath(args[++i]), 0);
                    break;
                case "export":
                    string file = args[++i];
                    string xml = File.ReadAllText(args[++i]);
                    planning.ExportRoute(Path.GetFullPath(file), xml, args[++i]);
                    break;
                case "autoroute":
                    string from = args[++i];
                    planning.GenerateAutoRoute(from, args[++i]);
                    break;
                case "drop":
                    plugin.OnDropFiles(args[++i]);
                    break;
                case "ports":
                    Console.WriteLine(((IAutoRoutingCom)planning).GetPorts());
                    break;
                default:
                    Console.Error.WriteLine("unknown command: " + args[i]);
                    break;
            }
            PrintMessages();
        }
    }

    static IntPtr OnHostMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if ((uint)msg == MessageId)
        {
            PrintMessages();
            handled = true;
        }
        return IntPtr.Zero;
    }

    static void PrintMessages()
    {
        for (string text = plugin.GetNextMessage(); !string.IsNullOrEmpty(text); text = plugin.GetNextMessage())
        {
            Console.WriteLine(text);
        }
    }
}
