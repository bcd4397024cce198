/*
 * Carries the chosen SimpleSku and a flag telling the listener whether the popup should close once
 * the selection is handled.
 */
using System;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;
using ApiModels;
using System.Linq.Expressions;
using SolriDex.Controls;

namespace SolriDex.Views.WishLists
{
    public class ItemSelectedEventArgs : EventArgs
    {
        public ItemSelectedEventArgs(SimpleSku sku, bool close)
        {
            Sku = sku;
            ClosePopup = close;
        }
        public SimpleSku Sku { get; set; }
        public bool ClosePopup { get; set; }
    }
}
