/*
 * One invoice line. Quantities, prices and rates are inputs, while the properties whose names
 * spell a formula, such as AmountByUnitPriceMinusDiscount, hold results that
 * IntamediaInvoice.AutoFix recomputes from those inputs.
 */
namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// One line of an invoice.
/// </summary>
public class IntamediaInvoiceItem
{
    public Guid WorkspaceId { get; set; }
    public string? StuffId { get; set; }
    public string? Description { get; set; }
    public decimal Amount { get; set; }
    public string? MeasurementUnitCode { get; set; }
    public string? MeasurementUnitName { get; set; }
    public decimal? NetWeightInCustoms { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal? UnitPriceInCurrency { get; set; }
    public string? IntamediaCurrencyCode { get; set; }
    public decimal? CurrencyExchangeRateInRial { get; set; }
    public decimal? CustomsClaimedPriceInRials { get; set; }
    public decimal? CustomsClaimedPriceInCurrency { get; set; }
    /// <summary>
    /// Set by AutoFix to Amount × UnitPrice, so 2 × 150000 gives 300000.
    /// </summary>
    public decimal AmountByUnitPrice { get; set; }
    public decimal Discount { get; set; }
    public decimal AmountByUnitPriceMinusDiscount { get; set; }
    public decimal ValueAddedTaxRateInPercent { get; set; }
    /// <summary>
    /// Set by AutoFix to rate × AmountByUnitPriceMinusDiscount / 100, unrounded, so 10 on 290000
    /// gives 29000. The OtherTax amounts below follow the same rule with their own rates.
    /// </summary>
    public decimal ValueAddedTaxRateInPercentByAmountByUnitPriceMinusDiscountDiv100 { get; set; }
    public string? OtherTax1Description { get; set; }
    public decimal OtherTax1RateInPercent { get; set; }
    public decimal OtherTax1RateInPercentByAmountByUnitPriceMinusDiscountDiv100 { get; set; }
    public string? OtherTax2Description { get; set; }
    public decimal OtherTax2RateInPercent { get; set; }
    public decimal OtherTax2RateInPercentByAmountByUnitPriceMinusDiscountDiv100 { get; set; }
    public decimal GoldConstructionCost { get; set; }
    public decimal GoldSalerProfit { get; set; }
    public decimal GoldBrokerShare { get; set; }
    /// <summary>
    /// Computed by AutoFix but not counted in FinalPrice.
    /// </summary>
    public decimal GoldConstructionCostPlusGoldSalerProfitPlusGoldBrokerShare { get; set; }
    /// <summary>
    /// Set by AutoFix to the discounted amount plus the VAT and both other taxes: 290000 + 29000 +
    /// 5800 + 2900 = 327700.
    /// </summary>
    public decimal FinalPrice { get; set; }
    /// <summary>
    /// AutoFix sets neither this nor ValueAddedTaxPartOfPayment.
    /// </summary>
    public decimal? FinalPriceByInvoiceCashPartOfPaymentsDivInvoiceSumOfItemTotalPriceMinusDiscounts { get; set; }
    public decimal? ValueAddedTaxPartOfPayment { get; set; }
    public string? IntamediaUniqueContractNumber { get; set; }
    public decimal? GoldKarat { get; set; }
    public decimal? CurrencySalesProfitInRials { get; set; }
    public decimal? CurrencySalesPurchaseInRials { get; set; }
    public long? CurrencySalesVatReferenceOrProfitInRials { get; set; }
}
