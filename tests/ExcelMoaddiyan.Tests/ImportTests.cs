/*
 * Drives the main form's Excel import end to end. Each test signs in against a fresh TestServer,
 * seeds or adjusts state, and writes a workbook with Xlsx. Import then clicks the import button
 * and fills in the file dialog from a timer while the dialog's modal loop runs. Results are
 * checked in two places: the message boxes captured by MessageBoxes, and the invoices the service
 * wrote to its data file, read back by Stored. Store posts an invoice straight to the service,
 * giving the import an earlier last number and date to follow.
 */
using ExcelMoaddiyan.Properties;
using MiniExcelLibs;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using TadbirTaxService.Models.Import;
using TadbirTaxService.Models.Intamedia;

namespace ExcelMoaddiyan.Tests;

/// <summary>
/// The Excel import against the stand-in service, through the seeded Jalali mapping: columns A to L
/// hold number, date, buyer, item code, description, amount, unit name, unit price, discount,
/// value-added tax rate, payment value and payment means.
/// </summary>
public class ImportTests
{
    /// <summary>
    /// Column titles for A to L, written as the sheet's first row; TestServer sets IgnoreTopRows to
    /// 1 to match this single title row.
    /// </summary>
    private static readonly object?[] Header = { "شماره", "تاریخ", "خریدار", "کالا", "شرح", "مقدار", "واحد", "فی", "تخفیف", "نرخ", "پرداخت", "روش" };

