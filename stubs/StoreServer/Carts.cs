// Stand-in for the store's server (for the app's tests and the phone program): carts and checkout — the Carts and
// Checkouts controllers and order-template quick checkout. A signed-in user has one open cart; an anonymous caller's
// cart is found by the cartno cookie and joins the user's cart at sign-in. Cards are checked and recorded, never charged.
using System.Globalization;
using ApiModels;

namespace StoreServer;

public static class Carts
{
	// ---- the caller's cart ----
	static long Cookie(X x) => long.TryParse(x.C.Request.Cookies["cartno"], out var n) ? n : 0;

	static void SetCookie(X x, long no) =>
		x.C.Response.Cookies.Append("cartno", no.ToString(), new CookieOptions { Path = "/", HttpOnly = false, Expires = DateTimeOffset.UtcNow.AddDays(30) });

	/// <summary>The caller's open cart (created when asked); an anonymous cart named by the cookie joins a user's cart.</summary>
	public static Cart Current(Store st, X x, bool create)
	{
		var anon = st.FindCart(Cookie(x));
		if (anon != null && (anon.Status != "Open" || anon.Owner != null)) anon = null;
		Cart cart;
		if (x.User is User u)
		{
			cart = st.FindCart(u.CartNo);
			if (cart?.Status != "Open") cart = null;
			if (anon != null && anon != cart)
			{
				if (cart == null) { anon.Owner = u.UserName; cart = anon; }
				else { foreach (var l in anon.Lines) Add(st, cart, l.Item, l.Qty, l.AddedFrom, l.Location, l.Note); anon.Status = "Discarded"; }
			}
			if (cart == null && create) st.Carts.Add(cart = new Cart { No = st.NextId(), Owner = u.UserName });
			if (cart != null) { u.CartNo = cart.No; cart.Cust = u.Code; }
		}
		else
		{
			cart = anon;
			if (cart == null && create) st.Carts.Add(cart = new Cart { No = st.NextId(), Cust = st.Customers.First(c => c.Retail).Code });
		}
		if (cart != null && Cookie(x) != cart.No) SetCookie(x, cart.No);
		return cart;
	}

	static Cart Mine(Store st, X x, long no, string status = "Open")
	{
		var c = st.FindCart(no);
		if (c == null || c.Status != status) return null;
		if (status == "Open") return Current(st, x, false) == c ? c : null;
		return c.Owner == x.User?.UserName ? c : null;
	}

	/// <summary>Adds a quantity of an item to a cart; the error text, or null when added.</summary>
	public static string Add(Store st, Cart cart, string code, long qty, string from, string loc, string note = null)
	{
		var it = st.FindItem(code);
		if (it == null) return $"Item {code} was not found.";
		if (qty <= 0) return $"Please enter a quantity for {it.Code}.";
		if (it.Discontinued) return $"{it.Code} is no longer available.";
		if (it.CallForPrice) return $"{it.Code} is priced on request. Please call us to order it.";
		if (qty % Math.Max(1, it.Multiple) != 0) return $"{it.Code} is sold in multiples of {it.Multiple}.";
		var line = cart.Lines.FirstOrDefault(l => l.Item == it.Code);
		if (line == null) cart.Lines.Add(line = new CLine { Id = st.NextId(), Item = it.Code, AddedFrom = from, Location = loc, Note = note });
		line.Qty += qty;
		return null;
	}

	public static decimal Subtotal(Store st, Cart c) => c.Lines.Sum(l => st.UnitPrice(st.FindItem(l.Item), l.Qty, st.FindCustomer(c.Cust)) * l.Qty);
	public static decimal Weight(Store st, Cart c) => c.Lines.Sum(l => st.FindItem(l.Item).Weight * l.Qty);

	public static ShopCartLineModel Line(Store st, Cart c, CLine l)
	{
		var it = st.FindItem(l.Item);
		var cu = st.FindCustomer(c.Cust);
		var price = st.UnitPrice(it, l.Qty, cu);
		var stock = st.Stock(it);
		var loc = st.FindBranch(l.Location ?? cu?.Branch);
		var uom = new UOMDisplay { UOMName = it.Uom, UOMSize = 1, UOMDisplayText = it.Uom, IsDefaultSalesUnit = true };
		return new ShopCartLineModel
		{
			ID = l.Id, CartNo = c.No, PartNo = it.Code, PartDesc = it.Desc, CartDescription = it.Desc, OrderQty = l.Qty, OrigOrdQty = l.Qty, Price = price,
			LineTotal = price * l.Qty, Pricing = st.Pricing(price, it.Uom), Note = l.Note, PurchaseUOM = it.Uom, UOMDisplayText = it.Uom, UOMDisplay = new[] { uom },
			UOMInfoDetails = new[] { new UOMDetails { UOMName = it.Uom, UOMSize = 1 } }, Image = it.ImagePaths().First(), AvailQty = stock, CurrentAvail = stock, FreeStock = stock,
			BOQty = Math.Max(0, l.Qty - stock), StockAvailText = st.StockText(stock), SourceLoc = loc.Id, ShipLoc = loc.Id, ShipsFromLocation = loc.Name, ShowShipsFrom = true,
			InventoryLink = "/inventory/" + it.Code, SaleItem = it.Sale, Misc1 = l.AddedFrom, CustCode = c.Cust, RequestedShipDate = l.ShipDate, ItemWeight = it.Weight,
			IsInvalid = it.Discontinued || it.CallForPrice, SystemNote = it.Discontinued ? "This item can no longer be ordered." : null,
			SubItems = new List<ShopCartLineModel>(), QtyAssignments = new List<ShopCartLineQtyAssignment>(), PartType = CartPartTypes.StandardERPPart
		};
	}

