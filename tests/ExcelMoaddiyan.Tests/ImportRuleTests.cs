/*
 * Checks the import rules one row at a time by calling MainForm's private _ImportExcel and
 * _GetColumnIndexFromName through reflection. The first Read helper places the listed fields in
 * columns A, B, C and so on; the letter comes from 'A' plus the field's position, so only 26
 * fields get a letter name. Read returns the RServiceResult, whose Result holds the invoice and
 * whose ExceptionString holds an error. The last test calls IntamediaInvoice.AutoFix directly.
 */
using RSecurityBackend.Models.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using TadbirTaxService.Models.Import;
using TadbirTaxService.Models.Intamedia;

namespace ExcelMoaddiyan.Tests;

/// <summary>
/// The rules that the import rests on, read row by row through MainForm._ImportExcel.
/// </summary>
public class ImportRuleTests
{
    /// <summary>
    /// Label-to-code tables passed as the last seven arguments. The tests expect a cell to match a
    /// table's value, so "3" gives Type3, and for Means the value under the key POS gives
    /// IntamediaPaymentMeans.POS.
    /// </summary>
    private static readonly Dictionary<string, string> Types = new() { ["نوع اول"] = "1", ["نوع دوم"] = "2", ["نوع سوم"] = "3" };
    private static readonly Dictionary<string, string> Patterns = new() { ["فروش"] = "1", ["صادرات"] = "7" };
    private static readonly Dictionary<string, string> Subjects = new() { ["اصلی"] = "1", ["اصلاحی"] = "2" };
    private static readonly Dictionary<string, string> People = new() { ["حقیقی"] = "1", ["حقوقی"] = "2" };
    private static readonly Dictionary<string, string> Flights = new() { ["داخلی"] = "1" };
    private static readonly Dictionary<string, string> PaymentTypes = new() { ["نقدی"] = "1" };
    private static readonly Dictionary<string, string> Means = new() { ["وجه نقد"] = "نقد", ["POS"] = "کارتخوان" };

    /// <summary>
    /// Reads one row whose cells fill the given fields from column A on.
    /// </summary>
    private static RServiceResult<IntamediaInvoice?> Read(ImportFieldType[] fields, object[] cells,
        bool isJalali = true, string dateTimeFormat = "yyyy/MM/dd", bool unitName = true) =>
        Read(new ExcelMapping
        {
            Mappings = fields.Select((field, i) => new ExcelColumnMapping { Column = ((char)('A' + i)).ToString(), Field = field }).ToList()
        }, cells, isJalali, dateTimeFormat, unitName);

