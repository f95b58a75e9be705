/*
 * Runs the invoice service as a separate dotnet process for one test, on its own loopback port and
 * data folder. The constructor blocks until the service accepts connections, then points Settings
 * at that URL. It also resets the session, workspace and mapping choices, so every test starts
 * signed out, skipping one top row and uploading one invoice at a time. Dispose stops the process.
 */
using ExcelMoaddiyan.Properties;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace ExcelMoaddiyan.Tests;

/// <summary>
/// Starts the stand-in service (stubs/TaxInvoiceServer, built with the solution) on a free loopback
/// port with a data folder of its own, points the program's ApiUrl at it and clears the stored
/// session and choices.
/// </summary>
public sealed class TestServer : IDisposable
{
    /// <summary>
    /// IDs of the service's two workspaces and two mappings, which the tests compare against.
    /// </summary>
    public static readonly Guid FirstWorkspaceId = new("a1c3e5f7-0b2d-4f6a-8c1e-3d5f7a9b1c01");
    public static readonly Guid SecondWorkspaceId = new("a1c3e5f7-0b2d-4f6a-8c1e-3d5f7a9b1c02");
    public static readonly Guid JalaliMappingId = new("b2d4f6a8-1c3e-4a5b-9d7f-0e2a4c6e8a01");
    public static readonly Guid GregorianMappingId = new("b2d4f6a8-1c3e-4a5b-9d7f-0e2a4c6e8a02");

    private readonly Process _process;

    public TestServer()
    {
        var root = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test output folder to the directory that holds the solution file,
        // under which the service's build output is found.
        while (!File.Exists(Path.Combine(root, "ExcelMoaddiyan.slnx")))
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
        // Port 0 lets the system pick a free port; the listener is stopped at once so the service
        // can bind to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";
        // A new folder for each instance keeps stored invoices from carrying over between tests.
        DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var server = Path.Combine(root, "stubs", "TaxInvoiceServer", "bin", "Debug", "net10.0", "TaxInvoiceServer.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls {Url} --data \"{DataFolder}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        })!;
        var waited = Stopwatch.StartNew();
        // Polls every 100 ms until a TCP connect succeeds. After 30 seconds the filter stops
        // matching, so the SocketException escapes and the test fails.
        while (true)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                break;
            }
            catch (SocketException) when (waited.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(100);
            }
        }

        Settings.Default["ApiUrl"] = Url;
        Settings.Default.LoggenOnUserJson = "";
        Settings.Default.Token = "";
        Settings.Default.SessionId = Guid.Empty;
        Settings.Default.WorkspacesJson = "";
        Settings.Default.WorkspaceId = Guid.Empty;
        Settings.Default.MappingId = Guid.Empty;
        // One row to skip, matching the single title row the import tests write.
        Settings.Default.IgnoreTopRows = 1;
        // Invoices are uploaded one at a time unless a test raises this value.
        Settings.Default.MaxInvoiceSave = 1;
    }

    public string Url { get; }

    /// <summary>
    /// Holds &lt;workspaceId&gt;.json, the invoices that the service stored.
    /// </summary>
    public string DataFolder { get; }

    public void Dispose()
    {
        // Kill, then wait, so the process is gone before the next test starts its own.
        _process.Kill();
        _process.WaitForExit();
    }
}