	public static ShopCart Model(Store st, X x, Cart c)
	{
		var sub = Subtotal(st, c);
		var coupon = c.Coupon == null ? null : Coupon(st, c, c.Coupon);
		return new ShopCart
		{
			CartNumber = c.No, Lines = c.Lines.Select(l => Line(st, c, l)).ToList(), EnableNotes = true, EnableCoupons = true, PricingDecimals = st.Settings.PriceDecimals,
			TaxRate = st.TaxRate(st.FindCustomer(c.Cust)?.Bill?.State), TaxFreight = false, TaxItems = c.Lines.Select(l => l.Item).ToList(),
			ShipOptions = Estimate(st, c, c.ShipZip).ShipOptions, ShipZip = c.ShipZip, SelectedShip = c.ShipUid.ToString(),
			SpendingLimitInfo = Limit(st, x.User, sub), CartWeight = Weight(st, c), WebDiscount = coupon?.Usable == true ? st.Money(coupon.Value) : null,
			CartDisclaimer = st.CartDisclaimer, MinimumOrderValue = st.MinimumOrderValue, ShowLinkToStockDetail = !st.Settings.HideInventoryInApp,
			HideInvInfo = st.Settings.HideInventoryInApp, MinRequestedShipDate = DateTime.Today.AddDays(1), DefaultRequestedShipDate = DateTime.Today.AddDays(1),
			PreventCheckout = c.Lines.Count == 0, InfoData = null, ShowExpressCheckout = Express(st, x)
		};
	}

	public static SpendingLimitModel Limit(Store st, User u, decimal total)
	{
		if (u == null || u.SpendingLimit <= 0) return new SpendingLimitModel { LimitTimeframe = "Per Order" };
		var over = total > u.SpendingLimit;
		return new SpendingLimitModel
		{
			IsOverLimit = over, LimitDollars = u.SpendingLimit, LimitTimeframe = "Per Order",
			OverlimitMessage = over ? $"This order is over your spending limit of {st.Money(u.SpendingLimit)} and needs approval." : null
		};
	}

	// ---- coupons, shipping, tax ----
	public static CouponReturn Coupon(Store st, Cart c, string code)
	{
		var cp = st.Coupons.FirstOrDefault(k => k.Code.Equals(code ?? "", StringComparison.OrdinalIgnoreCase));
		var r = new CouponReturn { CouponCode = code?.ToUpperInvariant(), FreeItems = new List<WaCouponFreeItemDetails>(), FreeShipItems = new List<SimpleCartLineModel>(), ApplicableItems = new List<SimpleCartLineModel>() };
		if (cp == null) { r.DisplayText = $"Coupon {r.CouponCode} was not found."; return r; }
		if (cp.ExpiredDaysAgo > 0) { r.DisplayText = $"Coupon {cp.Code} expired on {DateTime.Today.AddDays(-cp.ExpiredDaysAgo):d}."; return r; }
		var sub = Subtotal(st, c);
		if (sub < cp.MinSubtotal) { r.DisplayText = $"Coupon {cp.Code} needs an order of at least {st.Money(cp.MinSubtotal)}."; return r; }
		var lines = c.Lines.Where(l => cp.Items.Count == 0 || cp.Items.Contains(l.Item, StringComparer.OrdinalIgnoreCase)).ToList();
		if (lines.Count == 0) { r.DisplayText = $"Coupon {cp.Code} does not apply to the items in your cart."; return r; }
		var cu = st.FindCustomer(c.Cust);
		var basis = lines.Sum(l => st.UnitPrice(st.FindItem(l.Item), l.Qty, cu) * l.Qty);
		r.Usable = true;
		r.IsFreeShip = cp.FreeShip;
		r.Value = st.Round(cp.Percent > 0 ? basis * cp.Percent / 100 : Math.Min(cp.Amount, basis));
		r.DisplayText = cp.Text;
		r.ApplicableItems = lines.Select(l => new SimpleCartLineModel { ID = l.Id, PartNo = l.Item, PartDesc = st.FindItem(l.Item).Desc }).ToList();
		if (cp.FreeShip) r.FreeShipItems = r.ApplicableItems;
		return r;
	}

