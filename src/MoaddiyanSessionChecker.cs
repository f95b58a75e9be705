using ExcelMoaddiyan.Properties;
using System.Net.Http.Headers;

namespace ExcelMoaddiyan;

/// <summary>
/// Prepares an HttpClient for the tax-invoice web service with the stored session's token.
/// </summary>
public static class MoaddiyanSessionChecker
{
    public static Task PrepareClientAsync(HttpClient client)
    {
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Settings.Default.Token);
        return Task.CompletedTask;
    }
}
