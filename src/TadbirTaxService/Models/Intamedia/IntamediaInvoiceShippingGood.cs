namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A good that an invoice ships.
/// </summary>
public class IntamediaInvoiceShippingGood
{
    public Guid WorkspaceId { get; set; }
    public string? StuffId { get; set; }
    public string? Description { get; set; }
}