	static decimal Discount(Store st, Cart c) => c.Coupon != null && Coupon(st, c, c.Coupon) is { Usable: true } r ? r.Value : 0;
	static bool FreeShip(Store st, Cart c) => c.Coupon != null && Coupon(st, c, c.Coupon) is { Usable: true, IsFreeShip: true };

	public static decimal ShipCost(Store st, Cart c, ShipDef m)
	{
		if (m.Pickup) return 0;
		var sub = Subtotal(st, c);
		if (m.FreeOver > 0 && sub >= m.FreeOver || FreeShip(st, c) && m.Type == ShipTypes.UPSGround) return 0;
		return st.Round(m.Base + m.PerLb * Weight(st, c) + m.Handling);
	}

	public static ShipChargeModel Estimate(Store st, Cart c, string zip)
	{
		zip = zip?.Trim();
		var from = st.FindBranch(st.FindCustomer(c.Cust)?.Branch);
		var opts = string.IsNullOrEmpty(zip) || c.Lines.Count == 0 ? new List<ShipCharges>() : st.ShipMethods.Select(m =>
		{
			var cost = ShipCost(st, c, m);
			return new ShipCharges
			{
				Uid = m.Uid, ShipType = m.Type, DisplayText = m.Text, ShipMethodID = m.Uid.ToString(), OneLineDisplay = $"{m.Text}: {(cost == 0 ? "Free" : st.Money(cost))}",
				ShipValue = cost - (cost == 0 ? 0 : m.Handling), HandlingFee = cost == 0 ? 0 : m.Handling, TotalShip = cost, ShipFromZip = from.Zip, ShipToZip = zip,
				ShipWeight = Weight(st, c), ExtraInfoMessage = m.Pickup ? "Pick up at a branch" : m.FreeOver > 0 ? $"Free over {st.Money(m.FreeOver)}" : null
			};
		}).ToList();
		return new ShipChargeModel
		{
			ShipOptions = opts, SelectedUid = c.ShipUid > 0 ? c.ShipUid : opts.FirstOrDefault()?.Uid ?? 0, PickupLocation = from.Name, FreeShipItems = new List<string>(),
			Info = c.Lines.Count == 0 ? "Your cart is empty." : string.IsNullOrEmpty(zip) ? "Please enter a postal code." : $"Estimates to {zip}"
		};
	}

	public static TaxModel Tax(Store st, Cart c, string state, decimal freight)
	{
		var cu = st.FindCustomer(c.Cust);
		var rate = cu?.TaxExempt == true ? 0 : st.TaxRate(state);
		var taxFreight = st.TaxFreightStates.Contains((state ?? "").ToUpperInvariant());
		var taxable = Math.Max(0, Subtotal(st, c) - Discount(st, c)) + (taxFreight ? freight : 0);
		return new TaxModel
		{
			TaxRate = rate, TaxFreight = taxFreight, TotalTaxableAmount = taxable, TotalTaxToCollect = st.Round(taxable * rate), TaxItems = c.Lines.Select(l => l.Item).ToList(),
			TaxInfoList = new[] { new CustomerTaxInfo { Id = state, Jurisdiction_Id = state, Jurisdiction_Description = $"{state} sales tax", Tax_Percentage = rate * 100, IsTaxable = rate > 0, TaxOutgoingFreight = taxFreight, Taxable = rate > 0 ? "Y" : "N" } }
		};
	}

	public static List<PaymentOptions> Payments(Store st, X x)
	{
		var list = new List<PaymentOptions>();
		if (x.Cust?.OnAccount == true && !x.Anonymous) list.Add(new PaymentOptions { UID = 1, DisplayText = $"On account ({x.Cust.Terms})", PmtType = PaymentTypes.OnAccount, SortOrder = 1 });
		list.Add(new PaymentOptions { UID = 2, DisplayText = "Credit card", PmtType = PaymentTypes.CreditCard, SortOrder = 2 });
		var dflt = list.FirstOrDefault(p => p.PmtType == (x.User?.DefaultPayment ?? PaymentTypes.CreditCard)) ?? list[0];
		dflt.IsSelected = true;
		return list;
	}

	/// <summary>The payment a cart head starts with: the user's default, unless it needs the card form (then none, and the buyer picks).</summary>
	static PaymentTypes HeadPayment(Store st, X x) => Payments(st, x).First(p => p.IsSelected).PmtType is var p && p != PaymentTypes.CreditCard ? p : PaymentTypes.None;

	/// <summary>Express checkout is offered to a signed-in user whose defaults (ship-to, ship method, a payment without a form) can place the order.</summary>
	static bool Express(Store st, X x) => x.User?.DefaultShipMethod > 0 && x.Cust?.ShipTos.Count > 0 && HeadPayment(st, x) != PaymentTypes.None;

