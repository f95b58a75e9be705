/*
 * Exercises sign-in, workspace and mapping choice, and sign-out through the real forms against a
 * fresh TestServer. Each step is checked by what the user is told, through MessageBoxes, and by
 * what ends up in Settings. Every test relies on TestServer clearing the stored session, so any
 * value found there was written by the step under test. The sign-out test also calls the service
 * directly afterwards, to show the old token no longer works there.
 */
using ExcelMoaddiyan.Properties;
using Newtonsoft.Json;
using RSecurityBackend.Models.Auth.ViewModels;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ExcelMoaddiyan.Tests;

/// <summary>
/// Sign-in, workspaces, mappings and sign-out against the stand-in service.
/// </summary>
public class OnlineJobsTests
{
    /// <summary>
    /// Turns combo box items into their display strings for comparison.
    /// </summary>
    private static string[] Names(System.Collections.IList items) => items.Cast<object>().Select(i => i.ToString()).ToArray();

    [Fact]
    public void SignInStoresTheSessionOnlyForTheRightPassword()
    {
        using var server = new TestServer();
        Ui.Run(() =>
        {
            using var boxes = new MessageBoxes();
            using var login = new LoginForm();
            login.Show();
            Ui.Get<TextBox>(login, "txtUsername").Text = "demo";
            Ui.Get<TextBox>(login, "txtPassword").Text = "wrong";
            Ui.Get<Button>(login, "btnLogin").PerformClick();
            Ui.PumpUntilIdle(login);

            // A wrong password gives one message, keeps the form open and stores nothing.
            Assert.Equal(new[] { "نام کاربری یا گذرواژه نادرست است." }, boxes.Shown);
            Assert.True(login.Visible);
            Assert.Equal("", Settings.Default.Token);
            Assert.Equal("", Settings.Default.LoggenOnUserJson);

            Ui.Get<TextBox>(login, "txtPassword").Text = "demo1234";
            Ui.Get<Button>(login, "btnLogin").PerformClick();
            // Success closes the dialog with OK; pumping until then lets the sign-in round trip
            // finish.
            Ui.PumpUntil(() => login.DialogResult == DialogResult.OK);

            // The token and session ID in Settings match the fields of the stored user JSON.
            var user = JsonConvert.DeserializeObject<LoggedOnUserModel>(Settings.Default.LoggenOnUserJson)!;
            Assert.Equal(new Guid("6d1f0c1e-8a42-4a6e-9b0e-2f4a1c7d9e01"), user.User.Id);
            Assert.Equal(user.Token, Settings.Default.Token);
            Assert.Equal(user.SessionId, Settings.Default.SessionId);
            Assert.NotEqual(Guid.Empty, user.SessionId);
        });
    }

    [Fact]
    public void WorkspacesAreFetchedCachedAndRefreshedOnce()
    {
        using var server = new TestServer();
        Ui.Run(() =>
        {
            Ui.SignIn();
            using (var first = new MainForm())
            {
                first.Show();
                Ui.PumpUntilIdle(first);
                var box = Ui.Get<ToolStripComboBox>(first, "cmbWorkspace");
                Assert.Equal(new[] { "شرکت نمونهٔ یکم", "شرکت نمونهٔ دوم" }, Names(box.Items));
                // The first workspace is selected and its ID saved, and the whole list is cached
                // as JSON.
                Assert.Equal(0, box.SelectedIndex);
                Assert.Equal(TestServer.FirstWorkspaceId, Settings.Default.WorkspaceId);
                Assert.Contains("شرکت نمونهٔ دوم", Settings.Default.WorkspacesJson);
            }

            // A later start reads the cache, not the service, and selects the stored workspace.
            Settings.Default.WorkspacesJson = Settings.Default.WorkspacesJson.Replace("شرکت نمونهٔ دوم", "از حافظه");
            Settings.Default.WorkspaceId = TestServer.SecondWorkspaceId;
            using var later = new MainForm();
            later.Show();
            Ui.PumpUntilIdle(later);
            var workspaces = Ui.Get<ToolStripComboBox>(later, "cmbWorkspace");
            Assert.Equal(new[] { "شرکت نمونهٔ یکم", "از حافظه" }, Names(workspaces.Items));
            // Index 1 comes from the stored WorkspaceId, not from the order of the list.
            Assert.Equal(1, workspaces.SelectedIndex);

            Ui.Get<ToolStripButton>(later, "btnRefreshWorkspaces").PerformClick();
            Ui.PumpUntilIdle(later);
            // Refresh fetches the list again and restores the service's names, while the second
            // workspace stays chosen.
            Assert.Equal(new[] { "شرکت نمونهٔ یکم", "شرکت نمونهٔ دوم" }, Names(workspaces.Items));
            Assert.Equal(TestServer.SecondWorkspaceId, Settings.Default.WorkspaceId);
        });
    }

