/*
 * Reads invoice rows from the first sheet of an .xlsx file and uploads them as tax invoices,
 * through a web API, to the selected workspace. Workspaces and column mappings come from the API,
 * and the workspace list is also cached as JSON in user settings. The chosen workspace, mapping
 * and numeric options are kept in Settings.Default, and later calls read them from there rather
 * than from the controls. ImportExcel runs the import in stages: it copies the rows, turns each
 * row into an invoice with _ImportExcel, merges rows that share a number, fills in missing numbers
 * and dates, and posts the invoices singly or in batches.
 */
using ExcelMoaddiyan.Properties;
using MiniExcelLibs;
using Newtonsoft.Json;
using RSecurityBackend.Models.Auth.ViewModels;
using RSecurityBackend.Models.Generic;
using System.Globalization;
using System.Net;
using TadbirTaxService.Models.Import;
using TadbirTaxService.Models.Intamedia;
using TadbirTaxService.Models.Workspace;

namespace ExcelMoaddiyan;

public partial class MainForm : Form
{
    /// <summary>
    /// Restores the two numeric options saved by earlier imports. A NumericUpDown throws
    /// ArgumentOutOfRangeException when Value is set outside its range, so the saved settings must
    /// stay within the control limits: 1 to 10000 for the batch size, and the default 0 to 100 for
    /// the skipped rows.
    /// </summary>
    public MainForm()
    {
        InitializeComponent();

        numIgnoreTopRows.Value = Settings.Default.IgnoreTopRows;
        numMaxInvoiceSave.Value = Settings.Default.MaxInvoiceSave;
    }


    /// <summary>
    /// Ends the server session and clears the stored credentials, then restarts the application so
    /// it starts again with no logged-on user. The confirmation box defaults to its second button
    /// (No), so pressing Enter cancels the logout.
    /// </summary>
    private async void btnLogout_Click(object sender, EventArgs e)
    {
        if (MessageBox.Show("آیا از خروج از حساب کاربری خود اطمینان دارید؟",
                "تأییدیه", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) ==
            DialogResult.No) return;

        // The stored user is needed only for its id in the delete request. If it cannot be read
        // back, the server call is skipped and the local state is cleared directly.
        var loggedOnUser = JsonConvert.DeserializeObject<LoggedOnUserModel>(Settings.Default.LoggenOnUserJson);

        if (loggedOnUser == null)
        {
            // The credentials are cleared and saved before Application.Restart so that the
            // restarted process sees the empty values.
            Settings.Default.LoggenOnUserJson = "";
            Settings.Default.Token = "";
            Settings.Default.SessionId = Guid.Empty;
            Settings.Default.Save();
            Application.Restart();
            return;
        }

        // Disabling the form blocks further clicks while the request is awaited, and DoEvents lets
        // the disabled state repaint first. Every exit below sets Enabled back to true, except the
        // one that restarts the application.
        Enabled = false;
        Application.DoEvents();
        try
        {
            using var client = new HttpClient();
            await MoaddiyanSessionChecker.PrepareClientAsync(client);
            // Deletes the current server session, identified by the stored user id and the saved
            // SessionId.
            var lRes =
                await client.DeleteAsync(
                    $"{Settings.Default.ApiUrl}/api/users/delsession?userId={loggedOnUser.User.Id}&sessionId={Settings.Default.SessionId}");
            // Any status other than 200 counts as a failure. The body is read as a JSON-encoded
            // string holding the server's message, which is shown. The form is re-enabled and the
            // stored login is left as it was.
            if (lRes.StatusCode != HttpStatusCode.OK)
            {
                this.Cursor = Cursors.Default;
                Enabled = true;
                MessageBox.Show(
                    JsonConvert.DeserializeObject<string>(await lRes.Content.ReadAsStringAsync())!);
            }
            else
            {
                lRes.EnsureSuccessStatusCode();
                // Only after the server confirms the deletion are the local user, token and
                // session id wiped.
                Settings.Default.LoggenOnUserJson = "";
                Settings.Default.Token = "";
                Settings.Default.SessionId = Guid.Empty;
                Settings.Default.Save();
                Application.Restart();
            }
        }
        catch (Exception exception)
        {
            this.Cursor = Cursors.Default;
            Enabled = true;
            MessageBox.Show(exception.ToString());
        }
    }

    /// <summary>
    /// Uses the workspace list cached in WorkspacesJson and makes no network call when the cache
    /// deserializes, even to an empty array. In that case nothing is selected and the user has to
    /// press refresh. Only an empty cache or a null deserialization falls through to
    /// LoadWorkspacesAsync.
    /// </summary>
    private async void MainForm_Load(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(Settings.Default.WorkspacesJson))
        {
            var ws = JsonConvert.DeserializeObject<WorkspaceExViewModel[]>(Settings.Default.WorkspacesJson);
            if (ws != null)
            {
                // Items are the view models themselves, so every later handler casts SelectedItem
                // back to WorkspaceExViewModel.
                cmbWorkspace.Items.AddRange(ws);
                if (ws.Any(w => w.Workspace.Id == Settings.Default.WorkspaceId))
                {
                    // Setting SelectedItem raises cmbWorkspace_SelectedIndexChanged, which saves
                    // WorkspaceId and loads the mappings, so the mapping list is filled even on
                    // this cached path. Any above guarantees at least one match, and Single throws
                    // if there is more than one.
                    cmbWorkspace.SelectedItem = ws.Where(w => w.Workspace.Id == Settings.Default.WorkspaceId).Single();
                }
                else if (ws.Any())
                {
                    // When the saved workspace is no longer in the list, the first one becomes
                    // current. The index-change handler also saves its id and loads its mappings.
                    cmbWorkspace.SelectedIndex = 0;
                    Settings.Default.WorkspaceId = ((WorkspaceExViewModel)cmbWorkspace.SelectedItem).Workspace.Id;
                    Settings.Default.Save();
                }

                return;
            }
        }

