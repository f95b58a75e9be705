/*
 * Signs the user in by posting the typed username and password as JSON to the login endpoint under
 * Settings.Default.ApiUrl. On success it saves the returned user JSON, token and session id to the
 * application settings and closes with DialogResult.OK; on any failure the form stays open.
 */
using ExcelMoaddiyan.Properties;
using Newtonsoft.Json;
using RSecurityBackend.Models.Auth.ViewModels;
using System.Net;

namespace ExcelMoaddiyan;

public partial class LoginForm : Form
{
    public LoginForm()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Signs in at the service. On success the user, the token and the session are stored and the
    /// form closes with OK; otherwise the service's message is shown and the form stays open.
    /// </summary>
    private async void btnLogin_Click(object sender, EventArgs e)
    {
        // The whole form is disabled for the request, so neither Enter on the accept button nor a
        // second click can send a second login. DoEvents lets the wait cursor paint before the
        // await.
        Enabled = false;
        this.Cursor = Cursors.WaitCursor;
        Application.DoEvents();
        try
        {
            using var client = new HttpClient();
            var lRes =
                await client.PostAsync(
                    $"{Settings.Default.ApiUrl}/api/users/login",
                    new StringContent(JsonConvert.SerializeObject(new { username = txtUsername.Text, password = txtPassword.Text }),
                        System.Text.Encoding.UTF8, "application/json"));
            this.Cursor = Cursors.Default;
            Enabled = true;
            if (lRes.StatusCode != HttpStatusCode.OK)
            {
                // A failed login's body is read as a JSON string; a body that is not one throws
                // here, and the catch shows that exception instead.
                MessageBox.Show(
                    JsonConvert.DeserializeObject<string>(await lRes.Content.ReadAsStringAsync())!);
            }
            else
            {
                var json = await lRes.Content.ReadAsStringAsync();
                var loggedOnUser = JsonConvert.DeserializeObject<LoggedOnUserModel>(json)!;
                Settings.Default.LoggenOnUserJson = json;
                Settings.Default.Token = loggedOnUser.Token;
                Settings.Default.SessionId = loggedOnUser.SessionId;
                Settings.Default.Save();
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        catch (Exception exception)
        {
            this.Cursor = Cursors.Default;
            Enabled = true;
            MessageBox.Show(exception.ToString());
        }
    }
}