    [Fact]
    public void MappingsFollowTheChosenWorkspace()
    {
        using var server = new TestServer();
        Ui.Run(() =>
        {
            Ui.SignIn();
            // A stored MappingId selects that mapping at start, here the second of the two.
            Settings.Default.MappingId = TestServer.GregorianMappingId;
            using var boxes = new MessageBoxes();
            using var form = new MainForm();
            form.Show();
            Ui.PumpUntilIdle(form);
            var mappings = Ui.Get<ComboBox>(form, "cmbMapping");
            Assert.Equal(new[] { "فروش روزانه - تاریخ شمسی، واحد با نام", "فروش روزانه - تاریخ میلادی، شماره‌گذاری دوباره" }, Names(mappings.Items));
            Assert.Equal(1, mappings.SelectedIndex);

            mappings.SelectedIndex = 0;
            // Choosing a mapping saves its ID at once.
            Assert.Equal(TestServer.JalaliMappingId, Settings.Default.MappingId);

            Ui.Get<ToolStripComboBox>(form, "cmbWorkspace").SelectedIndex = 1;
            Ui.PumpUntilIdle(form);
            Assert.Equal(TestServer.SecondWorkspaceId, Settings.Default.WorkspaceId);
            // The second workspace has one mapping. Switching reloads the list, selects that
            // mapping and saves its ID in place of the earlier one.
            Assert.Equal(new[] { "فروش - تاریخ شمسی" }, Names(mappings.Items));
            Assert.Equal(0, mappings.SelectedIndex);
            Assert.Equal(new Guid("b2d4f6a8-1c3e-4a5b-9d7f-0e2a4c6e8a03"), Settings.Default.MappingId);

            Ui.Get<Button>(form, "btnRefreshMappings").PerformClick();
            Ui.PumpUntilIdle(form);
            // Refreshing the mappings reloads the same single entry.
            Assert.Equal(new[] { "فروش - تاریخ شمسی" }, Names(mappings.Items));

            Ui.Get<Button>(form, "btnAddMapping").PerformClick();
            Ui.PumpUntilIdle(form);
            // The add button creates nothing here and only shows a message pointing elsewhere.
            Assert.Equal(new[] { "برای افزودن نگاشت از طریق تدبیر مؤدیان وب یا اندروید اقدام فرمایید." }, boxes.Shown);
        });
    }

    [Fact]
    public void SignOutEndsTheSessionOnlyAfterYesAndTheServiceAgreeing()
    {
        using var server = new TestServer();
        // Declared outside the lambda so the token can be checked against the service after the
        // form is gone.
        var token = "";
        Ui.Run(() =>
        {
            Ui.SignIn();
            token = Settings.Default.Token;
            var sessionId = Settings.Default.SessionId;
            using var boxes = new MessageBoxes(DialogResult.No, DialogResult.Yes, DialogResult.OK, DialogResult.Yes);
            using var form = new MainForm();
            form.Show();
            Ui.PumpUntilIdle(form);
            var logout = Ui.Get<ToolStripButton>(form, "btnLogout");

            logout.PerformClick();
            Ui.PumpUntilIdle(form);
            // Answering No to the first question ends sign-out with that single box, and the token
            // is kept.
            Assert.Single(boxes.Shown);
            Assert.Equal(token, Settings.Default.Token);

            // The service refuses to end a session that it doesn't know.
            Settings.Default.SessionId = Guid.NewGuid();
            logout.PerformClick();
            Ui.PumpUntilIdle(form);
            // Even after the user agrees, the service's refusal leaves the local session as it
            // was.
            Assert.Equal("نشست یافت نشد.", boxes.Shown[2]);
            Assert.Equal(token, Settings.Default.Token);

            Settings.Default.SessionId = sessionId;
            logout.PerformClick();
            // With the real session the service agrees, and every session setting is cleared.
            Ui.PumpUntil(() => Settings.Default.Token == "");
            Assert.Equal("", Settings.Default.LoggenOnUserJson);
            Assert.Equal(Guid.Empty, Settings.Default.SessionId);
        });

        using var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", token);
        // The old token is now refused by the service itself, so sign-out ended the session there
        // and not only locally.
        Assert.Equal(HttpStatusCode.Unauthorized,
            client.GetAsync($"{server.Url}/api/workspace/ex?onlyActive=true&onlyOwned=false&onlyMember=false").Result.StatusCode);
    }
}