        await LoadWorkspacesAsync();
    }

    /// <summary>
    /// Downloads the active workspaces, replaces both the combo contents and the cache, selects the
    /// saved workspace or else the first one, and loads that workspace's mappings. Unlike
    /// LoadExcelMappings, it leaves the cursor as it is while waiting.
    /// </summary>
    private async Task LoadWorkspacesAsync()
    {
        Enabled = false;
        Application.DoEvents();
        try
        {
            using var client = new HttpClient();
            await MoaddiyanSessionChecker.PrepareClientAsync(client);
            // The query asks only for active workspaces, with onlyOwned and onlyMember both false.
            var lRes =
                await client.GetAsync(
                    $"{Settings.Default.ApiUrl}/api/workspace/ex?onlyActive=true&onlyOwned=false&onlyMember=false");
            if (lRes.StatusCode != HttpStatusCode.OK)
            {
                this.Cursor = Cursors.Default;
                Enabled = true;
                MessageBox.Show(
                    JsonConvert.DeserializeObject<string>(await lRes.Content.ReadAsStringAsync())!);
            }
            else
            {
                lRes.EnsureSuccessStatusCode();
                this.Cursor = Cursors.Default;
                Enabled = true;
                // The raw JSON is kept as it is so the exact response can be stored in
                // WorkspacesJson for the next start.
                var json = await lRes.Content.ReadAsStringAsync();
                var ws = JsonConvert.DeserializeObject<WorkspaceExViewModel[]>(json);
                if (ws != null)
                {
                    // The cache is rewritten only when the response deserializes to a non-null
                    // array, so a bad body leaves the previous cache in place.
                    Settings.Default.WorkspacesJson = json;
                    Settings.Default.Save();
                    cmbWorkspace.Items.Clear();
                    cmbWorkspace.Items.AddRange(ws);
                    if (ws.Any(w => w.Workspace.Id == Settings.Default.WorkspaceId))
                    {
                        cmbWorkspace.SelectedItem = ws.Where(w => w.Workspace.Id == Settings.Default.WorkspaceId)
                            .Single();
                        await LoadExcelMappings();
                    }
                    else if (ws.Any())
                    {
                        cmbWorkspace.SelectedIndex = 0;
                        Settings.Default.WorkspaceId = ((WorkspaceExViewModel)cmbWorkspace.SelectedItem).Workspace.Id;
                        Settings.Default.Save();
                        await LoadExcelMappings();
                    }
                }
            }
        }
        catch (Exception exception)
        {
            this.Cursor = Cursors.Default;
            Enabled = true;
            MessageBox.Show(exception.ToString());
        }
    }

    /// <summary>
    /// Forces a fresh download that bypasses the cached list used at load time.
    /// </summary>
    private async void btnRefreshWorkspaces_Click(object sender, EventArgs e)
    {
        await LoadWorkspacesAsync();
    }

    /// <summary>
    /// Reloads the mappings for the workspace saved in Settings.Default.WorkspaceId, not for the
    /// combo's item, so callers must save the id first; cmbWorkspace_SelectedIndexChanged does
    /// this. The saved MappingId is reselected if present, otherwise the first mapping. Setting the
    /// selection raises cmbMapping_SelectedIndexChanged, which saves the chosen id.
    /// </summary>
    private async Task LoadExcelMappings()
    {
        // With no workspace selected there is nothing to query.
        if (cmbWorkspace.SelectedItem == null) return;
        Enabled = false;
        // The wait cursor and the disabled form stay in place until one of the three exits below
        // restores them.
        this.Cursor = Cursors.WaitCursor;
        Application.DoEvents();
        try
        {
            using var client = new HttpClient();
            await MoaddiyanSessionChecker.PrepareClientAsync(client);
            var lRes =
                await client.GetAsync(
                    $"{Settings.Default.ApiUrl}/api/excelmapping/{Settings.Default.WorkspaceId}");
            if (lRes.StatusCode != HttpStatusCode.OK)
            {
                this.Cursor = Cursors.Default;
                Enabled = true;
                MessageBox.Show(
                    JsonConvert.DeserializeObject<string>(await lRes.Content.ReadAsStringAsync())!);
            }
            else
            {
                lRes.EnsureSuccessStatusCode();
                this.Cursor = Cursors.Default;
                Enabled = true;
                // Each ExcelMapping carries the column mappings and the named options that
                // ImportExcel reads when an import starts.
                var excelMappings = JsonConvert.DeserializeObject<ExcelMapping[]>(await lRes.Content.ReadAsStringAsync());
                if (excelMappings != null)
                {
                    cmbMapping.Items.Clear();
                    cmbMapping.Items.AddRange(excelMappings);
                    // Single throws if two mappings share the saved id, and the catch below then
                    // shows the exception.
                    if (excelMappings.Where(x => x.Id == Settings.Default.MappingId).Any())
                    {
                        cmbMapping.SelectedItem = excelMappings.Where(x => x.Id == Settings.Default.MappingId).Single();
                    }
                    else if (cmbMapping.Items.Count > 0)
                    {
                        // An empty list leaves the combo with no selection.
                        cmbMapping.SelectedIndex = 0;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            this.Cursor = Cursors.Default;
            Enabled = true;
            MessageBox.Show(exception.ToString());
        }
    }

    /// <summary>
    /// Saves the newly chosen workspace before loading its mappings, because LoadExcelMappings
    /// reads the id from settings. The cast assumes an item is selected.
    /// </summary>
    private async void cmbWorkspace_SelectedIndexChanged(object sender, EventArgs e)
    {
        Settings.Default.WorkspaceId = ((WorkspaceExViewModel)cmbWorkspace.SelectedItem).Workspace.Id;
        Settings.Default.Save();
        await LoadExcelMappings();
    }

    private async void btnRefreshMappings_Click(object sender, EventArgs e)
    {
        await LoadExcelMappings();
    }

    /// <summary>
    /// Saves the chosen mapping so that LoadExcelMappings can select it again on the next load.
    /// </summary>
    private void cmbMapping_SelectedIndexChanged(object sender, EventArgs e)
    {
        Settings.Default.MappingId = ((ExcelMapping)cmbMapping.SelectedItem).Id;
        Settings.Default.Save();
    }

    /// <summary>
    /// Mappings cannot be created in this program, so the button only shows a message.
    /// </summary>
    private void btnAddMapping_Click(object sender, EventArgs e)
    {
        MessageBox.Show("برای افزودن نگاشت از طریق تدبیر مؤدیان وب یا اندروید اقدام فرمایید.");
    }

    /// <summary>
    /// Lets the user pick an .xlsx file, saves the skip-rows value, and runs ImportExcel on sheet
    /// index 0 with no row limit. Exceptions from ImportExcel, such as a missing mapping option or
    /// an unreadable file, land here; the handler restores the cursor and the enabled state, then
    /// shows the exception.
    /// </summary>
    private async void btnImportExcel_Click(object sender, EventArgs e)
    {
        using var dlg = new OpenFileDialog();
        dlg.Filter = "Excel Files (.xlsx)|*.xlsx";
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
            Settings.Default.IgnoreTopRows = (int)numIgnoreTopRows.Value;
            Settings.Default.Save();
            try
            {
                await ImportExcel(dlg.FileName, 0, Settings.Default.IgnoreTopRows);
            }
            catch (Exception exception)
            {
                this.Cursor = Cursors.Default;
                Enabled = true;
                MessageBox.Show(exception.ToString());
            }
        }
    }

    /// <summary>
    /// Turns a column name made of letters into a zero-based index, treating the letters as base-26
    /// digits where A is worth 1. Example: "AB" gives 0*26+1 = 1, then 1*26+2 = 28, and 28-1 = 27;
    /// "a" becomes "A" and gives 0. A digit gives a negative result, such as -16 for "1", which
    /// _ImportExcel reports as a column that was not found.
    /// </summary>
    private static int _GetColumnIndexFromName(string columnName)
    {
        columnName = columnName.ToUpperInvariant();

        var sum = 0;
        for (var i = 0; i < columnName.Length; i++)
        {
            sum *= 26;
            sum += columnName[i] - 'A' + 1;
        }
        return sum - 1;
    }

    /// <summary>
    /// Runs the import in visible stages: copying the sheet rows, building one invoice per row and
    /// merging them, assigning numbers and dates, and saving. skipRows is the number of leading
    /// sheet rows to ignore. rowLimit caps the rows read after them, where 0 means no cap. The form
    /// stays disabled under the wait cursor until a return path restores it, and exceptions
    /// propagate to the caller.
    /// </summary>
    private async Task ImportExcel(string fileName, int sheetIndex, int skipRows = 1, int rowLimit = 0)
    {
        // Stage 3 reads the batch size back from Settings.Default, so the control value must be
        // saved here first.
        Settings.Default.MaxInvoiceSave = (int)numMaxInvoiceSave.Value;
        Settings.Default.Save();
        this.Cursor = Cursors.WaitCursor;
        Enabled = false;
        lblStatus.Text = "بررسی نگاشت اکسل ...";
        Application.DoEvents();
        var selectedMapping = (ExcelMapping)cmbMapping.SelectedItem;
        // Each option is looked up by its local variable's name through nameof, so renaming one of
        // these locals changes the option name that is searched for. Single throws when an option
        // is missing or repeated. bool.Parse accepts only True or False, in any letter case.
        // Either failure aborts the import through the caller's catch.
        bool recomputeSums =
            bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(recomputeSums)).Single().OptionValue);
        bool autoFix =
            bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(autoFix)).Single().OptionValue);
        bool innoIsDecimal =
            bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(innoIsDecimal)).Single().OptionValue);
        bool reassignInnos =
            bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(reassignInnos)).Single().OptionValue);
        bool isJalali =
            bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(isJalali)).Single().OptionValue);
        // dateTimeFormat is the fallback pattern for Jalali text that is not in the fixed layout,
        // and the only pattern for Gregorian text that is not a number.
        string dateTimeFormat =
            selectedMapping.Options
                .Where(o => o.OptionName == nameof(dateTimeFormat)).Single().OptionValue;
        bool reassignDateTime =
            bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(reassignDateTime)).Single().OptionValue);
        bool unitName =
            bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(unitName)).Single().OptionValue);
        // Each indicator option holds a JSON object that maps a label key to the cell text
        // standing for it; _ImportExcel compares the cell text against the values. A JSON null
        // gives a null dictionary, which the call below passes on with the null-forgiving
        // operator.
        Dictionary<string, string>? invoiceTypeIndicator =
            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                selectedMapping.Options
                    .Where(o => o.OptionName == nameof(invoiceTypeIndicator)).Single().OptionValue);
        Dictionary<string, string>? invoicePatternIndicator =
            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                selectedMapping.Options
                    .Where(o => o.OptionName == nameof(invoicePatternIndicator)).Single().OptionValue);
        Dictionary<string, string>? invoiceSubjectIndicator =
            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                selectedMapping.Options
                    .Where(o => o.OptionName == nameof(invoiceSubjectIndicator)).Single().OptionValue);
        Dictionary<string, string>? invoicePersonTypeIndicator =
            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                selectedMapping.Options
                    .Where(o => o.OptionName == nameof(invoicePersonTypeIndicator)).Single().OptionValue);
        Dictionary<string, string>? flightTypeIndicator =
            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                selectedMapping.Options
                    .Where(o => o.OptionName == nameof(flightTypeIndicator)).Single().OptionValue);
        Dictionary<string, string>? paymentTypeIndicator =
            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                selectedMapping.Options
                    .Where(o => o.OptionName == nameof(paymentTypeIndicator)).Single().OptionValue);
        Dictionary<string, string>? paymentMeansIndicator =
            JsonConvert.DeserializeObject<Dictionary<string, string>>(
                selectedMapping.Options
                    .Where(o => o.OptionName == nameof(paymentMeansIndicator)).Single().OptionValue);
        // These two options may be missing from a mapping. The Any check keeps Single from
        // throwing, so a missing option counts as false.
        bool taxIdMustMatchMemoryId =
            selectedMapping.Options.Any(o => o.OptionName == nameof(taxIdMustMatchMemoryId)) &&
            bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(taxIdMustMatchMemoryId)).Single().OptionValue);

        bool updateStatusIfTaxIdExists =
            selectedMapping.Options.Any(o => o.OptionName == nameof(updateStatusIfTaxIdExists))
            && bool.Parse(selectedMapping.Options
                .Where(o => o.OptionName == nameof(updateStatusIfTaxIdExists)).Single().OptionValue);

        // Stage 1 copies the needed cells of each sheet row into plain arrays.
        lblStatus.Text = $"مرحلهٔ ۱ - بارگذاری فایل ...";
        Application.DoEvents();

        // Only the sheet at sheetIndex is read. All of its rows are loaded into memory before
        // skipping or limiting.
        var sheetNames = MiniExcel.GetSheetNames(fileName);
        var data = MiniExcel.Query(fileName, sheetName: sheetNames[sheetIndex]).ToList();
        // maxCell becomes the highest zero-based column index used by any mapping, starting from
        // 1, so at least columns A and B are kept. Example: mappings on C and AB give 27, and each
        // kept row holds columns 0 through 27. Constant mappings with no Column do not count.
        var maxCell = 1;
        foreach (var columnMapping in selectedMapping.Mappings)
        {
            if (!string.IsNullOrEmpty(columnMapping.Column))
            {
                var columnIndex = _GetColumnIndexFromName(columnMapping.Column);
                if (columnIndex > maxCell)
                {
                    maxCell = columnIndex;
                }
            }
        }
        var rows = new List<object[]>();
        // end is an exclusive row bound. Example: with 100 rows, skipRows 2 and rowLimit 10, end =
        // min(100, 12) = 12, so rows 2 to 11 are read. With rowLimit 0, reading goes to the last
        // row.
        var end = rowLimit == 0 ? data.Count : Math.Min(data.Count, rowLimit + skipRows);
        var dtStart = DateTime.Now;
        for (var i = skipRows; i < end; i++)
        {
            // The labels are refreshed only every 1,000 rows so that the loop does not spend its
            // time on repaints.
            if (i % 1_000 == 0)
            {
                lblStatus.Text = $"مرحلهٔ ۱ - بارگذاری فایل ... {i} از {end}";
                lblDuration.Text = (DateTime.Now - dtStart).ToString();
                Application.DoEvents();
            }
            var row = new List<object>();
            var rowIsEmpty = true;
            // Cells are taken by position from the dictionary values, so index j is taken to be
            // column j. In rowValues a null cell becomes an empty string.
            var d = ((IDictionary<string, object>)data[i]).Values.ToArray();
            var rowValues = d.Select(value => value?.ToString() ?? "").ToArray();
            // Only the first maxCell+1 cells are kept, or fewer when the row is shorter, so
            // rowData can be narrower than a mapping's column. _ImportExcel treats such a column
            // as empty.
            for (var j = 0; j < Math.Min(maxCell + 1, rowValues.Length); j++)
            {
                if (rowValues[j] is not null and not "")
                {
                    rowIsEmpty = false;
                }
                // A date cell is kept as its DateTime, for the Gregorian date path of _ImportExcel.
                row.Add(d[j] is DateTime ? d[j] : rowValues[j]);
            }
            // The first row whose kept cells are all empty ends stage 1. Rows after it are never
            // read, even if they contain data.
            if (rowIsEmpty) break;
            rows.Add(row.ToArray());
        }
        // The final progress text reports end, the row bound, rather than the number of rows kept.
        lblStatus.Text = $"مرحلهٔ ۱ - بارگذاری فایل ... {end} از {end}";
        lblDuration.Text = (DateTime.Now - dtStart).ToString();
        Application.DoEvents();
        // The stored logged-on user must exist and have an id. The null-forgiving operators mean
        // that a missing one throws here and aborts the import.
        var userId = JsonConvert.DeserializeObject<LoggedOnUserModel>(Settings.Default.LoggenOnUserJson)!.User.Id!.Value;

        // Both the workspace record and its tax info come from the selected combo item, not from
        // the saved id.
        var wsInfo = ((WorkspaceExViewModel)cmbWorkspace.SelectedItem).Workspace;
        var wsTaxInfo = ((WorkspaceExViewModel)cmbWorkspace.SelectedItem).TaxInfo;
        var workspaceId = wsInfo!.Id;
        // index is the one-based position of the row being processed, used for progress and error
        // messages.
        var index = 1;
        var invoices = new List<IntamediaInvoice>();
        foreach (var row in rows)
        {
            lblStatus.Text = $"مرحلهٔ ۲ - پردازش اطلاعات ... {index} از {end}";
            lblDuration.Text = (DateTime.Now - dtStart).ToString();
            Application.DoEvents();
            // _ImportExcel does not throw; a failure comes back as ExceptionString. The first
            // failing row stops the whole import before anything is uploaded, and the message
            // names that row's position.
            var res = _ImportExcel(workspaceId, userId, selectedMapping, row, innoIsDecimal, recomputeSums,
                isJalali, dateTimeFormat, unitName, invoiceTypeIndicator!,
                invoicePatternIndicator!, invoiceSubjectIndicator!, invoicePersonTypeIndicator!,
                flightTypeIndicator!, paymentTypeIndicator!, paymentMeansIndicator!);
            if (!string.IsNullOrEmpty(res.ExceptionString))
            {
                this.Cursor = Cursors.Default;
                Enabled = true;
                MessageBox.Show($"ورود صورتحساب با ترتیب {index} با این خطا مواجه شد: {Environment.NewLine}{res.ExceptionString}",
                    @"خطا در ورود صورتحساب‌ها از فایل اکسل - شرکت " + wsInfo
                        .Name, MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            if (res.Result == null)
            {
                this.Cursor = Cursors.Default;
                Enabled = true;
                MessageBox.Show($"ورود صورتحساب با ترتیب {index} با این خطا مواجه شد: {Environment.NewLine} res.Result is null!",
                    @"خطا در ورود صورتحساب‌ها از فایل اکسل - شرکت " + wsInfo
                        .Name, MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            var invoice = res.Result;
            // The workspace note overwrites any PrintNote that a PrintNote mapping read from the
            // row.
            invoice.PrintNote = wsTaxInfo.FactorsNote1;
            // Rows that share a nonzero invoice number become one invoice. The first row's invoice
            // is kept, and later rows add only their items and payments, so their other fields and
            // shipping goods are dropped. Example: rows numbered 5, 5 and 7 give two invoices,
            // with number 5 holding two items. Rows numbered 0 are never merged.
            if (invoice.InvoiceNumber != 0)
            {
                var existing = invoices.Where(i => i.InvoiceNumber == invoice.InvoiceNumber).FirstOrDefault();
                if (existing != null)
                {
                    if (invoice.Items != null && invoice.Items.Count > 0)
                    {
                        if (existing.Items == null)
                        {
                            existing.Items = new List<IntamediaInvoiceItem>();
                        }
                        // A new list is built from the existing items plus the new ones and
                        // assigned back, instead of adding to the existing list in place.
                        var items = new List<IntamediaInvoiceItem>(existing.Items);
                        items.AddRange(invoice.Items);
                        existing.Items = items;
                    }
                    if (invoice.Payments != null && invoice.Payments.Count > 0)
                    {
                        if (existing.Payments == null)
                        {
                            existing.Payments = new List<IntamediaInvoicePayment>();
                        }
                        var payments = new List<IntamediaInvoicePayment>(existing.Payments);
                        payments.AddRange(invoice.Payments);
                        existing.Payments = payments;
                    }
                }
                else
                {
                    invoices.Add(invoice);
                }
            }
            else
            {
                invoices.Add(invoice);
            }
            index++;
        }

        // This happens only when no rows were kept, for example when the first row after the
        // skipped ones is empty, because stage 1 stops there.
        if (invoices.Count == 0)
        {
            this.Cursor = Cursors.Default;
            Enabled = true;
            MessageBox.Show("صورتحسابی یافت نشد.");
            return;
        }

        // Stage 3 assigns numbers and dates and, on the one-by-one path, uploads.
        lblStatus.Text = $"مرحلهٔ ۳ - ایجاد صورتحسابها ...";
        lblDuration.Text = (DateTime.Now - dtStart).ToString();
        Application.DoEvents();

        long lastInvoiceNumber = 0;
        // This is the starting date used when the server has no last invoice. Assigned dates are
        // one second apart and end near the current time. Example: if three invoices need dates at
        // 12:00:00, the base is 11:59:57 and they receive 11:59:58, 11:59:59 and 12:00:00.
        DateTime lastDateTime = DateTime.Now.AddSeconds(-invoices.Count);
        // The server's last invoice is fetched only when something will be assigned. Its number is
        // the base for new numbers, and its date plus one second is the base for dates, so the
        // first assigned date is two seconds after it. If the fetch fails, it shows a message and
        // returns null, and numbering then starts at 1.
        if (reassignInnos || reassignDateTime || invoices.Any(i => i.InvoiceNumber == 0) || invoices.Any(i => i.DateTime == DateTime.MinValue))
        {
            var last = await GetLastInvoiceAsync();
            if (last != null)
            {
                lastInvoiceNumber = last.InvoiceNumber;
                lastDateTime = last.DateTime.AddSeconds(1);
            }
        }
        var imported = 0;
        index = 1;
        var count = invoices.Count;
        // A batch size of 1 takes the one-by-one path, which assigns, checks and uploads each
        // invoice in turn.
        if (Settings.Default.MaxInvoiceSave == 1)
        {
            // Sorting by number and then by date puts invoices still numbered 0 first, so they
            // receive the lowest new numbers, in date order.
            foreach (var invoice in invoices.OrderBy(a => a.InvoiceNumber).ThenBy(a => a.DateTime))
            {
                lblStatus.Text = $"مرحلهٔ ۳ - ایجاد صورتحسابها ... {index} از {count}";
                lblDuration.Text = (DateTime.Now - dtStart).ToString();
                Application.DoEvents();

                if (autoFix)
                {
                    // AutoFix runs before any number or date is assigned, and only when the
                    // mapping's autoFix option is true.
                    invoice.AutoFix();
                }

                // A date is assigned when reassignment is on or the invoice has none. Each
                // assigned date is one second after the previous one.
                if (reassignDateTime || invoice.DateTime == DateTime.MinValue)
                {
                    invoice.DateTime = lastDateTime.AddSeconds(1);
                    lastDateTime = invoice.DateTime;
                }
                // The number from the file is kept for the failure message, because an assigned
                // number may replace it.
                var oldInvoiceNumber = invoice.InvoiceNumber;
                if (reassignInnos || invoice.InvoiceNumber == 0)
                {
                    // The pre-increment makes each new number one more than the last number used.
                    // Example: after a server invoice numbered 120, the next three become 121, 122
                    // and 123.
                    invoice.InvoiceNumber = ++lastInvoiceNumber;
                }
                // When the option requires it, an invoice whose tax id does not contain the
                // workspace's memory id is skipped, with no upload and no count. An invoice with
                // an empty tax id always passes.
                if (!taxIdMustMatchMemoryId || string.IsNullOrEmpty(invoice.TaxId) || invoice.TaxId.Contains(wsTaxInfo.TaxMemoryId!))
                {
                    var impInv = (bool?)null;
                    // impInv is null while an attempt is pending. A failed add shows its own
                    // message, and the user then chooses Yes to retry the same invoice or No to
                    // stop. Stopping leaves the invoices already uploaded on the server.
                    while (impInv == null)
                    {
                        impInv = await AddInvoiceAsync(invoice) != null;
                        if (impInv == false)
                        {
                            if (MessageBox.Show($"تلاش برای ایجاد صورتحساب با خطا مواجه شد.{Environment.NewLine}اگر مشکل از خط اینترنت شماست مشکل را برطرف کنید و Yes را انتخاب کنید.{Environment.NewLine}اگر می‌خواهید فرایند متوقف شود No را انتخاب کنید.",
                                    "تأییدیه", MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) == DialogResult.No)
                            {
                                this.Cursor = Cursors.Default;
                                Enabled = true;
                                MessageBox.Show($"ورود صورتحساب در مرحلهٔ نهایی برای صورتحساب با شمارهٔ {oldInvoiceNumber} و ترتیب {index} با خطا مواجه شد.",
                            @"خطا در ورود صورتحساب‌ها از فایل اکسل - شرکت " + wsInfo
                                .Name, MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1,
                            MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                                return;
                            }
                            impInv = null;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // imported and index count only the invoices that were uploaded.
                    imported++;
                    index++;
                }
            }
        }
        else
        {
            // This first pass assigns all dates and numbers before any upload. If a later batch is
            // abandoned, the invoices in it keep their assigned values only in memory. As in the
            // one-by-one path, only invoices whose tax id passes the memory id check are uploaded.
            var toUpload = new List<IntamediaInvoice>();
            foreach (var invoice in invoices.OrderBy(a => a.InvoiceNumber).ThenBy(a => a.DateTime))
            {
                lblStatus.Text = $"مرحلهٔ ۳ - ایجاد صورتحسابها ... {index} از {count}";
                lblDuration.Text = (DateTime.Now - dtStart).ToString();
                Application.DoEvents();
                if (autoFix)
                    invoice.AutoFix();
                if (reassignDateTime || invoice.DateTime == DateTime.MinValue)
                {
                    invoice.DateTime = lastDateTime.AddSeconds(1);
                    lastDateTime = invoice.DateTime;
                }
                if (reassignInnos || invoice.InvoiceNumber == 0)
                {
                    invoice.InvoiceNumber = ++lastInvoiceNumber;
                }
                if (!taxIdMustMatchMemoryId || string.IsNullOrEmpty(invoice.TaxId) || invoice.TaxId.Contains(wsTaxInfo.TaxMemoryId))
                {
                    toUpload.Add(invoice);
                    index++;
                }
            }
            // Sorting again is needed because the first pass changed numbers. Invoices that kept
            // their own numbers and invoices that received new ones can now fall in a different
            // order.
            var sortedInvoices = toUpload.OrderBy(a => a.InvoiceNumber).ThenBy(a => a.DateTime).ToArray();
            var lastSavedIndex = 0;
            // Invoices are sent in consecutive slices of MaxInvoiceSave. Example: 25 invoices with
            // a size of 10 give slices [0,10), [10,20) and [20,25).
            for (var i = 0; i < sortedInvoices.Length; i += Settings.Default.MaxInvoiceSave)
            {
                lblStatus.Text = $"مرحلهٔ ۴ - ذخیرهٔ صورتحسابها ... {i} از {count}";
                lblDuration.Text = (DateTime.Now - dtStart).ToString();
                Application.DoEvents();
                var toBeSaved = new List<IntamediaInvoice>();
                lastSavedIndex = Math.Min(sortedInvoices.Length, i + Settings.Default.MaxInvoiceSave);
                for (var j = i; j < lastSavedIndex; j++)
                {
                    toBeSaved.Add(sortedInvoices[j]);
                }
                // A failed batch is retried as a whole after the user confirms. Choosing No
                // returns with the earlier batches saved, the rest unsent, and no summary shown.
                var done = await AddInvoicesAsync(toBeSaved.ToArray());
                if (!done)
                {
                    while (done == false)
                    {
                        if (MessageBox.Show($"تلاش برای ایجاد صورتحساب با خطا مواجه شد.{Environment.NewLine}اگر مشکل از خط اینترنت شماست مشکل را برطرف کنید و Yes را انتخاب کنید.{Environment.NewLine}اگر می‌خواهید فرایند متوقف شود No را انتخاب کنید.",
                                "تأییدیه", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                MessageBoxDefaultButton.Button2,
                                MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) == DialogResult.No)
                        {
                            Enabled = true;
                            this.Cursor = Cursors.Default;
                            lblStatus.Text = "آماده";
                            lblDuration.Text = (DateTime.Now - dtStart).ToString();
                            Application.DoEvents();
                            return;
                        }
                        done = await AddInvoicesAsync(toBeSaved.ToArray());
                        if (done)
                            break;
                    }
                    if (!done)
                    {
                        Enabled = true;
                        this.Cursor = Cursors.Default;
                        lblStatus.Text = "آماده";
                        lblDuration.Text = (DateTime.Now - dtStart).ToString();
                        Application.DoEvents();
                        return;
                    }
                }
                // A batch is counted only after the server accepts it.
                imported += toBeSaved.Count;
            }
        }
        Enabled = true;
        this.Cursor = Cursors.Default;
        lblStatus.Text = "آماده";
        lblDuration.Text = (DateTime.Now - dtStart).ToString();
        Application.DoEvents();
        // The summary compares the uploaded count with all invoices built from the file, including
        // any skipped by the memory id check.
        MessageBox.Show(
            $"تعداد {imported} صورتحساب از کل {invoices.Count} صورتحساب یافت شده در فایل اکسل وارد شد.",
            $"ورود موفق {imported} صورتحساب از فایل اکسل - شرکت {wsInfo.Name}",
            MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1,
            MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
    }

    /// <summary>
    /// Posts one invoice as JSON to the workspace saved in settings and returns the server's copy.
    /// Any status other than 200, or any exception, shows a message box and returns null, which the
    /// caller treats as a failure it may retry.
    /// </summary>
    private async Task<IntamediaInvoice?> AddInvoiceAsync(IntamediaInvoice invoice)
    {
        try
        {
            using var client = new HttpClient();
            await MoaddiyanSessionChecker.PrepareClientAsync(client);
            var lRes =
                await client.PostAsync(
                    $"{Settings.Default.ApiUrl}/api/invoice/{Settings.Default.WorkspaceId}",
                    new StringContent(JsonConvert.SerializeObject(invoice), System.Text.Encoding.UTF8,
                        "application/json"));
            if (lRes.StatusCode != HttpStatusCode.OK)
            {
                MessageBox.Show(
                    JsonConvert.DeserializeObject<string>(await lRes.Content.ReadAsStringAsync())!);
                return null;
            }

            lRes.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<IntamediaInvoice>(await lRes.Content.ReadAsStringAsync());
        }
        catch (Exception e)
        {
            MessageBox.Show(e.ToString());
            return null;
        }
    }

    /// <summary>
    /// Posts an array of invoices to the batch endpoint. Success means only a 200 status; the
    /// response body is not read. A failure shows a message and returns false.
    /// </summary>
    private async Task<bool> AddInvoicesAsync(IntamediaInvoice[] invoice)
    {
        try
        {
            using var client = new HttpClient();
            await MoaddiyanSessionChecker.PrepareClientAsync(client);
            var lRes =
                await client.PostAsync(
                    $"{Settings.Default.ApiUrl}/api/invoice/{Settings.Default.WorkspaceId}/batch",
                    new StringContent(JsonConvert.SerializeObject(invoice), System.Text.Encoding.UTF8,
                        "application/json"));
            if (lRes.StatusCode != HttpStatusCode.OK)
            {
                MessageBox.Show(
                    JsonConvert.DeserializeObject<string>(await lRes.Content.ReadAsStringAsync())!);
                return false;
            }

            lRes.EnsureSuccessStatusCode();
            return true;
        }
        catch (Exception e)
        {
            MessageBox.Show(e.ToString());
            return false;
        }
    }

    /// <summary>
    /// Reads the latest invoice of the saved workspace, which ImportExcel uses to continue
    /// numbering and dating. On any status other than 200, or any exception, it shows a message and
    /// returns null.
    /// </summary>
    private async Task<IntamediaInvoice?> GetLastInvoiceAsync()
    {
        try
        {
            using var client = new HttpClient();
            await MoaddiyanSessionChecker.PrepareClientAsync(client);
            var lRes =
                await client.GetAsync(
                    $"{Settings.Default.ApiUrl}/api/invoice/{Settings.Default.WorkspaceId}/last");
            if (lRes.StatusCode != HttpStatusCode.OK)
            {
                MessageBox.Show(
                    JsonConvert.DeserializeObject<string>(await lRes.Content.ReadAsStringAsync())!);
                return null;
            }

            lRes.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<IntamediaInvoice>(await lRes.Content.ReadAsStringAsync());
        }
        catch (Exception e)
        {
            MessageBox.Show(e.ToString());
            return null;
        }
    }

    /// <summary>
    /// Builds one invoice from one row by applying each column mapping in order, so when two
    /// mappings target the same field the later one wins. A row yields at most one item, one
    /// payment and one shipping good; invoices with several items come from the merge in
    /// ImportExcel. Failures are caught and returned as the result's error string with a null
    /// invoice.
    /// </summary>
    private RServiceResult<IntamediaInvoice?> _ImportExcel(Guid workspaceId, Guid userId, ExcelMapping excelMapping,
        object[] rowData,
        bool innoIsDecimal,
        bool recomputeSums, bool isJalali, string dateTimeFormat, bool unitName,
        Dictionary<string, string> invoiceTypeIndicator,
        Dictionary<string, string> invoicePatternIndicator,
        Dictionary<string, string> invoiceSubjectIndicator,
        Dictionary<string, string> invoicePersonTypeIndicator,
        Dictionary<string, string> flightTypeIndicator,
        Dictionary<string, string> paymentTypeIndicator,
        Dictionary<string, string> paymentMeansIndicator)
    {
        try
        {
            // InvoiceNumber 0 and DateTime.MinValue mark a number and date not yet set; the TaxId
            // case and stage 3 of ImportExcel test for them. An empty TaxId passes the memory id
            // check in ImportExcel.
            var invoice = new IntamediaInvoice
            {
                WorkspaceId = workspaceId,
                IntamediaStatus = "",
                RecalculateSums = recomputeSums,
                InvoiceNumber = 0,
                DateTime = DateTime.MinValue,
                TaxId = "",
                SalerEccCode = "",
                BuyerEccCode = null,
                SendBuyerEccCode = true,
                SendBuyerBranchCode = true,
                SendBuyerIdNumber = true,
                SendBuyerPassportNo = true,
                SendBuyerPostalCode = true
            };
            var item = new IntamediaInvoiceItem
            {
                WorkspaceId = workspaceId,
            };
            // The has flags record whether any mapped value landed on the item, payment or
            // shipping good, so a row without such values adds none of them.
            var hasItem = false;
            var payment = new IntamediaInvoicePayment
            {
                WorkspaceId = workspaceId,
            };
            var hasPayment = false;
            var shippingGood = new IntamediaInvoiceShippingGood
            {
                WorkspaceId = workspaceId,
            };
            var hasShippingGood = false;
            foreach (var colMap in excelMapping.Mappings)
            {
                // colIndex stays -1 for a constant mapping, and the date parsing below checks for
                // that.
                int colIndex = -1;

                // A non-empty NoExcelValue makes the mapping a constant: colIndex stays -1 and the
                // same value is applied to every row.
                if (!string.IsNullOrEmpty(colMap.NoExcelValue))
                {
                    //No column in Excel; NoExcelValue is a "pseudo"-column containing the value we should use
                }
                else
                {
                    // A mapping with neither a constant nor a column is ignored.
                    if (string.IsNullOrEmpty(colMap.Column))
                        continue;
                    colIndex = _GetColumnIndexFromName(colMap.Column);
                    // rowData holds only the cells that stage 1 kept, so a column past its end is
                    // read as an empty cell and skipped.
                    if (colIndex >= rowData.Length) /*empty cell*/
                    {
                        continue;
                    }
                    // Only a column name that converts to a negative index reaches this point, and
                    // it fails the whole row.
                    if (colIndex < 0)
                    {
                        return new RServiceResult<IntamediaInvoice?>(null,
                            $@"ستون {colMap.Column} پیدا نشد.");
                    }
                }


                // Cell text is trimmed. An empty value leaves the field at its initial value.
                var val = colIndex == -1 ? colMap.NoExcelValue : (rowData[colIndex]?.ToString()?.Trim() ?? "");
                if (string.IsNullOrEmpty(val))
                    continue;
                switch (colMap.Field)
                {
                    #region ImportFieldType

                    // The number is parsed as decimal digits when innoIsDecimal is set, otherwise
                    // as hexadecimal; for example "1A" gives 26. If the decimal parse fails, the
                    // parameter is switched off and hex is tried. Because the parameter is passed
                    // by value, the switch lasts only for the rest of this row. A failed hex parse
                    // throws and becomes the row's error.
                    case ImportFieldType.InvoiceNumber:
                        invoice.InvoiceNumber = 0;
                        if (innoIsDecimal)
                        {
                            if (long.TryParse(val, out var inno))
                            {
                                invoice.InvoiceNumber = inno;
                            }
                            else
                            {
                                innoIsDecimal = false;
                            }
                        }
                        if (!innoIsDecimal)
                        {
                            invoice.InvoiceNumber = long.Parse(val, System.Globalization.NumberStyles.HexNumber);
                        }
                        break;
                    case ImportFieldType.DateTime:
                    case ImportFieldType.CreateDate:
                    case ImportFieldType.СustomsCottageDate:
                    case ImportFieldType.PaymentDateTime:
                    case ImportFieldType.IntamediaInsertDate:
                    case ImportFieldType.ReferringCancelInvoiceDate:
                    case ImportFieldType.SettlementDateTime:
                        DateTime? dateTime = null;
                        if (isJalali)
                        {
                            // The first attempt reads fixed positions: four year digits, then
                            // two-digit month, day, hour, minute and second, whatever characters
                            // separate them. Missing time parts stay 0, so a date with no time
                            // gives midnight. Any parse or range error is swallowed and the
                            // mapping's format is tried next.
                            var s = val.Trim();
                            var parsed = false;
                            try
                            {
                                //try with 1402/12/23 12:56:12
                                var year = int.Parse(s[..4]);
                                var month = int.Parse(s[5..7]);
                                var day = int.Parse(s[8..10]);
                                var hour = 0;
                                if (s.Length >= 12)
                                {
                                    hour = int.Parse(s[11..13]);
                                }
                                var min = 0;
                                if (s.Length >= 15)
                                {
                                    min = int.Parse(s[14..16]);
                                }
                                var second = 0;
                                if (s.Length >= 18)
                                {
                                    second = int.Parse(s[17..19]);
                                }
                                // PersianDateTime takes the fields as Persian calendar values, and
                                // its DateTime is the Gregorian equivalent stored on the invoice.
                                var pc = new DNTPersianUtils.Core.PersianDateTime(year, month, day, hour, min, second);
                                dateTime = pc.DateTime;
                                parsed = true;
                            }
                            catch
                            {
                            }
                            if (!parsed)
                            {
                                //try with user defined format
                                try
                                {
                                    // The fallback parses with the mapping's format under fa-IR
                                    // with PersianCalendar set, so the year, month and day in the
                                    // text are read as Persian calendar values. A failure ends the
                                    // row with the input and the format in the message.
                                    var culture = new System.Globalization.CultureInfo("fa-IR");
                                    culture.DateTimeFormat.Calendar = new System.Globalization.PersianCalendar();
                                    dateTime = DateTime.ParseExact(s, dateTimeFormat, culture);
                                }
                                catch (Exception ex)
                                {
                                    return new RServiceResult<IntamediaInvoice?>(null,
                                        $"خطای پارس تاریخ، ورودی: {s}, قالب: {dateTimeFormat} - {ex}");
                                }
                            }
                        }
                        else
                        {
                            // For Gregorian sheets, a cell that stage 1 kept as a DateTime is used
                            // by converting it to a string and parsing it back with the current
                            // culture. Text that parses as a number is treated as an OLE
                            // Automation date, the serial day count that Excel stores, where the
                            // fraction is the time of day (x.5 is noon). Anything else must match
                            // dateTimeFormat under en-US, or ParseExact throws and the row fails.
                            if (colIndex != -1 && rowData[colIndex].GetType() == typeof(DateTime))
                            {
                                dateTime = DateTime.Parse(Convert.ToString(rowData[colIndex]));
                            }
                            else if (double.TryParse(val, out var doubleValue))
                            {
                                dateTime = DateTime.FromOADate(doubleValue);
                            }
                            else
                            {
                                dateTime = DateTime.ParseExact(val, dateTimeFormat, new CultureInfo("en-US"));
                            }
                        }
                        if (dateTime == null)
                            continue;
                        // Routes the parsed value to its field. PaymentDateTime fills the payment
                        // without setting hasPayment, so it is attached only when another payment
                        // field is also present.
                        switch (colMap.Field)
                        {
                            case ImportFieldType.DateTime:
                                invoice.DateTime = (DateTime)dateTime;
                                break;
                            case ImportFieldType.CreateDate:
                                invoice.CreateDate = dateTime;
                                break;
                            case ImportFieldType.СustomsCottageDate:
                                invoice.CustomsCottageDate = dateTime;
                                break;
                            case ImportFieldType.PaymentDateTime:
                                payment.DateTime = dateTime;
                                break;
                            case ImportFieldType.IntamediaInsertDate:
                                invoice.IntamediaInsertDate = dateTime;
                                break;
                            case ImportFieldType.ReferringCancelInvoiceDate:
                                invoice.ReferringCancelInvoiceDate = dateTime;
                                break;
                            case ImportFieldType.SettlementDateTime:
                                invoice.SettlementDateTime = dateTime;
                                break;
                        }
                        break;
                    case ImportFieldType.RelatedInvoiceTaxId:
                        invoice.RelatedInvoiceTaxId = val;
                        break;
                    case ImportFieldType.InvoiceType:
                        // The indicator maps each label key to the cell text that stands for it.
                        // The first key whose value equals the cell text exactly is turned into
                        // the enum by the switch. A key outside the switch, or no match, leaves
                        // InvoiceType unset, so the default after the loop may still fill it.
                        foreach (var key in invoiceTypeIndicator.Keys)
                        {
                            if (invoiceTypeIndicator[key] == val)
                            {
                                switch (key)
                                {
                                    case "نوع اول":
                                        invoice.InvoiceType = IntamediaInvoiceType.Type1;
                                        break;
                                    case "نوع دوم":
                                        invoice.InvoiceType = IntamediaInvoiceType.Type2;
                                        break;
                                    case "نوع سوم":
                                        invoice.InvoiceType = IntamediaInvoiceType.Type3;
                                        break;
                                }
                                break;
                            }
                        }
                        break;
                    case ImportFieldType.InvoicePattern:
                        // Same lookup for the pattern. An unmatched value leaves it null, and the
                        // Shop default is applied after the loop.
                        foreach (var key in invoicePatternIndicator.Keys)
                        {
                            if (invoicePatternIndicator[key] == val)
                            {
                                switch (key)
                                {
                                    case "فروش":
                                        invoice.InvoicePattern = IntamediaInvoicePattern.Shop;
                                        break;
                                    case "فروش ارز":
                                        invoice.InvoicePattern = IntamediaInvoicePattern.Exchange;
                                        break;
                                    case "صورتحساب طلا، جواهر و پلاتین":
                                        invoice.InvoicePattern = IntamediaInvoicePattern.Gold;
                                        break;
                                    case "قرارداد پیمانکاری":
                                        invoice.InvoicePattern = IntamediaInvoicePattern.Contract;
                                        break;
                                    case "قبوض خدماتی":
                                        invoice.InvoicePattern = IntamediaInvoicePattern.Bill;
                                        break;
                                    case "بلیط هواپیما":
                                        invoice.InvoicePattern = IntamediaInvoicePattern.FlightTicket;
                                        break;
                                    case "صادرات":
                                        invoice.InvoicePattern = IntamediaInvoicePattern.Export;
                                        break;
                                }
                                break;
                            }
                        }
                        break;
                    case ImportFieldType.InvoiceSubject:
                        // Same lookup for the subject. Only a Main subject triggers the default
                        // type chosen after the loop.
                        foreach (var key in invoiceSubjectIndicator.Keys)
                        {
                            if (invoiceSubjectIndicator[key] == val)
                            {
                                switch (key)
                                {
                                    case "اصلی":
                                        invoice.InvoiceSubject = IntamediaInvoiceSubject.Main;
                                        break;
                                    case "اصلاحی":
                                        invoice.InvoiceSubject = IntamediaInvoiceSubject.Correctional;
                                        break;
                                    case "ابطالی":
                                        invoice.InvoiceSubject = IntamediaInvoiceSubject.Abortive;
                                        break;
                                    case "برگشتی":
                                        invoice.InvoiceSubject = IntamediaInvoiceSubject.Return;
                                        break;
                                }
                                break;
                            }
                        }
                        break;
                    case ImportFieldType.SalerTaxId:
                        invoice.SalerEccCode = val;
                        break;
                    case ImportFieldType.BuyerTaxId:
                        invoice.BuyerEccCode = val;
                        break;
                    case ImportFieldType.TypeOfBuyer:
                        // Same lookup for the buyer's person type. An unmatched value leaves
                        // TypeOfBuyer unchanged.
                        foreach (var key in invoicePersonTypeIndicator.Keys)
                        {
                            if (invoicePersonTypeIndicator[key] == val)
                            {
                                switch (key)
                                {
                                    case "حقیقی":
                                        invoice.TypeOfBuyer = IntamediaPersonType.Real;
                                        break;
                                    case "حقوقی":
                                        invoice.TypeOfBuyer = IntamediaPersonType.Legal;
                                        break;
                                    case "مشارکت مدنی":
                                        invoice.TypeOfBuyer = IntamediaPersonType.Civil;
                                        break;
                                    case "اتباع غیرایرانی":
                                        invoice.TypeOfBuyer = IntamediaPersonType.ForeignNationals;
                                        break;
                                }
                                break;
                            }
                        }
                        break;
                    case ImportFieldType.BuyerIdNo:
                        invoice.BuyerIdNumber = val;
                        break;
                    case ImportFieldType.BuyerPostalCode:
                        invoice.BuyerPostalCode = val;
                        break;
                    case ImportFieldType.SalerBranchCode:
                        // A code longer than four characters is split: the last three characters
                        // become the code and everything before the last four becomes the name, so
                        // the character between them is dropped. Example: "Central-001" gives code
                        // "001" and name "Central".
                        invoice.SalerBranchCode = val;
                        if (invoice.SalerBranchCode.Length > 4)
                        {
                            invoice.SalerBranchCode = val[(val.Length - 3)..].Trim();
                            invoice.SalerBranchName = val[..(val.Length - 4)].Trim();
                        }
                        break;
                    case ImportFieldType.BuyerBranchCode:
                        invoice.BuyerBranchCode = val;
                        if (invoice.BuyerBranchCode.Length > 4)
                        {
                            invoice.BuyerBranchCode = val[(val.Length - 3)..].Trim();
                            invoice.BuyerBranchName = val[..(val.Length - 4)].Trim();
                        }
                        break;
                    case ImportFieldType.BuyerPassportNo:
                        invoice.BuyerPassportNo = val;
                        break;
                    case ImportFieldType.SalerCustomsLicenceNo:
                        invoice.SalerCustomsLicenceNo = val;
                        break;
                    case ImportFieldType.SalerCustomsCode:
                        invoice.SalerCustomsCode = val;
                        break;
                    case ImportFieldType.SalerContractNo:
                        invoice.SalerContractNo = val;
                        break;
                    case ImportFieldType.CustomsCottageNo:
                        invoice.CustomsCottageNo = val;
                        break;
                    case ImportFieldType.BillId:
                        invoice.BillId = val;
                        break;
                    case ImportFieldType.FlightType:
                        // Same label lookup for the flight type. Only the two keys in the switch
                        // set a value.
                        foreach (var key in flightTypeIndicator.Keys)
                        {
                            if (flightTypeIndicator[key] == val)
                            {
                                switch (key)
                                {
                                    case "داخلی":
                                        invoice.FlightType = TadbirTaxService.Models.Intamedia.FlightType.Internal;
                                        break;
                                    case "خارجی":
                                        invoice.FlightType = TadbirTaxService.Models.Intamedia.FlightType.External;
                                        break;
                                }
                                break;
                            }
                        }
                        break;
                    case ImportFieldType.FlightTourAgentEccCode:
                        invoice.FlightTourAgentEccCode = val;
                        break;
                    case ImportFieldType.SumOfItemPriceNotIncludingDiscounts:
                        // Sums are parsed with the current culture. Text that does not parse skips
                        // the field through continue, leaving it unset.
                        if (!decimal.TryParse(val, out var d1))
                            continue;
                        invoice.SumOfItemPriceNotIncludingDiscounts = d1;
                        break;
                    case ImportFieldType.SumOfItemDiscounts:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.SumOfItemDiscounts = d1;
                        break;
                    case ImportFieldType.SumOfItemTotalPriceMinusDiscounts:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.SumOfItemTotalPriceMinusDiscounts = d1;
                        break;
                    case ImportFieldType.SumOfItemValueAddedPrices:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.SumOfItemValueAddedPrices = d1;
                        break;
                    case ImportFieldType.SumOfItemOtherTaxes:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.SumOfItemOtherTaxes = d1;
                        break;
                    case ImportFieldType.TotalBill:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.TotalBill = d1;
                        break;
                    case ImportFieldType.SumofItemNetWeightInCustoms:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.SumofItemNetWeightInCustoms = d1;
                        break;
                    case ImportFieldType.SumOfCustomsClaimedPriceInRials:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.SumOfCustomsClaimedPriceInRials = d1;
                        break;
                    case ImportFieldType.SumOfCustomsClaimedPriceInCurrency:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.SumOfCustomsClaimedPriceInCurrency = d1;
                        break;
                    case ImportFieldType.PaymentType:
                        // Same label lookup for the payment type. An unmatched value leaves
                        // PaymentType unchanged.
                        foreach (var key in paymentTypeIndicator.Keys)
                        {
                            if (paymentTypeIndicator[key] == val)
                            {
                                switch (key)
                                {
                                    case "نقدی":
                                        invoice.PaymentType = IntamediaInvoicePaymentType.Cash;
                                        break;
                                    case "نسیه":
                                        invoice.PaymentType = IntamediaInvoicePaymentType.InDebt;
                                        break;
                                    case "نقدی / نسیه":
                                        invoice.PaymentType = IntamediaInvoicePaymentType.Both;
                                        break;
                                }
                                break;
                            }
                        }
                        break;
                    case ImportFieldType.CashPartOfPayments:
                        // A value that parses replaces the field, and a negative result is cleared
                        // to null, so -5 ends as null. Text that does not parse leaves the earlier
                        // value in place.
                        if (decimal.TryParse(val, out d1))
                            invoice.CashPartOfPayments = d1;
                        if (invoice.CashPartOfPayments == null)
                            continue;
                        if (invoice.CashPartOfPayments < 0)
                        {
                            invoice.CashPartOfPayments = null;
                        }
                        break;
                    case ImportFieldType.InDebtPartOfPayments:
                        if (decimal.TryParse(val, out d1))
                            invoice.InDebtPartOfPayments = d1;
                        if (invoice.InDebtPartOfPayments == null)
                            continue;
                        if (invoice.InDebtPartOfPayments < 0)
                        {
                            invoice.InDebtPartOfPayments = null;
                        }
                        break;
                    case ImportFieldType.TotalValueAddedPricePartOfCashPayment:
                        if (decimal.TryParse(val, out d1))
                            invoice.TotalValueAddedPricePartOfCashPayment = d1;
                        if (invoice.TotalValueAddedPricePartOfCashPayment == null)
                            continue;
                        if (invoice.TotalValueAddedPricePartOfCashPayment < 0)
                        {
                            invoice.TotalValueAddedPricePartOfCashPayment = null;
                        }
                        break;
                    case ImportFieldType.Tax17:
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        invoice.Tax17 = d1;
                        break;
                    case ImportFieldType.InternalRefNumber:
                        invoice.InternalRefNumber = val;
                        break;
                    // Every item field writes to this row's single item and sets hasItem. When a
                    // numeric parse fails, the inner switch breaks before the assignment, which
                    // skips the field just as continue does elsewhere.
                    case ImportFieldType.ItemStuffId:
                    case ImportFieldType.ItemDescription:
                    case ImportFieldType.ItemAmount:
                    case ImportFieldType.MeasurementUnitCode:
                    case ImportFieldType.ItemNetWeightInCustoms:
                    case ImportFieldType.ItemUnitPrice:
                    case ImportFieldType.ItemUnitPriceInCurrency:
                    case ImportFieldType.IntamediaCurrencyCode:
                    case ImportFieldType.CurrencyExchangeRateInRial:
                    case ImportFieldType.ItemCustomsClaimedPriceInRials:
                    case ImportFieldType.ItemCustomsClaimedPriceInCurrency:
                    case ImportFieldType.ItemAmountByUnitPrice:
                    case ImportFieldType.ItemDiscount:
                    case ImportFieldType.ItemAmountByUnitPriceMinusDiscount:
                    case ImportFieldType.ItemValueAddedTaxRateInPercent:
                    case ImportFieldType.ItemValueAddedTaxRateInPercentByAmountByUnitPriceMinusDiscountDiv100:
                    case ImportFieldType.ItemOtherTax1Description:
                    case ImportFieldType.ItemOtherTax1RateInPercent:
                    case ImportFieldType.ItemOtherTax1RateInPercentByAmountByUnitPriceMinusDiscountDiv100:
                    case ImportFieldType.ItemOtherTax2Description:
                    case ImportFieldType.ItemOtherTax2RateInPercent:
                    case ImportFieldType.ItemOtherTax2RateInPercentByAmountByUnitPriceMinusDiscountDiv100:
                    case ImportFieldType.ItemGoldConstructionCost:
                    case ImportFieldType.ItemGoldSalerProfit:
                    case ImportFieldType.ItemGoldBrokerShare:
                    case ImportFieldType.ItemGoldConstructionCostPlusGoldSalerProfitPlusGoldBrokerShare:
                    case ImportFieldType.ItemFinalPrice:
                    case ImportFieldType.ItemFinalPriceByInvoiceCashPartOfPaymentsDivInvoiceSumOfItemTotalPriceMinusDiscounts:
                    case ImportFieldType.ItemValueAddedTaxPartOfPayment:
                    case ImportFieldType.ItemIntamediaUniqueContractNumber:
                    case ImportFieldType.ItemGoldKarat:
                    case ImportFieldType.ItemCurrencySalesProfitInRials:
                        switch (colMap.Field)
                        {
                            case ImportFieldType.ItemStuffId:
                                item.StuffId = val;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemDescription:
                                item.Description = val;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemAmount:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.Amount = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.MeasurementUnitCode:
                                // With unitName on, the cell holds a unit name and its code is
                                // looked up; an unknown name sets neither code nor name. With it
                                // off, the cell is the code and the name is looked up, or null if
                                // the code is unknown. In both cases hasItem is set.
                                if (unitName)
                                {
                                    if (IntamediaMeasurementUnit.Units.Any(u => u.Name == val))
                                    {
                                        item.MeasurementUnitCode = IntamediaMeasurementUnit.Units.Where(u => u.Name == val).First().Code;
                                        item.MeasurementUnitName = val;
                                    }
                                }
                                else
                                {
                                    item.MeasurementUnitCode = val;
                                    item.MeasurementUnitName = IntamediaMeasurementUnit.Units.Any(u => u.Code == item.MeasurementUnitCode)
                                        ? IntamediaMeasurementUnit.Units.Where(u => u.Code == item.MeasurementUnitCode).First().Name
                                        : null;
                                }
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemNetWeightInCustoms:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.NetWeightInCustoms = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemUnitPrice:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                // The unit price keeps only its whole part, so 1234.99 becomes
                                // 1234.
                                item.UnitPrice = Math.Truncate(d1);
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemUnitPriceInCurrency:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.UnitPriceInCurrency = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.IntamediaCurrencyCode:
                                item.IntamediaCurrencyCode = val;
                                hasItem = true;
                                break;
                            case ImportFieldType.CurrencyExchangeRateInRial:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.CurrencyExchangeRateInRial = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemCustomsClaimedPriceInRials:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.CustomsClaimedPriceInRials = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemCustomsClaimedPriceInCurrency:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.CustomsClaimedPriceInCurrency = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemAmountByUnitPrice:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.AmountByUnitPrice = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemDiscount:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.Discount = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemAmountByUnitPriceMinusDiscount:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.AmountByUnitPriceMinusDiscount = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemValueAddedTaxRateInPercent:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.ValueAddedTaxRateInPercent = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemValueAddedTaxRateInPercentByAmountByUnitPriceMinusDiscountDiv100:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.ValueAddedTaxRateInPercentByAmountByUnitPriceMinusDiscountDiv100 = decimal.Parse(val);
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemOtherTax1Description:
                                item.OtherTax1Description = val;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemOtherTax1RateInPercent:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.OtherTax1RateInPercent = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemOtherTax1RateInPercentByAmountByUnitPriceMinusDiscountDiv100:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.OtherTax1RateInPercentByAmountByUnitPriceMinusDiscountDiv100 = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemOtherTax2Description:
                                item.OtherTax2Description = val;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemOtherTax2RateInPercent:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.OtherTax2RateInPercent = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemOtherTax2RateInPercentByAmountByUnitPriceMinusDiscountDiv100:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.OtherTax2RateInPercentByAmountByUnitPriceMinusDiscountDiv100 = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemGoldConstructionCost:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.GoldConstructionCost = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemGoldSalerProfit:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.GoldSalerProfit = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemGoldBrokerShare:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.GoldBrokerShare = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemGoldConstructionCostPlusGoldSalerProfitPlusGoldBrokerShare:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.GoldConstructionCostPlusGoldSalerProfitPlusGoldBrokerShare = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemFinalPrice:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.FinalPrice = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemFinalPriceByInvoiceCashPartOfPaymentsDivInvoiceSumOfItemTotalPriceMinusDiscounts:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.FinalPriceByInvoiceCashPartOfPaymentsDivInvoiceSumOfItemTotalPriceMinusDiscounts = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemValueAddedTaxPartOfPayment:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.ValueAddedTaxPartOfPayment = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemIntamediaUniqueContractNumber:
                                item.IntamediaUniqueContractNumber = val;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemGoldKarat:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.GoldKarat = d1;
                                hasItem = true;
                                break;
                            case ImportFieldType.ItemCurrencySalesProfitInRials:
                                if (!decimal.TryParse(val, out d1))
                                    break;
                                item.CurrencySalesProfitInRials = d1;
                                hasItem = true;
                                break;
                        }
                        break;
                    case ImportFieldType.PaymentValue:
                        // The payment value must parse as a plain integer within the range of
                        // long. Text with a decimal point or a thousands separator, such as
                        // "1500.50" or "1,500", skips the field.
                        if (!long.TryParse(val, out var l1))
                            continue;
                        payment.Value = l1;
                        hasPayment = true;
                        break;
                    case ImportFieldType.PaymentMeans:
                        // Same label lookup for the means of payment. hasPayment is set even when
                        // nothing matches, so the payment is attached anyway.
                        foreach (var key in paymentMeansIndicator.Keys)
                        {
                            if (paymentMeansIndicator[key] == val)
                            {
                                switch (key)
                                {
                                    case "چک":
                                        payment.PaymentMeans = IntamediaPaymentMeans.Check;
                                        break;
                                    case "تهاتر":
                                        payment.PaymentMeans = IntamediaPaymentMeans.ClearingCheck;
                                        break;
                                    case "وجه نقد":
                                        payment.PaymentMeans = IntamediaPaymentMeans.Cash;
                                        break;
                                    case "POS":
                                        payment.PaymentMeans = IntamediaPaymentMeans.POS;
                                        break;
                                    case "درگاه پرداخت اینترنتی":
                                        payment.PaymentMeans = IntamediaPaymentMeans.WebGateway;
                                        break;
                                    case "کارت به کارت":
                                        payment.PaymentMeans = IntamediaPaymentMeans.CardTransfer;
                                        break;
                                    case "انتقال به حساب":
                                        payment.PaymentMeans = IntamediaPaymentMeans.Account;
                                        break;
                                    case "سایر":
                                        payment.PaymentMeans = IntamediaPaymentMeans.Other;
                                        break;
                                }
                                break;
                            }
                        }
                        hasPayment = true;
                        break;
                    case ImportFieldType.PaymentSwitchNo:
                        payment.SwitchNo = val;
                        hasPayment = true;
                        break;
                    case ImportFieldType.PaymentAcceptingCompanyNo:
                        payment.AcceptingCompanyNo = val;
                        hasPayment = true;
                        break;
                    case ImportFieldType.PaymentTerminalNo:
                        payment.TerminalNo = val;
                        hasPayment = true;
                        break;
                    case ImportFieldType.PaymentTrackingNo:
                        payment.TrackingNo = val;
                        hasPayment = true;
                        break;
                    case ImportFieldType.PaymentCardNo:
                        payment.CardNo = val;
                        hasPayment = true;
                        break;
                    case ImportFieldType.PaymentPersonIdNo:
                        payment.PersonIdNo = val;
                        hasPayment = true;
                        break;
                    case ImportFieldType.TaxId:
                        // DecomposeTaxId supplies the number and the date only where they are
                        // still unset when this mapping is reached. A TaxId mapped before
                        // InvoiceNumber or DateTime can therefore be overwritten by those later
                        // mappings, while one mapped after them only fills gaps.
                        invoice.TaxId = val;
                        if (invoice.InvoiceNumber == 0 || invoice.DateTime == DateTime.MinValue)
                        {
                            //Decompose
                            var p = IntamediaInvoice.DecomposeTaxId(invoice.TaxId);
                            if (invoice.InvoiceNumber == 0)
                            {
                                invoice.InvoiceNumber = p.InvoiceNumber;
                            }
                            if (invoice.DateTime == DateTime.MinValue)
                            {
                                invoice.DateTime = p.DateTime;
                            }
                        }
                        break;
                    case ImportFieldType.BuyerName:
                        invoice.BuyerName = val;
                        break;
                    case ImportFieldType.AdditionalNote:
                        invoice.AdditionalNote = val;
                        break;
                    case ImportFieldType.PrintNote:
                        invoice.PrintNote = val;
                        break;
                    case ImportFieldType.PostSendStatus:
                        // The parsed integer is cast straight to IntamediaPostSendStatus.
                        if (!int.TryParse(val, out var i1))
                            continue;
                        invoice.PostSendStatus = (IntamediaPostSendStatus)i1;
                        break;
                    case ImportFieldType.PostSendStatusText:
                        // Line breaks are removed before the exact text match. Unmatched text is
                        // still stored in PostSendStatusText, and PostSendStatus stays as it was.
                        invoice.PostSendStatusText = val.Replace("\r", "").Replace("\n", "");
                        switch (invoice.PostSendStatusText)
                        {
                            case @"عدم امکان واکنش":
                                invoice.PostSendStatus = IntamediaPostSendStatus.UnableToReact;
                                break;
                            case @"باطل شده":
                                invoice.PostSendStatus = IntamediaPostSendStatus.Cancelled;
                                break;
                            case @"تایید سیستمی":
                                invoice.PostSendStatus = IntamediaPostSendStatus.SystemApproved;
                                break;
                            case @"عدم نیاز به واکنش":
                                invoice.PostSendStatus = IntamediaPostSendStatus.NoReactionNeeded;
                                break;
                            case @"تایید شده":
                                invoice.PostSendStatus = IntamediaPostSendStatus.Approved;
                                break;
                            case @"در انتظار واکنش":
                                invoice.PostSendStatus = IntamediaPostSendStatus.AwaitingReaction;
                                break;
                            case @"رد شده":
                                invoice.PostSendStatus = IntamediaPostSendStatus.Rejected;
                                break;
                        }
                        break;
                    case ImportFieldType.IntamediaSalerRole:
                        invoice.IntamediaSalerRole = val;
                        break;
                    case ImportFieldType.BuyerBranchName:
                        invoice.BuyerBranchName = val;
                        break;
                    case ImportFieldType.BuyerBrandName:
                        invoice.BuyerBrandName = val;
                        break;
                    case ImportFieldType.SalerYearAndPeriod:
                        invoice.SalerYearAndPeriod = val;
                        break;
                    case ImportFieldType.ItemCurrencySalesPurchaseInRials:
                        // This field and the next are handled outside the grouped item switch, so
                        // a parse failure skips them with continue. The next one must be a whole
                        // number that fits in a long.
                        if (!decimal.TryParse(val, out d1))
                            continue;
                        item.CurrencySalesPurchaseInRials = d1;
                        hasItem = true;
                        break;
                    case ImportFieldType.ItemCurrencySalesVatReferenceOrProfitInRials:
                        if (!long.TryParse(val, out l1))
                            continue;
                        item.CurrencySalesVatReferenceOrProfitInRials = l1;
                        hasItem = true;
                        break;
                    case ImportFieldType.LoadingNo:
                        invoice.LoadingNo = val;
                        break;
                    case ImportFieldType.LoadingReferenceNo:
                        invoice.LoadingReferenceNo = val;
                        break;
                    case ImportFieldType.OriginCountry:
                        // The code is stored even when it is unknown. The name is filled only for
                        // a code found in IntamediaCountry.Countries, where Single requires the
                        // code to appear exactly once.
                        invoice.OriginCountryCode = val;
                        if (!IntamediaCountry.Countries.Any(c => c.Code == invoice.OriginCountryCode))
                            continue;
                        invoice.OriginCountryName = IntamediaCountry.Countries.Where(c => c.Code == invoice.OriginCountryCode).Single().Name;
                        break;
                    case ImportFieldType.OriginCity:
                        // Same as the country lookup, against IntamediaCity.Cities.
                        invoice.OriginCityCode = val;
                        if (!IntamediaCity.Cities.Any(c => c.Code == invoice.OriginCityCode))
                            continue;
                        invoice.OriginCityName = IntamediaCity.Cities.Where(c => c.Code == invoice.OriginCityCode).Single().Name;
                        break;
                    case ImportFieldType.DestinationCountry:
                        invoice.DestinationCountryCode = val;
                        if (!IntamediaCountry.Countries.Any(c => c.Code == invoice.DestinationCountryCode))
                            continue;
                        invoice.DestinationCountryName = IntamediaCountry.Countries.Where(c => c.Code == invoice.DestinationCountryCode).Single().Name;
                        break;
                    case ImportFieldType.DestinationCity:
                        invoice.DestinationCityCode = val;
                        if (!IntamediaCity.Cities.Any(c => c.Code == invoice.DestinationCityCode))
                            continue;
                        invoice.DestinationCityName = IntamediaCity.Cities.Where(c => c.Code == invoice.DestinationCityCode).Single().Name;
                        break;
                    case ImportFieldType.TransmitterId:
                        invoice.TransmitterId = val;
                        break;
                    case ImportFieldType.ReceiverId:
                        invoice.ReceiverId = val;
                        break;
                    case ImportFieldType.LoadingType:
                        if (!int.TryParse(val, out i1))
                            continue;
                        // The parsed integer is cast straight to the loading type enum.
                        invoice.LoadingType = (TadbirTaxService.Models.Intamedia.IntamediaInvoiceLoadingType)i1;
                        break;
                    case ImportFieldType.ContainerNo:
                        invoice.ContainerNo = val;
                        break;
                    case ImportFieldType.DriverId:
                        invoice.DriverId = val;
                        break;
                    case ImportFieldType.AnnouncementSalesNumber:
                        invoice.AnnouncementSalesNumber = val;
                        break;
                    case ImportFieldType.ShippingGoodStuffId:
                        shippingGood.StuffId = val;
                        hasShippingGood = true;
                        break;
                    case ImportFieldType.ShippingGoodDescription:
                        shippingGood.Description = val;
                        hasShippingGood = true;
                        break;
                        #endregion
                }
            }
            // Items always receives a list, empty when the row had no item values, so the merge in
            // ImportExcel can add to it. Payments and ShippingGoods are assigned only when the row
            // supplied values for them.
            if (hasItem)
            {
                invoice.Items = new List<IntamediaInvoiceItem> { item };
            }
            else
            {
                invoice.Items = new List<IntamediaInvoiceItem>();
            }
            if (hasPayment)
            {
                invoice.Payments = new List<IntamediaInvoicePayment> { payment };
            }
            if (hasShippingGood)
            {
                invoice.ShippingGoods = new List<IntamediaInvoiceShippingGood> { shippingGood };
            }

            //افتراضی
            //نوع صورتحساب: نوع دوم
            if (invoice.InvoiceType == null && invoice.InvoiceSubject == IntamediaInvoiceSubject.Main)
            {
                // For a Main invoice that got no type from the row, the buyer code decides: with
                // no BuyerEccCode the type is Type2, and with any buyer code it is Type1.
                if (string.IsNullOrEmpty(invoice.BuyerEccCode))
                {
                    invoice.InvoiceType = IntamediaInvoiceType.Type2;
                }
                else
                {
                    invoice.InvoiceType = IntamediaInvoiceType.Type1;
                }
            }
            // A row with no matched pattern is imported as a Shop invoice.
            if (invoice.InvoicePattern == null)
            {
                invoice.InvoicePattern = IntamediaInvoicePattern.Shop;
            }
            return new RServiceResult<IntamediaInvoice?>(invoice, "");
        }
        catch (Exception exception)
        {
            // Any exception, such as a failed parse or a Single over the lookup tables, returns a
            // null invoice with the exception text. ImportExcel shows that text with the row's
            // position.
            return new RServiceResult<IntamediaInvoice?>(null, exception.ToString());
        }
    }
}