    /// <summary>
    /// Writes the rows to a new temporary .xlsx file and returns its path. Each cell is keyed by a
    /// column letter taken from its index, so value 0 lands in A and a thirteenth value in M.
    /// Callers always pass at least one row, which rows.Max needs.
    /// </summary>
    private static string Xlsx(params object?[][] rows)
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        // MiniExcel takes the columns from the first row, so the header spans the widest row.
        var header = Header.Concat(new object?[rows.Max(r => r.Length) - Header.Length]).ToArray();
        // printHeader is off because the title row is written as ordinary data; the dictionary
        // keys only name the columns.
        MiniExcel.SaveAs(file, new[] { header }.Concat(rows).Select(row =>
            row.Select((value, i) => (((char)('A' + i)).ToString(), value)).ToDictionary(c => c.Item1, c => c.value)), printHeader: false);
        return file;
    }

    /// <summary>
    /// Shows a new main form and pumps messages until it settles, so the workspace and mapping
    /// lists are filled before a test reads cmbMapping.
    /// </summary>
    private static MainForm Open()
    {
        var form = new MainForm();
        form.Show();
        Ui.PumpUntilIdle(form);
        return form;
    }

    /// <summary>
    /// Presses the import button and picks the file in the open-file dialog that Mono shows.
    /// </summary>
    private static void Import(MainForm form, string file)
    {
        // The timer is started before the click because the dialog is modal. PerformClick does not
        // return until the dialog closes, so only ticks raised inside the dialog's message loop
        // can fill it in.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            // A tick that finds no visible dialog yet returns and waits for the next 50 ms tick.
            var shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible);
            if (shown == null)
                return;
            // Stopped first, so a later tick cannot act on the same dialog a second time.
            timer.Stop();
            var dialog = Ui.Get<FileDialog>(shown, "owner");
            // The file name box and the Open button are private fields of FileDialog, reached by
            // reflection; the lookup throws if no field of that name exists.
            T Part<T>(string name) => (T)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(dialog)!;
            Part<ComboBox>("fileNameComboBox").Text = file;
            Part<Button>("openSaveButton").PerformClick();
        };
        timer.Start();
        Ui.Get<Button>(form, "btnImportExcel").PerformClick();
        Ui.PumpUntilIdle(form);
    }

    /// <summary>
    /// Reads the invoices the service saved for the first workspace. A missing file means nothing
    /// has been stored yet and gives an empty list, which the empty-store assertions rely on.
    /// </summary>
    private static List<IntamediaInvoice> Stored(TestServer server)
    {
        var file = Path.Combine(server.DataFolder, $"{TestServer.FirstWorkspaceId}.json");
        return File.Exists(file) ? JsonConvert.DeserializeObject<List<IntamediaInvoice>>(File.ReadAllText(file))! : new();
    }

    /// <summary>
    /// Seeds one invoice by posting it straight to the service with the signed-in token, so sign-in
    /// must come first. .Result blocks, and a non-success status throws and fails the test.
    /// </summary>
    private static void Store(TestServer server, IntamediaInvoice invoice)
    {
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Settings.Default.Token);
        client.PostAsync($"{server.Url}/api/invoice/{TestServer.FirstWorkspaceId}",
            new StringContent(JsonConvert.SerializeObject(invoice), System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
    }

    [Fact]
    public void OneByOneUploadsMergedInvoicesNumberedAfterTheLastAndStopsWhenRefused()
    {
        using var server = new TestServer();
        Ui.Run(() =>
        {
            Ui.SignIn();
            // Invoice 500 at this time is the last one stored, the base for numbering and dating
            // the rows that carry no number.
            var last = new DateTime(2026, 11, 1, 10, 0, 0);
            Store(server, new IntamediaInvoice { InvoiceNumber = 500, DateTime = last });
            using var form = Open();
            // The two rows numbered 101 merge into one invoice with two items, while each of the
            // two rows without number or date becomes an invoice of its own.
            var file = Xlsx(
                new object?[] { 101, "1405/09/01", "علی", "A1", "دفتر", 2, "عدد", 150000, 0, 10, 330000, "نقد" },
                new object?[] { 101, "1405/09/01", "علی", "A2", "برنج", 3, "کیلوگرم", 80000, 5000, 10, 100, "کارتخوان" },
                new object?[] { null, null, "نقدی", "A1", "دفتر", 1, "عدد", 150000, 0, 10, null, null },
                new object?[] { null, null, "نقدی", "A3", "کابل", 1, "متر", 25000, 0, 10, null, null });
            using (var boxes = new MessageBoxes())
            {
                Import(form, file);
                // 3 of 3: the merged 101 and the two unnumbered invoices.
                Assert.Equal(new[] { "تعداد 3 صورتحساب از کل 3 صورتحساب یافت شده در فایل اکسل وارد شد." }, boxes.Shown);
            }

            var stored = Stored(server);
            var merged = stored.Single(i => i.InvoiceNumber == 101);
            Assert.Equal(new DateTime(2026, 11, 22), merged.DateTime);
            Assert.Equal("با تشکر از خرید شما", merged.PrintNote);
            Assert.Equal(new[] { "A1", "A2" }, merged.Items!.Select(i => i.StuffId));
            // Column G holds unit names, which come out as codes, one per item.
            Assert.Equal(new[] { "1627", "164" }, merged.Items!.Select(i => i.MeasurementUnitCode));
            Assert.Equal(new IntamediaPaymentMeans?[] { IntamediaPaymentMeans.Cash, IntamediaPaymentMeans.POS }, merged.Payments!.Select(p => p.PaymentMeans).ToArray());
            // Per item, quantity times price, minus discount, plus 10 percent. 2×150000 = 300000
            // plus 30000 gives 330000; 3×80000 − 5000 = 235000 plus 23500 gives 258500.
            Assert.Equal(330000 + 258500, merged.TotalBill);
            // The unnumbered invoices take 501 and 502 after the stored 500, dated two and three
            // seconds after it.
            Assert.Equal(new[] { (501L, last.AddSeconds(2), "A1"), (502L, last.AddSeconds(3), "A3") },
                stored.Where(i => i.BuyerName == "نقدی").Select(i => (i.InvoiceNumber, i.DateTime, i.Items!.Single().StuffId)));

            // The same file again: the two rows with no number follow the latest invoice, 101; then 101
            // is refused as taken, and No stops the import.
            using (var boxes = new MessageBoxes(DialogResult.OK, DialogResult.No))
            {
                Import(form, file);
                // Three boxes in all: the duplicate notice, the creation error, and last the one
                // naming 101 at the final step.
                Assert.Equal("صورتحساب با شمارهٔ 101 تکراری است.", boxes.Shown[0]);
                Assert.StartsWith("تلاش برای ایجاد صورتحساب با خطا مواجه شد.", boxes.Shown[1]);
                Assert.StartsWith("ورود صورتحساب در مرحلهٔ نهایی برای صورتحساب با شمارهٔ 101 ", boxes.Shown[2]);
                Assert.Equal(3, boxes.Shown.Count);
            }
            // In each run the unnumbered invoices were stored before 101. That is why 501 and 502
            // come before 101, and 102 and 103 close the list; the second 101 was never added.
            Assert.Equal(new long[] { 500, 501, 502, 101, 102, 103 }, Stored(server).Select(i => i.InvoiceNumber));
        });
    }

    [Fact]
    public void ReassignOptionsRenumberAndRedateEveryInvoiceAfterTheLast()
    {
        using var server = new TestServer();
        Ui.Run(() =>
        {
            Ui.SignIn();
            // Switches to the Gregorian mapping; its rows below give year-month-day dates and unit
            // codes instead of names.
            Settings.Default.MappingId = TestServer.GregorianMappingId;
            var last = new DateTime(2026, 11, 1, 10, 0, 0);
            Store(server, new IntamediaInvoice { InvoiceNumber = 500, DateTime = last });
            using var form = Open();
            var mapping = (ExcelMapping)Ui.Get<ComboBox>(form, "cmbMapping").SelectedItem;
            // Turns on reassignDateTime on the very mapping object held by the combo box.
            mapping.Options.Single(o => o.OptionName == "reassignDateTime").OptionValue = "true";
            var file = Xlsx(
                new object?[] { 7, "2026-11-20", "علی", "A1", "دفتر", 1, "1627", 1000, 0, 10, null, null },
                new object?[] { 3, "2026-11-21", "رضا", "A2", "برنج", 1, "164", 2000, 0, 10, null, null });
            using var boxes = new MessageBoxes();
            Import(form, file);

            // Both rows are renumbered and redated after 500 regardless of their own numbers and
            // dates. Number 3, the second row, is stored before number 7.
            Assert.Equal(new[] { (500L, last, (string?)null), (501L, last.AddSeconds(2), "رضا"), (502L, last.AddSeconds(3), "علی") },
                Stored(server).Select(i => (i.InvoiceNumber, i.DateTime, i.BuyerName)));

            // Without reassignDateTime a date cell keeps its own date; only the number follows the last.
            mapping.Options.Single(o => o.OptionName == "reassignDateTime").OptionValue = "false";
            // The date cell is a DateTime value rather than text, and the number 9 still becomes
            // 503, following 502.
            Import(form, Xlsx(new object?[] { 9, new DateTime(2026, 11, 21), "حسن", "A3", "کابل", 1, "1627", 500, 0, 10, null, null }));
            Assert.Equal((503L, new DateTime(2026, 11, 21)), Stored(server).Select(i => (i.InvoiceNumber, i.DateTime)).Last());
        });
    }

    [Fact]
    public void BatchesUploadTheSameInvoicesButOnlyThoseOfTheWorkspaceMemory()
    {
        using var server = new TestServer();
        Ui.Run(() =>
        {
            Ui.SignIn();
            using var form = Open();
            // Sets a batch size of two; the last assertion shows this value is saved to Settings.
            Ui.Get<NumericUpDown>(form, "numMaxInvoiceSave").Value = 2;
            var mapping = (ExcelMapping)Ui.Get<ComboBox>(form, "cmbMapping").SelectedItem;
            // With this option on and column M mapped to the tax ID, one of the two non-empty tax
            // IDs is rejected, while rows with an empty one are kept.
            mapping.Options.Single(o => o.OptionName == "taxIdMustMatchMemoryId").OptionValue = "true";
            mapping.Mappings.Add(new ExcelColumnMapping { Column = "M", Field = ImportFieldType.TaxId });
            var file = Xlsx(
                new object?[] { 101, "1405/09/01", "علی", "A1", "دفتر", 2, "عدد", 150000, 0, 10, null, null, "" },
                new object?[] { 101, "1405/09/01", "علی", "A2", "برنج", 3, "کیلوگرم", 80000, 5000, 10, null, null, "" },
                new object?[] { 102, "1405/09/02", "رضا", "A1", "دفتر", 1, "عدد", 150000, 0, 10, null, null, "X9Y8Z704D5300000000667" },
                new object?[] { 103, "1405/09/03", "رضا", "A1", "دفتر", 1, "عدد", 150000, 0, 10, null, null, "A1B2C304D5300000000677" },
                new object?[] { null, null, "نقدی", "A3", "کابل", 1, "متر", 25000, 0, 10, null, null, "" });
            using var boxes = new MessageBoxes();
            Import(form, file);

            // 3 of 4: invoice 102 is dropped by the tax ID check.
            Assert.Equal(new[] { "تعداد 3 صورتحساب از کل 4 صورتحساب یافت شده در فایل اکسل وارد شد." }, boxes.Shown);
            var stored = Stored(server);
            // With no earlier invoice stored, the unnumbered invoice becomes 1 and is stored ahead
            // of 101 and 103.
            Assert.Equal(new long[] { 1, 101, 103 }, stored.Select(i => i.InvoiceNumber));
            Assert.Equal(2, stored[1].Items!.Count);
            Assert.Equal(TestServer.FirstWorkspaceId, Settings.Default.WorkspaceId);
            Assert.Equal(2, Settings.Default.MaxInvoiceSave);
        });
    }

    [Fact]
    public void AnUnreadableRowOrMappingStopsTheImportBeforeAnyUpload()
    {
        using var server = new TestServer();
        Ui.Run(() =>
        {
            Ui.SignIn();
            using var form = Open();
            var file = Xlsx(
                new object?[] { 101, "1405/09/01", "علی", "A1", "دفتر", 2, "عدد", 150000, 0, 10, null, null },
                new object?[] { 102, "2026-13-45", "رضا", "A1", "دفتر", 1, "عدد", 150000, 0, 10, null, null });
            using var boxes = new MessageBoxes();
            Import(form, file);

            // The error names the failing invoice by its order, 2, and the single box shows that
            // no summary follows.
            Assert.StartsWith($"ورود صورتحساب با ترتیب 2 با این خطا مواجه شد: {Environment.NewLine}خطای پارس تاریخ، ورودی: 2026-13-45", boxes.Shown.Single());
            // Invoice 101 was readable, yet nothing is uploaded: every row is read before any
            // upload starts.
            Assert.Empty(Stored(server));
            Assert.True(form.Enabled);

            // A mapping that lacks one of its options is reported, and the form is given back.
            var mapping = (ExcelMapping)Ui.Get<ComboBox>(form, "cmbMapping").SelectedItem;
            // Removing unitName leaves the mapping short of an option that the import asks for.
            mapping.Options.RemoveAll(o => o.OptionName == "unitName");
            Import(form, file);
            // The box shows the exception itself, starting with its type name.
            Assert.StartsWith("System.InvalidOperationException", boxes.Shown.Last());
            Assert.Empty(Stored(server));
            Assert.True(form.Enabled);
        });
    }
}