    private static RServiceResult<IntamediaInvoice?> Read(ExcelMapping mapping, object[] cells,
        bool isJalali = true, string dateTimeFormat = "yyyy/MM/dd", bool unitName = true)
    {
        // GetUninitializedObject runs no constructor, so no window or controls exist, and
        // _ImportExcel must work without any instance state a constructor would set.
        var form = FormatterServices.GetUninitializedObject(typeof(MainForm));
        // The method is found by its private name and given sixteen arguments in a fixed order. A
        // rename makes GetMethod return null so the call throws, and a changed parameter list
        // throws at Invoke.
        return (RServiceResult<IntamediaInvoice?>)typeof(MainForm).GetMethod("_ImportExcel", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(form, new object[]
            {
                Guid.NewGuid(), Guid.NewGuid(), mapping, cells, true, false, isJalali, dateTimeFormat, unitName,
                Types, Patterns, Subjects, People, Flights, PaymentTypes, Means
            })!;
    }

    /// <summary>
    /// Meant only for rows that should succeed: on an error Result is null, and the caller's first
    /// member access throws.
    /// </summary>
    private static IntamediaInvoice ReadInvoice(ImportFieldType[] fields, params object[] cells) => Read(fields, cells).Result!;

    [Fact]
    public void ColumnLettersGiveZeroBasedIndexesAndUnknownColumnsAnError()
    {
        var index = typeof(MainForm).GetMethod("_GetColumnIndexFromName", BindingFlags.NonPublic | BindingFlags.Static)!;
        // Letters are read in base 26 with case ignored, less one: Z is 25, AA is 26, AB is 27,
        // and ZZ is 26 × 26 + 26 − 1 = 701. An empty name gives −1.
        Assert.Equal(new[] { 0, 25, 26, 27, 701, -1 }, new[] { "A", "z", "AA", "AB", "ZZ", "" }.Select(c => (int)index.Invoke(null, new object[] { c })!));

        // Column "1" is not a letter name, so the row gives no invoice and an error that names the
        // column.
        var mapping = new ExcelMapping { Mappings = { new ExcelColumnMapping { Column = "1", Field = ImportFieldType.BuyerName } } };
        var result = Read(mapping, new object[] { "x" });
        Assert.Null(result.Result);
        Assert.Equal("ستون 1 پیدا نشد.", result.ExceptionString);
    }

    [Fact]
    public void DatesAreReadAsJalaliOrGregorian()
    {
        var date = new[] { ImportFieldType.DateTime };
        // With isJalali on, 1402/12/23 is read as 2024-03-13 and a time after the date is kept. A
        // dash works as well as a slash, but a one-digit month and day fail the yyyy/MM/dd format,
        // and the error text includes the cell's text.
        Assert.Equal(new DateTime(2024, 3, 13, 12, 56, 12), ReadInvoice(date, "1402/12/23 12:56:12").DateTime);
        Assert.Equal(new DateTime(2024, 3, 13), ReadInvoice(date, "1402-12-23").DateTime);
        Assert.Contains("خطای پارس تاریخ، ورودی: 1402/1/5", Read(date, new object[] { "1402/1/5" }).ExceptionString);

        Assert.Equal(new DateTime(2024, 3, 13), Read(date, new object[] { "2024-03-13" }, false, "yyyy-MM-dd").Result!.DateTime);
        // In Gregorian mode a plain number is taken as an Excel day serial, so 45000.5 is
        // 2023-03-15 at noon.
        Assert.Equal(new DateTime(2023, 3, 15, 12, 0, 0), Read(date, new object[] { "45000.5" }, false, "yyyy-MM-dd").Result!.DateTime);
        // Text that does not fit the given format fails, and the error carries the
        // FormatException.
        Assert.Contains("FormatException", Read(date, new object[] { "13/03/2024" }, false, "yyyy-MM-dd").ExceptionString);

        var payment = ReadInvoice(new[] { ImportFieldType.PaymentValue, ImportFieldType.PaymentDateTime, ImportFieldType.SettlementDateTime }, "1000", "1402/12/23", "1402/12/24");
        Assert.Equal(new DateTime(2024, 3, 13), payment.Payments!.Single().DateTime);
        Assert.Equal(new DateTime(2024, 3, 14), payment.SettlementDateTime);
        // Payment and settlement dates fill only their own fields, so the invoice date keeps its
        // default.
        Assert.Equal(DateTime.MinValue, payment.DateTime);
    }

    [Fact]
    public void IndicatorsMatchCellTextToTheirLabels()
    {
        var fields = new[] { ImportFieldType.InvoiceType, ImportFieldType.InvoicePattern, ImportFieldType.TypeOfBuyer, ImportFieldType.PaymentMeans };
        // Each matching cell sets its enum, and a payment means column adds one payment to
        // Payments.
        var invoice = ReadInvoice(fields, "3", "7", "2", "کارتخوان");
        Assert.Equal(IntamediaInvoiceType.Type3, invoice.InvoiceType);
        Assert.Equal(IntamediaInvoicePattern.Export, invoice.InvoicePattern);
        Assert.Equal(IntamediaPersonType.Legal, invoice.TypeOfBuyer);
        Assert.Equal(IntamediaPaymentMeans.POS, invoice.Payments!.Single().PaymentMeans);

        // Unmatched text leaves the defaults: a main invoice is of type 2 without the buyer's tax id,
        // of type 1 with it; the pattern is a sale. A means that matches nothing still adds a payment.
        invoice = ReadInvoice(fields, "9", "9", "9", "چک");
        Assert.Equal(IntamediaInvoiceType.Type2, invoice.InvoiceType);
        Assert.Equal(IntamediaInvoicePattern.Shop, invoice.InvoicePattern);
        Assert.Null(invoice.TypeOfBuyer);
        Assert.Null(invoice.Payments!.Single().PaymentMeans);
        Assert.Equal(IntamediaInvoiceType.Type1, ReadInvoice(new[] { ImportFieldType.BuyerTaxId }, "10101010").InvoiceType);
        // A subject of 2 is not a main invoice, so no default type is set and InvoiceType stays
        // null.
        Assert.Null(ReadInvoice(new[] { ImportFieldType.InvoiceSubject }, "2").InvoiceType);
    }

    [Fact]
    public void TaxIdGivesTheNumberAndDateNotReadElsewhere()
    {
        // A1B2C3, 0x04D53 days after 1970-01-01 (2024-03-13), serial 0x00000001F4 (500), check digit 7.
        const string taxId = "A1B2C304D5300000001F47";
        Assert.Equal((500L, new DateTime(2024, 3, 13)), IntamediaInvoice.DecomposeTaxId(taxId));

        var invoice = ReadInvoice(new[] { ImportFieldType.TaxId }, taxId);
        // With no number or date column, both come from the tax id, which is also kept unchanged.
        Assert.Equal((500L, new DateTime(2024, 3, 13), taxId), (invoice.InvoiceNumber, invoice.DateTime, invoice.TaxId));

        // The InvoiceNumber cell is read as hex, 0x1A3 = 419, and takes the place of the tax id's
        // serial 500. The date still comes from the tax id.
        invoice = ReadInvoice(new[] { ImportFieldType.InvoiceNumber, ImportFieldType.TaxId }, "1A3", taxId);
        Assert.Equal((0x1A3L, new DateTime(2024, 3, 13)), (invoice.InvoiceNumber, invoice.DateTime));
    }

    [Fact]
    public void BranchesUnitsAndPlacesFillTheirOwnNames()
    {
        var invoice = ReadInvoice(new[] { ImportFieldType.SalerBranchCode, ImportFieldType.BuyerBranchCode, ImportFieldType.DestinationCountry, ImportFieldType.OriginCity, ImportFieldType.MeasurementUnitCode },
            "Main 001", "Shop 002", "TR", "11", "کیلوگرم");
        // A branch cell splits at its space, so "Main 001" gives the name Main and the code 001.
        Assert.Equal(("001", "Main", "002", "Shop"), (invoice.SalerBranchCode, invoice.SalerBranchName, invoice.BuyerBranchCode, invoice.BuyerBranchName));
        // A country code fills the country's name, while an origin city alone fills no origin
        // country.
        Assert.Equal(("TR", "ترکیه", null), (invoice.DestinationCountryCode, invoice.DestinationCountryName, invoice.OriginCountryName));
        Assert.Equal("تهران", invoice.OriginCityName);
        // With unitName on, the cell holds a unit name and its code is looked up.
        Assert.Equal(("164", "کیلوگرم"), (invoice.Items!.Single().MeasurementUnitCode, invoice.Items!.Single().MeasurementUnitName));

        // With unitName off, the cell holds the code and its name is looked up.
        var item = Read(new[] { ImportFieldType.MeasurementUnitCode }, new object[] { "1627" }, unitName: false).Result!.Items!.Single();
        Assert.Equal(("1627", "عدد"), (item.MeasurementUnitCode, item.MeasurementUnitName));
        item = ReadInvoice(new[] { ImportFieldType.MeasurementUnitCode }, "نامعلوم").Items!.Single();
        Assert.Null(item.MeasurementUnitCode);
    }

    [Fact]
    public void AutoFixRecomputesItemAmountsAndInvoiceSums()
    {
        var invoice = new IntamediaInvoice
        {
            Items = new List<IntamediaInvoiceItem>
            {
                new() { Amount = 2, UnitPrice = 150000, Discount = 10000, ValueAddedTaxRateInPercent = 10, OtherTax1RateInPercent = 2, OtherTax2RateInPercent = 1, FinalPrice = 1 },
                new() { Amount = 1, UnitPrice = 50000, ValueAddedTaxRateInPercent = 9, GoldConstructionCost = 100, GoldSalerProfit = 20, GoldBrokerShare = 3 },
            }
        };
        invoice.AutoFix();

        var first = invoice.Items[0];
        // For the first item, 2 × 150000 = 300000, less 10000 is 290000; 10%, 2% and 1% of that
        // are 29000, 5800 and 2900, and together they give 327700, replacing the preset FinalPrice
        // of 1.
        Assert.Equal((300000m, 290000m, 29000m, 5800m, 2900m, 327700m),
            (first.AmountByUnitPrice, first.AmountByUnitPriceMinusDiscount, first.ValueAddedTaxRateInPercentByAmountByUnitPriceMinusDiscountDiv100,
                first.OtherTax1RateInPercentByAmountByUnitPriceMinusDiscountDiv100, first.OtherTax2RateInPercentByAmountByUnitPriceMinusDiscountDiv100, first.FinalPrice));
        // The gold parts sum to 123 but stay out of FinalPrice: 50000 plus 9% is 54500.
        Assert.Equal((123m, 54500m), (invoice.Items[1].GoldConstructionCostPlusGoldSalerProfitPlusGoldBrokerShare, invoice.Items[1].FinalPrice));
        // The sums are 300000 + 50000, the single 10000 discount, 290000 + 50000, VAT of 29000 +
        // 4500, other taxes of 5800 + 2900, and 327700 + 54500 = 382200.
        Assert.Equal((350000m, 10000m, 340000m, 33500m, 8700m, 382200m),
            (invoice.SumOfItemPriceNotIncludingDiscounts, invoice.SumOfItemDiscounts, invoice.SumOfItemTotalPriceMinusDiscounts,
                invoice.SumOfItemValueAddedPrices, invoice.SumOfItemOtherTaxes, invoice.TotalBill));
    }
}
