/*
 * Pairs a cart name with an action, both as free strings.
 */
using System;

namespace ApiModels
{
    public class CartStatusModel
    {
        public string CartName { get; set; }
        public string Action { get; set; }
    }
}
