using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ExcelMoaddiyan.Tests;

/// <summary>
/// Drives the program's forms as a user would: on a UI thread of their own, with WinForms'
/// synchronization context so that the async handlers continue there, pumping its messages.
/// </summary>
public static class Ui
{
    // Mono's WinForms posts every continuation to one control, made on the first UI thread, so
    // every test's forms live on this one thread.
    private static readonly System.Collections.Concurrent.BlockingCollection<Action> Work = new();

    // Ends when the UI thread has set itself up, or with the reason it could not (no X display, say).
    private static readonly Task Started;

    static Ui()
    {
        var started = new TaskCompletionSource<bool>();
        Started = started.Task;
        var thread = new Thread(() =>
        {
            try
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                MessageBoxes.Start();
            }
            catch (Exception exception)
            {
                started.SetException(exception);
                return;
            }
            started.SetResult(true);
            foreach (var work in Work.GetConsumingEnumerable())
                work();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public static void Run(Action body)
    {
        Started.GetAwaiter().GetResult();
        Exception? error = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            MessageBoxes.Unexpected.Clear();
            try
            {
                body();
            }
            catch (Exception exception)
            {
                error = exception;
            }
            done.Set();
        });
        done.Wait();
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
        var unexpected = MessageBoxes.Unexpected.ToList();
        MessageBoxes.Unexpected.Clear();
        Assert.Empty(unexpected);
    }

    public static void PumpUntil(Func<bool> done)
    {
        var waited = Stopwatch.StartNew();
        while (!done())
        {
            if (waited.Elapsed > TimeSpan.FromSeconds(30))
                throw new TimeoutException("The form did not get there.");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Pumps until no message box is open and the form has stayed enabled for half a second.
    /// </summary>
    public static void PumpUntilIdle(Form form)
    {
        var idle = Stopwatch.StartNew();
        PumpUntil(() =>
        {
            if (!form.Enabled || Application.OpenForms.Cast<Form>().Any(f => f.Modal))
                idle.Restart();
            return idle.ElapsedMilliseconds > 500;
        });
    }

    /// <summary>
    /// A control or value that the form keeps in a private field.
    /// </summary>
    public static T Get<T>(object form, string field) =>
        (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;

    /// <summary>
    /// Signs in through the program's sign-in form.
    /// </summary>
    public static void SignIn(string password = "demo1234")
    {
        using var login = new LoginForm();
        login.Show();
        Get<TextBox>(login, "txtUsername").Text = "demo";
        Get<TextBox>(login, "txtPassword").Text = password;
        Get<Button>(login, "btnLogin").PerformClick();
        PumpUntil(() => login.DialogResult == DialogResult.OK);
    }
}

/// <summary>
/// Answers the message boxes that the program shows, in turn, with the queued answers (OK once they
/// run out), and keeps their texts. Boxes shown while no test waits for any are answered OK as
/// well, so that none blocks the UI thread, and Ui.Run fails on them.
/// </summary>
public sealed class MessageBoxes : IDisposable
{
    private static readonly HashSet<Form> Answered = new();
    private static MessageBoxes? _current;
    private readonly Queue<DialogResult> _answers;

    public MessageBoxes(params DialogResult[] answers)
    {
        _answers = new Queue<DialogResult>(answers);
        _current = this;
    }

    public static List<string> Unexpected { get; } = new();

    public List<string> Shown { get; } = new();

    /// <summary>
    /// Starts answering on the calling UI thread.
    /// </summary>
    public static void Start()
    {
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
            {
                if (!Answered.Add(box))
                    continue;
                (_current?.Shown ?? Unexpected).Add(Ui.Get<string>(box, "msgbox_text"));
                box.DialogResult = _current?._answers.Count > 0 ? _current._answers.Dequeue() : DialogResult.OK;
            }
        };
        timer.Start();
    }

    public void Dispose() => _current = null;
}
