using ExcelMoaddiyan.Properties;

namespace ExcelMoaddiyan;

internal static class Program
{
    /// <summary>
    /// The main entry point for the application. Without a stored token the user signs in first;
    /// closing the sign-in without signing in ends the program.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        if (string.IsNullOrEmpty(Settings.Default.Token))
        {
            using var login = new LoginForm();
            if (login.ShowDialog() != DialogResult.OK) return;
        }
        var mainForm = new MainForm();
        // Under Mono, a main form whose window is made while it is disabled (its Load disables it
        // for the first request) keeps ignoring the mouse and keyboard once enabled again; its window
        // is therefore made before it is shown.
        _ = mainForm.Handle;
        Application.Run(mainForm);
    }
}
