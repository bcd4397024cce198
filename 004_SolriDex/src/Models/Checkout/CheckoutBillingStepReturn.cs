/*
 * Plain ICarouselStepReturn data holder for the billing step: payment type, shipping method,
 * pickup location, card data, shipping instruction, PO, ship-complete flag and email, with no
 * logic or validation.
 */
using ApiModels;
using System;

namespace SolriDex.Models.Checkout
{
    public class CheckoutBillingStepReturn : ICarouselStepReturn
    {
        public SelectedPmtTypeInput Payment { get; set; }
        public SelectedShipMethodInput SelectedShipMethod { get; set; }
        public PickupLocationInput PickupLocationData { get; set; }
        public CCDataInput CCData { get; set; }
        public String ShipInstruction { get; set; }
        public String PO { get; set; }
        public bool ShipComplete { get; set; }
        public String Email { get; set; }
    }
}
