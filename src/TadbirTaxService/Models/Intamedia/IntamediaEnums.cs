/*
 * Numeric codes for the invoice model's fields. Every enum but IntamediaPostSendStatus starts at
 * 1, so 0, the default of a non-nullable field, names none of their members.
 */
namespace TadbirTaxService.Models.Intamedia;

public enum IntamediaInvoiceType
{
    Type1 = 1,
    Type2 = 2,
    Type3 = 3,
}

public enum IntamediaInvoicePattern
{
    Shop = 1,
    Exchange = 2,
    Gold = 3,
    Contract = 4,
    Bill = 5,
    FlightTicket = 6,
    Export = 7,
}

public enum IntamediaInvoiceSubject
{
    Main = 1,
    Correctional = 2,
    Abortive = 3,
    Return = 4,
}

public enum IntamediaPersonType
{
    Real = 1,
    Legal = 2,
    Civil = 3,
    ForeignNationals = 4,
}

public enum IntamediaInvoicePaymentType
{
    Cash = 1,
    InDebt = 2,
    Both = 3,
}

public enum IntamediaPaymentMeans
{
    Check = 1,
    ClearingCheck = 2,
    Cash = 3,
    POS = 4,
    WebGateway = 5,
    CardTransfer = 6,
    Account = 7,
    Other = 8,
}

/// <summary>
/// Numbered implicitly from 0, with UnableToReact as 0, unlike the other enums here.
/// </summary>
public enum IntamediaPostSendStatus
{
    UnableToReact,
    Cancelled,
    SystemApproved,
    NoReactionNeeded,
    Approved,
    AwaitingReaction,
    Rejected,
}

public enum FlightType
{
    Internal = 1,
    External = 2,
}

/// <summary>
/// Read from the row as a number and cast; MainForm names no member.
/// </summary>
public enum IntamediaInvoiceLoadingType
{
}
