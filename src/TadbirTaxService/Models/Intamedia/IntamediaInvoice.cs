/*
 * Holds one invoice, with its lines in Items, its payments in Payments and its shipped goods in
 * ShippingGoods. DecomposeTaxId reads back the serial number and date packed into a tax id.
 * AutoFix overwrites every derived amount on each item and then the invoice's sums from those
 * items, so the sums match the items only as they stood at the call. Both work on the object in
 * memory alone.
 */
namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A sales invoice of the tax-invoice service, with its items, payments and shipping goods.
/// </summary>
public class IntamediaInvoice
{
    public Guid WorkspaceId { get; set; }
    public string? IntamediaStatus { get; set; }
    public bool RecalculateSums { get; set; }
    public long InvoiceNumber { get; set; }
    public DateTime DateTime { get; set; }
    public string? TaxId { get; set; }
    public string? RelatedInvoiceTaxId { get; set; }
    public DateTime? CreateDate { get; set; }
    public DateTime? CustomsCottageDate { get; set; }
    public DateTime? IntamediaInsertDate { get; set; }
    public DateTime? ReferringCancelInvoiceDate { get; set; }
    public DateTime? SettlementDateTime { get; set; }
    public IntamediaInvoiceType? InvoiceType { get; set; }
    public IntamediaInvoicePattern? InvoicePattern { get; set; }
    /// <summary>
    /// Unlike the other enum fields this one is not nullable and starts as Main; the import tests
    /// expect a default InvoiceType only for a main invoice.
    /// </summary>
    public IntamediaInvoiceSubject InvoiceSubject { get; set; } = IntamediaInvoiceSubject.Main;
    public string? SalerEccCode { get; set; }
    public string? SalerBranchCode { get; set; }
    public string? SalerBranchName { get; set; }
    public string? SalerCustomsLicenceNo { get; set; }
    public string? SalerCustomsCode { get; set; }
    public string? SalerContractNo { get; set; }
    public string? SalerYearAndPeriod { get; set; }
    public string? IntamediaSalerRole { get; set; }
    public string? BuyerEccCode { get; set; }
    public bool SendBuyerEccCode { get; set; }
    public bool SendBuyerBranchCode { get; set; }
    public bool SendBuyerIdNumber { get; set; }
    public bool SendBuyerPassportNo { get; set; }
    public bool SendBuyerPostalCode { get; set; }
    public IntamediaPersonType? TypeOfBuyer { get; set; }
    public string? BuyerName { get; set; }
    public string? BuyerIdNumber { get; set; }
    public string? BuyerPostalCode { get; set; }
    public string? BuyerBranchCode { get; set; }
    public string? BuyerBranchName { get; set; }
    public string? BuyerBrandName { get; set; }
    public string? BuyerPassportNo { get; set; }
    public string? CustomsCottageNo { get; set; }
    public string? BillId { get; set; }
    public FlightType? FlightType { get; set; }
    public string? FlightTourAgentEccCode { get; set; }
    /// <summary>
    /// AutoFix writes these six sums from the items, replacing any value set before.
    /// </summary>
    public decimal SumOfItemPriceNotIncludingDiscounts { get; set; }
    public decimal SumOfItemDiscounts { get; set; }
    public decimal SumOfItemTotalPriceMinusDiscounts { get; set; }
    public decimal SumOfItemValueAddedPrices { get; set; }
    public decimal SumOfItemOtherTaxes { get; set; }
    public decimal TotalBill { get; set; }
    public decimal? SumofItemNetWeightInCustoms { get; set; }
    public decimal? SumOfCustomsClaimedPriceInRials { get; set; }
    public decimal? SumOfCustomsClaimedPriceInCurrency { get; set; }
    public IntamediaInvoicePaymentType? PaymentType { get; set; }
    public decimal? CashPartOfPayments { get; set; }
    public decimal? InDebtPartOfPayments { get; set; }
    public decimal? TotalValueAddedPricePartOfCashPayment { get; set; }
    public decimal? Tax17 { get; set; }
    public string? InternalRefNumber { get; set; }
    public string? AdditionalNote { get; set; }
    public string? PrintNote { get; set; }
    public IntamediaPostSendStatus? PostSendStatus { get; set; }
    public string? PostSendStatusText { get; set; }
    public string? LoadingNo { get; set; }
    public string? LoadingReferenceNo { get; set; }
    public IntamediaInvoiceLoadingType? LoadingType { get; set; }
    public string? OriginCountryCode { get; set; }
    public string? OriginCountryName { get; set; }
    public string? OriginCityCode { get; set; }
    public string? OriginCityName { get; set; }
    public string? DestinationCountryCode { get; set; }
    public string? DestinationCountryName { get; set; }
    public string? DestinationCityCode { get; set; }
    public string? DestinationCityName { get; set; }
    public string? TransmitterId { get; set; }
    public string? ReceiverId { get; set; }
    public string? ContainerNo { get; set; }
    public string? DriverId { get; set; }
    public string? AnnouncementSalesNumber { get; set; }
    public List<IntamediaInvoiceItem>? Items { get; set; }
    public List<IntamediaInvoicePayment>? Payments { get; set; }
    public List<IntamediaInvoiceShippingGood>? ShippingGoods { get; set; }

