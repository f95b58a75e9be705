using ExcelMoaddiyan.Properties;

// The tests share the program's settings and its one UI thread, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExcelMoaddiyan.Tests;

public class MainWindowTests
{
    [Fact]
    public void MainWindowShowsStoredRowSkipAndBatchSize()
    {
        Settings.Default.IgnoreTopRows = 3;
        Settings.Default.MaxInvoiceSave = 25;

        Ui.Run(() =>
        {
            using var form = new MainForm();

            Assert.Equal(3, Ui.Get<NumericUpDown>(form, "numIgnoreTopRows").Value);
            Assert.Equal(25, Ui.Get<NumericUpDown>(form, "numMaxInvoiceSave").Value);
        });
    }
}
