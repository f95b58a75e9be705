namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A city of the tax-invoice service, by its code and name.
/// </summary>
public class IntamediaCity
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";

    public static readonly IntamediaCity[] Cities = Array.Empty<IntamediaCity>();
}
