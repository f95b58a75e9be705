namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A measurement unit of the tax-invoice service, by its code and name.
/// </summary>
public class IntamediaMeasurementUnit
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";

    /// <summary>
    /// Common measurement units, in which the import finds one by name or by code.
    /// </summary>
    public static readonly IntamediaMeasurementUnit[] Units =
    {
        new() { Code = "1627", Name = "عدد" },
        new() { Code = "164", Name = "کیلوگرم" },
        new() { Code = "165", Name = "متر" },
        new() { Code = "1612", Name = "لیتر" },
        new() { Code = "1618", Name = "بسته" },
        new() { Code = "1628", Name = "جفت" },
        new() { Code = "1631", Name = "ساعت" },
    };
}
