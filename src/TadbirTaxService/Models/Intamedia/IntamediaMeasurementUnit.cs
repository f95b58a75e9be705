namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A measurement unit of the tax-invoice service, by its code and name.
/// </summary>
public class IntamediaMeasurementUnit
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";

    public static readonly IntamediaMeasurementUnit[] Units = Array.Empty<IntamediaMeasurementUnit>();
}