    /// <summary>
    /// Reads the invoice number and date that a 22-character tax id holds: 6 characters of memory
    /// id, 5 hex digits of the invoice date as days since 1970-01-01, 10 hex digits of the invoice's
    /// serial number, and one check digit.
    /// </summary>
    public static (long InvoiceNumber, DateTime DateTime) DecomposeTaxId(string taxId)
    {
        // Worked: in A1B2C304D5300000001F47 the characters at 6 to 10 are 04D53, that is 19795
        // days, giving 2024-03-13, and those at 11 to 20 are 00000001F4, serial 500. A string
        // shorter than 21 characters throws ArgumentOutOfRangeException, a character that is not
        // hex throws FormatException, and the 22nd character is not read.
        var days = Convert.ToInt32(taxId.Substring(6, 5), 16);
        var serial = Convert.ToInt64(taxId.Substring(11, 10), 16);
        // The date has Kind Unspecified and no time of day, since the id holds whole days only.
        return (serial, new DateTime(1970, 1, 1).AddDays(days));
    }

    /// <summary>
    /// Recomputes each item's amounts whose names spell their formula from their parts, then the
    /// invoice's sums from its items.
    /// </summary>
    public void AutoFix()
    {
        // A null Items is read as an empty list without being assigned back, so every sum below
        // comes out zero and Items stays null.
        var items = Items ?? new List<IntamediaInvoiceItem>();
        foreach (var item in items)
        {
            // Order matters: each line uses the value set just above it, so AmountByUnitPrice must
            // exist before the discount is taken and the three tax amounts before FinalPrice.
            // Discount and the rates are inputs and are never changed here.
            item.AmountByUnitPrice = item.Amount * item.UnitPrice;
            item.AmountByUnitPriceMinusDiscount = item.AmountByUnitPrice - item.Discount;
            // No rounding is applied, so a rate of 9 on 50001 gives 4500.09, and the fraction
            // passes into FinalPrice and the sums.
            item.ValueAddedTaxRateInPercentByAmountByUnitPriceMinusDiscountDiv100 =
                item.ValueAddedTaxRateInPercent * item.AmountByUnitPriceMinusDiscount / 100;
            item.OtherTax1RateInPercentByAmountByUnitPriceMinusDiscountDiv100 =
                item.OtherTax1RateInPercent * item.AmountByUnitPriceMinusDiscount / 100;
            item.OtherTax2RateInPercentByAmountByUnitPriceMinusDiscountDiv100 =
                item.OtherTax2RateInPercent * item.AmountByUnitPriceMinusDiscount / 100;
            // This sum is only stored and is not added into FinalPrice: gold parts of 100, 20 and
            // 3 on a 50000 price at 9% VAT still give a FinalPrice of 54500.
            item.GoldConstructionCostPlusGoldSalerProfitPlusGoldBrokerShare =
                item.GoldConstructionCost + item.GoldSalerProfit + item.GoldBrokerShare;
            // Any FinalPrice set before is replaced. ValueAddedTaxPartOfPayment and the
            // FinalPriceBy… share are left as they were.
            item.FinalPrice = item.AmountByUnitPriceMinusDiscount
                              + item.ValueAddedTaxRateInPercentByAmountByUnitPriceMinusDiscountDiv100
                              + item.OtherTax1RateInPercentByAmountByUnitPriceMinusDiscountDiv100
                              + item.OtherTax2RateInPercentByAmountByUnitPriceMinusDiscountDiv100;
        }
        // The sums run after the loop, so they read the recomputed values: a 300000 item less a
        // 10000 discount plus a 50000 item give 350000 before discounts and 340000 after them.
        SumOfItemPriceNotIncludingDiscounts = items.Sum(i => i.AmountByUnitPrice);
        SumOfItemDiscounts = items.Sum(i => i.Discount);
        SumOfItemTotalPriceMinusDiscounts = items.Sum(i => i.AmountByUnitPriceMinusDiscount);
        SumOfItemValueAddedPrices = items.Sum(i => i.ValueAddedTaxRateInPercentByAmountByUnitPriceMinusDiscountDiv100);
        // Both other taxes go into one sum: 2% and 1% of 290000 give 5800 + 2900 = 8700.
        SumOfItemOtherTaxes = items.Sum(i => i.OtherTax1RateInPercentByAmountByUnitPriceMinusDiscountDiv100
                                             + i.OtherTax2RateInPercentByAmountByUnitPriceMinusDiscountDiv100);
        TotalBill = items.Sum(i => i.FinalPrice);
    }
}
