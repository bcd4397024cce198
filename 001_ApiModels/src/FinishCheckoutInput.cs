/*
 * Input and output shapes for finishing checkout. FinishCheckoutInput bundles the checkout choices
 * in CheckoutDataInput with card details in CCDataInput, and small types hold the chosen address,
 * ship method, pickup location, payment type and card form selections. FinishCheckoutResponse
 * reports overall success, info text and the results of the optional account and address steps.
 * CheckoutTaxInfo pairs an address with a ship method amount.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class FinishCheckoutInput
    {
        public CheckoutDataInput CheckoutData { get; set; }
        public CCDataInput CCData { get; set; }
    }

    public class CheckoutDataInput
    {
        public long CartNo { get; set; }
        public string UsersName { get; set; }
        public string PO { get; set; }
        public string ShipInstruction { get; set; }
        public string CarrierInfo { get; set; }
        public string BrowserInfo { get; set; }
        public string Email { get; set; }
        public SelectedAddressInput SelectedAddress { get; set; }
        public SelectedShipMethodInput SelectedShipMethod { get; set; }
        public PickupLocationInput PickupLocation { get; set; }
        public SelectedPmtTypeInput SelectedPmtType { get; set; }
        public IEnumerable<CustomCartHeaderFields> CustomerHeaderFields { get; set; }
        public bool ShipComplete { get; set; }
        /// <summary>
        /// Account creation and address saving are asked for by these flags; FinishCheckoutResponse
        /// returns AccountCreateSuccess and SaveAddressSuccess for them.
        /// </summary>
        public bool CreateNewAccount { get; set; }
        public string Password { get; set; }
        public bool SaveAddress { get; set; }
        public bool AddAddressToAccount { get; set; }
        /// <summary>
        /// EstimatedTax is nullable, so a missing estimate stays distinct from a tax of zero.
        /// </summary>
        public decimal? EstimatedTax { get; set; }
    }

    /// <summary>
    /// ShipType is a plain int here, while ShipCharges uses the ShipTypes enum.
    /// </summary>
    public class SelectedShipMethodInput
    {
        public long Uid { get; set; }
        public int ShipType { get; set; }
    }

    public class PickupLocationInput
    {
        public long Uid { get; set; }
        public string BranchId { get; set; }
    }

    /// <summary>
    /// PmtType is a plain int here, while PaymentOptions uses the PaymentTypes enum.
    /// </summary>
    public class SelectedPmtTypeInput
    {
        public long UID { get; set; }
        public int PmtType { get; set; }
    }

    public class CCDataInput
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        /// <summary>
        /// State and Country are name and code pairs rather than plain strings.
        /// </summary>
        public NameCodeVal State { get; set; }
        public string Zip { get; set; }
        public NameCodeVal Country { get; set; }
        public string Phone { get; set; }
        public CardTypeInput CardType { get; set; }
        public string CardNo { get; set; }
        public string Cvv { get; set; }
        /// <summary>
        /// Expiry month and year arrive as display and value string pairs, not numbers.
        /// </summary>
        public DateSelectionInput ExpMonth { get; set; }
        public DateSelectionInput ExpYear { get; set; }
    }
    
    public class NameCodeVal
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class CardTypeInput
    {
        public string Display { get; set; }
        public string Val { get; set; }
    }

    public class DateSelectionInput
    {
        public string Display { get; set; }
        public string Val { get; set; }
    }

    /// <summary>
    /// Success covers the checkout itself; the account and address results are reported in their
    /// own flags.
    /// </summary>
    public class FinishCheckoutResponse
    {
        public bool Success { get; set; }
        public string Info { get; set; }
        public bool AccountCreateSuccess { get; set; }
        public bool SaveAddressSuccess { get; set; }
        public bool AccountAddressAddRequest { get; set; }
    }

  public class CheckoutTaxInfo
  {
    public CheckoutAddressInfo Address { get; set; }
    /// <summary>
    /// The ship amount is a decimal and the address is the full CheckoutAddressInfo, flags
    /// included.
    /// </summary>
    public decimal SelectedShipMethodAmount { get; set; }
  }
}
