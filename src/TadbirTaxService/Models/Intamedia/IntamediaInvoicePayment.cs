/*
 * One payment against an invoice, with Value held as a long unlike the decimal item amounts; the
 * import leaves PaymentMeans null when the cell matches no known label.
 */
namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A payment made against an invoice.
/// </summary>
public class IntamediaInvoicePayment
{
    public Guid WorkspaceId { get; set; }
    public long Value { get; set; }
    public IntamediaPaymentMeans? PaymentMeans { get; set; }
    public DateTime? DateTime { get; set; }
    public string? SwitchNo { get; set; }
    public string? AcceptingCompanyNo { get; set; }
    public string? TerminalNo { get; set; }
    public string? TrackingNo { get; set; }
    public string? CardNo { get; set; }
    public string? PersonIdNo { get; set; }
}