	static CheckoutAddressInfo Addr(AddressInfo a, bool dflt) => a == null ? null : new CheckoutAddressInfo
	{
		ID = a.ID, ShipToID = a.ShipToID ?? a.ID, Name = a.Name, Address1 = a.Address1, Address2 = a.Address2, City = a.City, State = a.State, Zip = a.Zip,
		Country = a.Country, Phone = a.Phone, ShipRoute = a.ShipRoute, IsResidential = a.IsResidential, Taxable = a.Taxable, IsDefault = dflt
	};

	// ---- placing orders ----
	/// <summary>Checks a card: the number (Luhn), the expiry, the security code. The error text, or null.</summary>
	static string CardError(CCDataInput cc)
	{
		var no = new string((cc?.CardNo ?? "").Where(char.IsDigit).ToArray());
		if (cc == null || no.Length < 13 || no.Length > 19) return "Please enter the card number.";
		var sum = no.Reverse().Select((ch, i) => { var d = ch - '0'; if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; } return d; }).Sum();
		if (sum % 10 != 0) return "The card number is not valid.";
		if (!int.TryParse(cc.ExpMonth?.Val, out var m) || !int.TryParse(cc.ExpYear?.Val, out var y)) return "Please enter the card's expiry date.";
		if (y < 100) y += 2000;
		if (m < 1 || m > 12 || new DateTime(y, m, 1).AddMonths(1) <= DateTime.Today) return "The card has expired.";
		if ((cc.Cvv ?? "").Length is < 3 or > 4 || !cc.Cvv.All(char.IsDigit)) return "Please enter the card's security code.";
		if (string.IsNullOrWhiteSpace(cc.Name)) return "Please enter the name on the card.";
		return no.EndsWith("0002") ? "The card was declined." : null;
	}

	public static Order Place(Store st, X x, Cart c, string po, ShipDef ship, AddressInfo addr, string payment, string instructions)
	{
		var cu = st.FindCustomer(c.Cust);
		var o = new Order
		{
			No = "SO-" + st.NextId(), Cust = c.Cust, User = x.User?.UserName, Date = DateTime.Now, PO = po, ShipVia = ship?.Text, Instructions = instructions, Cart = c.No,
			ShipTo = addr?.ID, Address = addr, Payment = payment, Freight = ship == null ? 0 : ShipCost(st, c, ship),
			Lines = c.Lines.Select(l => new OLine { Item = l.Item, Qty = l.Qty, Note = l.Note, Price = st.UnitPrice(st.FindItem(l.Item), l.Qty, cu) }).ToList()
		};
		var disc = Discount(st, c);
		if (disc > 0) o.Instructions = $"{o.Instructions} [coupon {c.Coupon}: -{st.Money(disc)}]".Trim();
		st.Orders.Add(o);
		c.Status = "Ordered";
		c.OrderNo = o.No;
		c.PO = po;
		if (x.User != null && x.User.CartNo == c.No) x.User.CartNo = 0;
		var to = x.User?.Email;
		var total = o.Lines.Sum(l => l.Price * l.Qty) - disc + o.Freight;
		if (to != null) st.SendMail(to, $"Order {o.No} received", $"Thank you for your order {o.No} (PO {po}), {o.Lines.Count} lines, {st.Money(total)} before tax.");
		return o;
	}

	/// <summary>Checks what checking out a cart needs; the error text, or null.</summary>
	static string CheckoutError(Store st, X x, Cart c, CheckoutDataInput d, CCDataInput cc, out ShipDef ship, out AddressInfo addr)
	{
		ship = null; addr = null;
		if (c == null) return "This cart was not found. Please reload your cart.";
		if (c.Lines.Count == 0) return "Your cart is empty.";
		if (c.Lines.Any(l => st.FindItem(l.Item) is { Discontinued: true } or { CallForPrice: true })) return "Some items in your cart can no longer be ordered. Please remove them.";
		if (Subtotal(st, c) < st.MinimumOrderValue) return $"The minimum order is {st.Money(st.MinimumOrderValue)}.";
		if (x.Anonymous && !(d.Email ?? "").Contains('@')) return "Please enter your email address.";
		var cu = st.FindCustomer(c.Cust);
		if (cu?.PORequired == true && string.IsNullOrWhiteSpace(d.PO)) return "A PO number is required.";
		var pickup = d.PickupLocation != null && (d.PickupLocation.Uid > 0 || !string.IsNullOrEmpty(d.PickupLocation.BranchId));
		ship = pickup ? st.ShipMethods.FirstOrDefault(m => m.Pickup) : st.ShipMethods.FirstOrDefault(m => m.Uid == (d.SelectedShipMethod?.Uid ?? x.User?.DefaultShipMethod));
		if (ship == null) return "Please choose a shipping method.";
		if (pickup)
		{
			var b = st.Branches.FirstOrDefault(b => b.Uid == d.PickupLocation.Uid || b.Id.Equals(d.PickupLocation.BranchId ?? "", StringComparison.OrdinalIgnoreCase));
			if (b == null) return "Please choose a branch to pick up from.";
			addr = new AddressInfo { ID = "PICKUP-" + b.Id, Name = b.Name, Address1 = b.Address, City = b.City, State = b.State, Zip = b.Zip, Country = "US", Phone = b.Phone };
		}
		else
		{
			var a = d.SelectedAddress;
			var known = a?.ID == null ? null : cu?.ShipTos.FirstOrDefault(s => s.ID == a.ID);
			addr = known ?? (a == null ? null : new AddressInfo { ID = a.ID, ShipToID = a.ShipToID, Name = a.Name, Address1 = a.Address1, Address2 = a.Address2, City = a.City, State = a.State, Zip = a.Zip, Country = a.Country, Phone = a.Phone, IsResidential = a.IsResidential });
			if (string.IsNullOrWhiteSpace(addr?.Address1) || string.IsNullOrWhiteSpace(addr.City) || string.IsNullOrWhiteSpace(addr.Zip)) return "Please choose or enter a ship-to address.";
		}
		var pay = Payments(st, x).FirstOrDefault(p => (int)p.PmtType == (d.SelectedPmtType?.PmtType ?? -1));
		if (pay == null) return "Please choose a payment method that your account allows.";
		if (pay.PmtType == PaymentTypes.CreditCard && CardError(cc) is string ce) return ce;
		return null;
	}

	static string PayText(CheckoutDataInput d, CCDataInput cc) => d.SelectedPmtType?.PmtType == (int)PaymentTypes.CreditCard
		? $"{cc.CardType?.Display ?? "Card"} ending {new string(cc.CardNo.Where(char.IsDigit).ToArray())[^4..]}" : ((PaymentTypes)(d.SelectedPmtType?.PmtType ?? 11)).ToString();

	public static void Map(IEndpointRouteBuilder api, IEndpointRouteBuilder v3, Store st)
	{
		api.On("GET", "Carts", x => Current(st, x, false)?.No ?? 0L);
		api.On("POST", "Carts/{cartNumber:long}/Items", x =>
		{
			var items = x.B<List<CartItem>>() ?? new();
			var cart = Current(st, x, true);
			var more = "True".Equals(x.Q("additionalItems"), StringComparison.OrdinalIgnoreCase);
			return items.Select(i =>
			{
				var err = Add(st, cart, i.ItemCode, i.Quantity, i.AddedFrom, string.IsNullOrEmpty(i.Location) ? null : i.Location);
				var it = st.FindItem(i.ItemCode);
				return new AddToCartResponse
				{
					RequestedItem = i, CartId = cart.No, IsAddSuccessful = err == null, StatusMessage = err ?? $"{it.Code} was added to your cart.",
					AdditionalItemList = more && err == null ? it.Acc.Select(st.FindItem).Where(a => a != null).Select((a, n) => st.Simple(a, x.Cust, n)).ToList() : new List<SimpleSku>()
				};
			}).ToList();
		});
		api.On("GET", "Carts/{cartNumber:long}", x => Mine(st, x, x.RL("cartNumber")) is Cart c ? Model(st, x, c) : X.None);
		api.On("PUT", "Carts/Reset", x =>
		{
			var c = Current(st, x, false);
			if (c != null) { c.Status = "Discarded"; if (x.User != null) x.User.CartNo = 0; }
			SetCookie(x, 0);
			return X.Ok("Your cart was cleared.");
		});
		api.On("GET", "Carts/Items/{id:long}/price", x =>
		{
			var c = Current(st, x, false);
			var l = c?.Lines.FirstOrDefault(l => l.Id == x.RL("id"));
			return l == null ? X.None : (double)st.UnitPrice(st.FindItem(l.Item), x.QL("quantity", l.Qty), st.FindCustomer(c.Cust));
		});
		api.On("GET", "Carts/Items/{id:long}/inventory", x =>
		{
			var l = Current(st, x, false)?.Lines.FirstOrDefault(l => l.Id == x.RL("id"));
			if (l == null) return X.None;
			var it = st.FindItem(l.Item);
			return new InventoryDisplayCheckoutModel
			{
				PartNo = it.Code, ShowUpdate = true, ServerTime = DateTime.Now,
				Items = st.Branches.Select(b => new InventoryDisplayCheckoutDetail { LocID = b.Uid, LocName = b.Name, Avail = it.Stock.GetValueOrDefault(b.Id), DueIn = it.DueIn.GetValueOrDefault(b.Id), OverDisplayLimit = st.Settings.MaxInventoryQtyToShow > 0 && it.Stock.GetValueOrDefault(b.Id) > st.Settings.MaxInventoryQtyToShow }).ToList()
			};
		});
		api.On("DELETE", "Carts/Items/{id:long}", x =>
		{
			var c = Current(st, x, false);
			return c != null && c.Lines.RemoveAll(l => l.Id == x.RL("id")) > 0 ? X.Ok() : X.Fail("That line is not in your cart.");
		});
		api.On("PUT", "Carts/Items", x =>
		{
			var c = Current(st, x, false);
			var m = x.B<ShopCart>();
			if (c == null || m == null) return X.Fail("Your cart was not found. Please reload it.");
			var errors = new List<string>();
			foreach (var ml in m.Lines ?? Enumerable.Empty<ShopCartLineModel>())
			{
				var l = c.Lines.FirstOrDefault(l => l.Id == ml.ID);
				if (l == null) { errors.Add($"Line {ml.ID} ({ml.PartNo}) is no longer in your cart."); continue; }
				var it = st.FindItem(l.Item);
				if (ml.OrderQty <= 0) { c.Lines.Remove(l); continue; }
				if (ml.OrderQty % Math.Max(1, it.Multiple) != 0) { errors.Add($"{it.Code} is sold in multiples of {it.Multiple}."); continue; }
				l.Qty = ml.OrderQty;
				l.Note = ml.Note;
				l.ShipDate = ml.RequestedShipDate;
			}
			return errors.Count == 0 ? X.Ok("Your cart was updated.") : X.Fail(string.Join(" ", errors));
		});
		api.On("POST", "Carts/EstimatedShipCharges", x =>
		{
			var c = Current(st, x, false) ?? new Cart();
			var zip = x.B<EstimateShippingModel>()?.Address?.Zip;
			if (c.No > 0 && !string.IsNullOrWhiteSpace(zip)) c.ShipZip = zip.Trim();
			return Estimate(st, c, zip);
		});
		api.On("PUT", "Carts/Coupons/{code}", x =>
		{
			var c = Current(st, x, false) ?? new Cart();
			var r = Coupon(st, c, x.R("code"));
			if (r.Usable && c.No > 0) c.Coupon = r.CouponCode;
			return r;
		});
		api.On("DELETE", "Carts/Coupons", x =>
		{
			var c = Current(st, x, false);
			if (c != null) c.Coupon = null;
			return true;
		});
		api.On("GET", "Carts/Summary", x =>
		{
			var c = Current(st, x, false);
			return new CartSummaryModel { ItemCount = c?.Lines.Count ?? 0, SubTotal = st.Money(c == null ? 0 : Subtotal(st, c)) };
		});
		v3.On("POST", "Carts/estimatedtax", x =>
		{
			var m = x.B<CheckoutTaxInfo>();
			var c = Current(st, x, false) ?? new Cart();
			var state = m?.Address?.State ?? st.FindCustomer(c.Cust)?.ShipTos.FirstOrDefault()?.State;
			return Tax(st, c, state, m?.SelectedShipMethodAmount ?? 0);
		});

		// ---- Checkouts ----
		api.On("GET", "Checkouts/{cartId:long}", x =>
		{
			var c = Mine(st, x, x.RL("cartId"));
			if (c == null) return X.None;
			var cu = st.FindCustomer(c.Cust);
			var dflt = x.User?.DefaultShipTo ?? cu?.ShipTos.FirstOrDefault()?.ID;
			var ship = x.Anonymous || cu == null ? new List<CheckoutAddressInfo>() : cu.ShipTos.Select(a => Addr(a, a.ID == dflt)).ToList();
			var pays = Payments(st, x);
			var coupon = c.Coupon == null ? null : Coupon(st, c, c.Coupon);
			return new CheckoutModel
			{
				CartNo = c.No, Lines = c.Lines.Select(l => Line(st, c, l)).ToList(), ShipTos = ship, UsersName = x.User?.FullName ?? "", PmtOptions = pays,
				Head = new CartHeadModel
				{
					CartNo = c.No, ShipAddress = ship.FirstOrDefault(a => a.IsDefault), PaymentMethod = HeadPayment(st, x), PONumber = c.PO,
					SpecialInstr = c.Instructions, Coupon = coupon?.Usable == true ? coupon : null, OrderDate = DateTime.Now, CreationSource = "Mobile", PickupLoc = cu?.Branch
				},
				EnableAddrEntry = true, PORequired = cu?.PORequired == true, Taxable = cu?.TaxExempt != true, SpendingLimitInfo = Limit(st, x.User, Subtotal(st, c) - Discount(st, c)),
				IsAnonymous = x.Anonymous, IsRetail = x.Anonymous || cu?.Retail == true || x.User.Retail, MinimumOrderValue = st.MinimumOrderValue,
				CustomerHeaderFields = new[] { new CustomCartHeaderFields { Label = "Job name", Value = "", Required = false, FieldType = "text" } }
			};
		});
		api.On("POST", "Checkouts", x =>
		{
			var m = x.B<FinishCheckoutInput>();
			var d = m?.CheckoutData ?? new CheckoutDataInput();
			var c = Mine(st, x, d.CartNo);
			var err = CheckoutError(st, x, c, d, m?.CCData, out var ship, out var addr);
			if (err == null && Limit(st, x.User, Subtotal(st, c) - Discount(st, c)).IsOverLimit) err = "This order is over your spending limit and must be submitted for approval.";
			if (err != null) return new FinishCheckoutResponse { Success = false, Info = err };
			var r = new FinishCheckoutResponse { Success = true, AccountAddressAddRequest = d.AddAddressToAccount };
			if (x.Anonymous && d.CreateNewAccount)
			{
				if ((d.Password ?? "").Length < 6 || st.FindUser(d.Email) != null || st.Users.Any(u => d.Email.Equals(u.Email, StringComparison.OrdinalIgnoreCase))) r.AccountCreateSuccess = false;
				else
				{
					var parts = (addr?.Name ?? d.UsersName ?? d.Email).Split(' ', 2);
					st.Users.Add(new User { UserName = d.Email.Trim(), Email = d.Email.Trim(), Password = d.Password, FirstName = parts[0], LastName = parts.Length > 1 ? parts[1] : "", Retail = true, Codes = new() { c.Cust }, Code = c.Cust, DefaultPayment = PaymentTypes.CreditCard });
					r.AccountCreateSuccess = true;
				}
			}
			if ((d.SaveAddress || d.AddAddressToAccount) && !x.Anonymous && addr != null && !addr.ID.StartsWith("PICKUP-") && st.FindCustomer(c.Cust) is Customer cu && !cu.ShipTos.Any(s => s.ID == addr.ID))
			{
				addr.ID = addr.ShipToID = $"{cu.Code}-{cu.ShipTos.Count + 1}";
				cu.ShipTos.Add(addr);
				r.SaveAddressSuccess = true;
			}
			var o = Place(st, x, c, d.PO, ship, addr, PayText(d, m?.CCData), d.ShipInstruction);
			if (x.Anonymous) st.SendMail(d.Email, $"Order {o.No} received", $"Thank you for your order {o.No}.");
			SetCookie(x, 0);
			r.Info = $"Thank you! Your order number is {o.No}.";
			return r;
		});
		api.On("POST", "Checkouts/Approval", x =>
		{
			var m = x.B<FinishCheckoutInput>();
			var d = m?.CheckoutData ?? new CheckoutDataInput();
			var c = Mine(st, x, d.CartNo);
			var err = x.Anonymous ? "Please log in." : CheckoutError(st, x, c, d, m?.CCData, out _, out var addr);
			if (err != null) return new FinishCheckoutResponse { Success = false, Info = err };
			c.Status = "PendingApproval";
			c.PO = d.PO;
			c.Instructions = d.ShipInstruction;
			c.ShipUid = d.SelectedShipMethod?.Uid ?? 0;
			c.Payment = PayText(d, m?.CCData);
			x.User.CartNo = 0;
			SetCookie(x, 0);
			return new FinishCheckoutResponse { Success = true, Info = "Your order needs approval. Please choose who should approve it." };
		});
		api.On("GET", "Checkouts/Approvers", x =>
		{
			var u = x.User;
			if (u == null) return new List<ApprovalApproverDetailModel>();
			return st.Users.Where(a => a != u && a.Approver && a.Codes.Contains(u.Code)).Select((a, i) => new ApprovalApproverDetailModel
			{
				Uid = i + 1, Username = a.UserName, CartApprover = a.UserName, Profile = Accounts.Simple(st, a, 0), Limit = Limit(st, a, 0)
			}).ToList();
		});
		api.On("POST", "Checkouts/Approval/Request/V2", x =>
		{
			var m = x.B<ApprovalRequestV2>();
			var u = x.User;
			var c = st.Carts.LastOrDefault(c => c.Owner == u?.UserName && c.Status == "PendingApproval" && !st.Approvals.Any(a => a.Cart == c.No));
			if (c == null) return X.Fail("There is no order waiting for an approval request.");
			var approvers = (m?.Approvers ?? Enumerable.Empty<string>()).Select(st.FindUser).Where(a => a != null && a.Approver && a.Codes.Contains(u.Code)).ToList();
			if (approvers.Count == 0) return X.Fail("Please choose at least one approver.");
			st.Approvals.Add(new ApprovalRecord { Cart = c.No, User = u.UserName, Approvers = approvers.Select(a => a.UserName).ToList(), Comments = m.Comments, Sent = DateTime.Now });
			foreach (var a in approvers)
				st.SendMail(a.Email, $"Cart {c.No} needs your approval", $"{u.FullName} asks you to approve cart {c.No} ({st.Money(Subtotal(st, c))}). Comments: {m.Comments}");
			return X.Ok($"Your order was sent to {string.Join(", ", approvers.Select(a => a.FullName))} for approval.", c.No.ToString());
		});
		api.On("GET", "Checkouts/Countries", x => st.Countries);
		api.On("GET", "Checkouts/AllowedCreditCards", x => st.CreditCards);
		api.On("GET", "Checkouts/PickupLocations", x => st.Branches.Select(st.Pickup).ToList());
		api.On("GET", "Checkouts/ShippingAddresses", x => x.Cust?.ShipTos ?? new List<AddressInfo>());
		api.On("GET", "Checkouts/ShippingMethods", x => st.ShipMethods.Select(m => new ShipMethod { Uid = m.Uid, DisplayText = m.Text, ShipMethodID = m.Uid.ToString(), ShipType = m.Type }).ToList());

		// ---- order templates: add to cart, quick checkout ----
		api.On("POST", "OrderTemplates/AddToCart", x =>
		{
			var items = (x.B<List<OrderTemplateAddCartItem>>() ?? new()).Where(i => i.OrderQuantity > 0).ToList();
			if (items.Count == 0) return X.Fail("Please enter a quantity for at least one item.");
			var cart = Current(st, x, true);
			var errors = items.Select(i => Add(st, cart, i.PartNo, i.OrderQuantity, "OrderTemplate", null)).Where(e => e != null).ToList();
			return errors.Count == 0 ? X.Ok($"{items.Count} items were added to your cart.") : X.Fail(string.Join(" ", errors));
		});
		api.On("POST", "OrderTemplates/QuickCheckout", x =>
		{
			var t = Lists.Template(st, x, x.QL("id"));
			if (t == null) return X.None;
			var c = new Cart { No = st.NextId(), Owner = x.User.UserName, Cust = x.User.Code, Status = "QuickCheckout", TemplateId = t.UID };
			var errors = (x.B<List<OrderTemplateItemDetail>>() ?? new()).Where(i => i.DefaultOrderQty > 0).Select(i => Add(st, c, i.PartNo, i.DefaultOrderQty, "App_Order_Template_QuickCheckout", null)).Where(e => e != null).ToList();
			st.Carts.Add(c);
			var cu = st.FindCustomer(c.Cust);
			var addr = cu?.ShipTos.FirstOrDefault(s => s.ID == t.ShipTo) ?? cu?.ShipTos.FirstOrDefault();
			var ship = st.ShipMethods.FirstOrDefault(m => m.Uid == t.ShipMethod);
			c.ShipTo = addr;
			c.ShipUid = ship?.Uid ?? 0;
			var sub = Subtotal(st, c);
			var freight = ship == null ? 0 : ShipCost(st, c, ship);
			var tax = Tax(st, c, addr?.State, freight).TotalTaxToCollect;
			var payOk = t.Payment != PaymentTypes.OnAccount || cu?.OnAccount == true;
			var lim = Limit(st, x.User, sub);
			return new OrderTemplateQuickCheckoutSummary
			{
				CartNumber = c.No, ShipTo = addr, SubTotal = (double)sub, ShippingEstimate = (double)freight, Tax = (double)tax, Total = (double)(sub + freight + tax), PORequired = cu?.PORequired == true,
				ShipMethod = ship == null ? null : new ShipMethod { Uid = ship.Uid, DisplayText = ship.Text, ShipMethodID = ship.Uid.ToString(), ShipType = ship.Type },
				PaymentMethod = new PaymentMethod { Uid = (long)t.Payment, DisplayText = t.Payment == PaymentTypes.OnAccount ? $"On account ({cu?.Terms})" : t.Payment.ToString(), PmtType = t.Payment, TermCode = cu?.Terms },
				MinimumOrderValueResponse = c.Lines.Count == 0 ? X.Fail(errors.Count > 0 ? string.Join(" ", errors) : "Please enter a quantity for at least one item.")
					: sub < st.MinimumOrderValue ? X.Fail($"The minimum order is {st.Money(st.MinimumOrderValue)}.") : errors.Count > 0 ? X.Fail(string.Join(" ", errors)) : null,
				SpendingLimitResponse = lim.IsOverLimit ? X.Fail(lim.OverlimitMessage) : !payOk ? X.Fail("This account cannot pay on account.") : null,
				ShippingMethodValidResponse = ship == null || addr == null ? X.Fail("The template has no valid shipping method or address.") : null
			};
		});
		api.On("PUT", "OrderTemplates/QuickCheckout", x =>
		{
			var c = Mine(st, x, x.QL("cartNumber"), "QuickCheckout");
			if (c == null) return X.Fail("This quick checkout has expired. Please start again.");
			var po = x.Q("poNumber");
			if (st.FindCustomer(c.Cust)?.PORequired == true && string.IsNullOrWhiteSpace(po)) return X.Fail("A PO number is required.");
			if (c.Lines.Count == 0) return X.Fail("There is nothing to order.");
			if (Limit(st, x.User, Subtotal(st, c)).IsOverLimit) return X.Fail("This order is over your spending limit.");
			var t = st.Templates.FirstOrDefault(t => t.UID == c.TemplateId);
			var o = Place(st, x, c, po, st.ShipMethods.FirstOrDefault(m => m.Uid == c.ShipUid), c.ShipTo, t?.Payment.ToString(), $"Quick checkout of template {t?.Name}");
			return X.Ok($"Thank you! Your order number is {o.No}.", o.No);
		});
		api.On("DELETE", "OrderTemplates/QuickCheckout", x =>
		{
			var c = Mine(st, x, x.QL("cartNumber"), "QuickCheckout");
			if (c == null) return X.Fail("This quick checkout was not found.");
			c.Status = "Discarded";
			return X.Ok();
		});
	}
}
