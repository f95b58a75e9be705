using ExcelMoaddiyan.Properties;

namespace ExcelMoaddiyan.Tests;

public class MainWindowTests
{
    [Fact]
    public void MainWindowShowsStoredRowSkipAndBatchSize()
    {
        Settings.Default.IgnoreTopRows = 3;
        Settings.Default.MaxInvoiceSave = 25;

        using var form = new MainForm();

        Assert.Equal(3, ((NumericUpDown)form.Controls["numIgnoreTopRows"]).Value);
        Assert.Equal(25, ((NumericUpDown)form.Controls["numMaxInvoiceSave"]).Value);
    }
}
