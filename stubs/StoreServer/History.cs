// Stand-in for the store's server (for the app's tests and the phone program): MyAccount's history of the
// customer the user acts for — orders, invoices with tracking, statement, quotes, backorders, web carts — filtered
// by the user's roles; expedite requests go to the outbox.
using System.Text.RegularExpressions;
using ApiModels;

namespace StoreServer;

public static class History
{
	const string Statement = "AcctStatement", Invoices = "AcctInvoices", Orders = "AcctRecentOrders", Backorders = "AcctBackorders";

	/// <summary>Whether the caller holds one of the roles; Admin and SuperAdmin hold them all.</summary>
	static bool Can(X x, params string[] roles) => x.User != null && x.User.Roles.Any(r => r is "Admin" or "SuperAdmin" || roles.Contains(r));
	static IResult Denied => Results.Json(new { Message = "Your account may not see this." }, statusCode: 403);

	static bool InMonth(DateTime d, X x) => d.Month == x.QL("month") && d.Year == x.QL("year");

	static AddressInfo ShipAddr(Store st, Order o) => o.Address ?? st.FindCustomer(o.Cust)?.ShipTos.FirstOrDefault(s => s.ID == o.ShipTo) ?? st.FindCustomer(o.Cust)?.Bill;

	/// <summary>Where the customer sends payment: the store at the customer's branch, lines split by "[br]".</summary>
	static string RemitTo(Store st, Customer cu) { var b = st.FindBranch(cu?.Branch); return $"{st.Settings.CompanyName}[br]{b.Address}[br]{b.City}, {b.State} {b.Zip}"; }

	static int TermDays(Customer cu) => int.TryParse(Regex.Match(cu?.Terms ?? "", @"\d+").Value, out var d) ? d : 30;

	/// <summary>Quantity of an order line shipped so far, over all its invoices.</summary>
	static long Shipped(Store st, Order o, string item) => st.Invoices.Where(i => i.Order == o.No).SelectMany(i => i.Lines).Where(l => l.Item == item).Sum(l => l.Qty);

	public static (decimal Sub, decimal Tax, decimal Total) Totals(Store st, Invoice i)
	{
		var o = st.Orders.First(o => o.No == i.Order);
		var sub = i.Lines.Sum(l => l.Qty * (o.Lines.FirstOrDefault(ol => ol.Item == l.Item)?.Price ?? 0));
		var state = ShipAddr(st, o)?.State;
		var rate = st.FindCustomer(o.Cust)?.TaxExempt == true ? 0 : st.TaxRate(state);
		var tax = st.Round((sub + (st.TaxFreightStates.Contains(state ?? "") ? i.Freight : 0)) * rate);
		return (sub, tax, sub + tax + i.Freight);
	}

	static decimal Paid(Store st, Invoice i) => i.PaidInFull ? Totals(st, i).Total : i.Paid;

	static OrdInfoLineViewModel LineModel(Store st, Order o, OLine l, int n, bool quote)
	{
		var it = st.FindItem(l.Item);
		var shipped = quote ? 0 : Shipped(st, o, l.Item);
		var invoiced = !quote && st.Invoices.Any(i => i.Order == o.No);
		return new OrdInfoLineViewModel
		{
			OrderNo = o.No, OrdDate = o.Date, ItemCode = l.Item, Description = it?.Desc ?? l.Item, Qty = l.Qty, UnitSize = 1, PricingUnitSize = 1, Price = (double)l.Price,
			Pricing = st.Pricing(l.Price, it?.Uom), UOM = it?.Uom, PricingUnit = it?.Uom, ExtendedPrice = (double)(l.Price * l.Qty), QtyInvoiced = shipped, QtyInvoicedUOMConverted = shipped,
			QtyAllocated = quote ? 0 : l.Qty - shipped, Complete = shipped >= l.Qty ? "Y" : "N", Disposition = invoiced && shipped < l.Qty ? "B" : "", PONumber = o.PO,
			OELineUID = $"{o.No}-{n + 1}", ExtendedDesc = l.Note, POLineDateDue = it?.DueIn.Count > 0 ? DateTime.Today.AddDays(7) : default,
			Notes = string.IsNullOrEmpty(l.Note) ? new() : new() { new OrderInfoNotesViewModel { Note = l.Note, LineNumber = n + 1 } }, SubAssemblyLines = new()
		};
	}

	static OrderInfoInvoiceHeaderViewModel InvHead(Store st, Invoice i, Order o)
	{
		var (sub, tax, total) = Totals(st, i);
		return new OrderInfoInvoiceHeaderViewModel
		{
			InvNumber = i.No, InvDate = i.Date, OrdNumber = o.No, OrderDate = o.Date, PONumber = o.PO, CustomerID = o.Cust, SubTotal = (double)sub, TaxTotal = (double)tax,
			Freight = (double)i.Freight, TotalDue = (double)total, AppliedPayment = (double)Paid(st, i), CarrierName = i.Carrier, TrackingNo = i.Tracking, DocType = "Invoice",
			NetDueDate = i.Date.AddDays(TermDays(st.FindCustomer(o.Cust))), FooterList = new(), SubInvoices = new()
		};
	}

	static OrderViewModel OrderModel(Store st, X x, Order o, Quote q = null)
	{
		var a = ShipAddr(st, o);
		var invs = st.Invoices.Where(i => i.Order == o.No).OrderBy(i => i.Date).ToList();
		var lines = o.Lines.Select((l, n) => LineModel(st, o, l, n, q != null)).ToList();
		var notes = new[] { o.Instructions, q?.OrderNo == null ? null : $"Ordered as {q.OrderNo}" }.Where(s => !string.IsNullOrEmpty(s));
		return new OrderViewModel
		{
			OrderNumber = o.No, Total = (double)(o.Lines.Sum(l => l.Price * l.Qty) + o.Freight), HasExistingCart = Carts.Current(st, x, false)?.Lines.Count > 0,
			EstimateDaysToAdd = 3, PricingDecimals = st.Settings.PriceDecimals,
			OrderInfo = new OrderInfoViewModel
			{
				OrderNo = o.No, OrderDate = o.Date, PONumber = o.PO, CustomerCode = o.Cust, IsQuote = q != null, IsValid = true, ShipInstr = o.ShipVia,
				Completed = q == null && lines.All(l => l.Complete == "Y"), ShipToName = a?.Name, RequestedDate = o.Date, PromiseDate = o.Date.AddDays(3), OriginalPromiseDate = o.Date.AddDays(3),
				CloseDate = q != null ? o.Date.AddDays(q.ValidDays) : default, DateOrderCompleted = invs.Count > 0 && lines.All(l => l.Complete == "Y") ? invs[^1].Date : default,
				Address = a == null ? null : new OrderInfoAddressInfoViewModel { Name = a.Name, Address1 = a.Address1, Address2 = a.Address2, City = a.City, State = a.State, Zip = a.Zip },
				ItemList = lines, Notes = notes.Select(s => new OrderInfoNotesViewModel { Note = s }).ToList(),
				Shipments = invs.Select(i => new OrderInfoShipmentsViewModel { ShipmentDate = i.Date, ShipmentNumber = i.No, TrackingNumber = i.Tracking, TrackingInfo = i.Carrier }).ToList(),
				Invoices = invs.Select(i => InvHead(st, i, o)).ToList()
			}
		};
	}

	static CheckoutAddressInfo CartShipTo(AddressInfo a) => a == null ? null : new() { ID = a.ID, ShipToID = a.ShipToID, Name = a.Name, Address1 = a.Address1, Address2 = a.Address2, City = a.City, State = a.State, Zip = a.Zip, Country = a.Country, Phone = a.Phone };

	static Order AsOrder(Quote q) => new() { No = q.No, Cust = q.Cust, User = q.User, Date = q.Date, PO = q.PO, ShipTo = q.ShipTo, Lines = q.Lines };

	static OrderInfo Header(Store st, Order o, bool quote) => new()
	{
		OrderNo = o.No, OrderDate = o.Date, PONumber = o.PO, CustomerCode = o.Cust, IsQuote = quote, IsValid = true, ShipToName = ShipAddr(st, o)?.Name, Address = ShipAddr(st, o),
		Completed = !quote && o.Lines.All(l => Shipped(st, o, l.Item) >= l.Qty), Notes = new(), Shipments = new(), Invoices = new(), ItemList = new()
	};

	public static void Map(IEndpointRouteBuilder api, Store st)
	{
		api.On("GET", "MyAccount/Headers/order", x => !Can(x, Orders) ? Denied
			: st.Orders.Where(o => o.Cust == x.Cust.Code && InMonth(o.Date, x)).OrderByDescending(o => o.Date).Select(o => Header(st, o, false)).ToList());
		api.On("GET", "MyAccount/Headers/Quote", x => !Can(x, Orders) ? Denied
			: st.Quotes.Where(q => q.Cust == x.Cust.Code && InMonth(q.Date, x)).OrderByDescending(q => q.Date).Select(q => Header(st, AsOrder(q), true)).ToList());
		api.On("GET", "MyAccount/Headers/MyOrders", x => x.Anonymous ? Denied
			: st.Carts.Where(c => c.Owner == x.User.UserName && c.Status is "Ordered" or "PendingApproval" && InMonth(c.Created, x)).OrderByDescending(c => c.Created)
				.Select(c => new OrderCartSummary { CartNumber = c.No, CartDate = c.Created, CustCode = c.Cust, ERPOrderNumber = c.OrderNo, PONumber = c.PO }).ToList());
		api.On("GET", "MyAccount/Headers/Invoice", x => !Can(x, Invoices) ? Denied
			: st.Invoices.Where(i => st.Orders.Any(o => o.No == i.Order && o.Cust == x.Cust.Code) && InMonth(i.Date, x)).OrderByDescending(i => i.Date).Select(i =>
			{
				var o = st.Orders.First(o => o.No == i.Order);
				return new InvoiceHeaderModel { InvoiceNumber = i.No, InvoiceDate = i.Date, InvoiceValue = (double)Totals(st, i).Total, OrderNumber = o.No, PONumber = o.PO, SubInvoices = new List<InvoiceHeaderModel>() };
			}).ToList());

		api.On("GET", "MyAccount/Detail/Order/{no}/V2", x =>
		{
			var o = st.Orders.FirstOrDefault(o => o.No.Equals(x.R("no"), StringComparison.OrdinalIgnoreCase) && o.Cust == x.Cust?.Code);
			if (o == null) return X.None;
			return Can(x, Orders, Invoices, Backorders) || o.User == x.User?.UserName ? OrderModel(st, x, o) : Denied;
		});
		api.On("GET", "MyAccount/Detail/Quote/{no}/V2", x =>
		{
			var q = st.Quotes.FirstOrDefault(q => q.No.Equals(x.R("no"), StringComparison.OrdinalIgnoreCase) && q.Cust == x.Cust?.Code);
			if (q == null) return X.None;
			return Can(x, Orders) || q.User == x.User?.UserName ? OrderModel(st, x, AsOrder(q), q) : Denied;
		});
		api.On("POST", "MyAccount/Detail/Quote", x =>
		{
			var m = x.B<QuoteSubmissionModel>();
			var q = st.Quotes.FirstOrDefault(q => q.No.Equals(m?.QuoteNumber ?? "", StringComparison.OrdinalIgnoreCase) && q.Cust == x.Cust?.Code);
			if (q == null) return X.Fail("That quote was not found.");
			if (!Can(x, Orders) && q.User != x.User.UserName) return X.Fail("Your account may not order this quote.");
			if (q.OrderNo != null) return X.Fail($"This quote was already ordered as {q.OrderNo}.");
			if (q.Date.AddDays(q.ValidDays) < DateTime.Today) return X.Fail($"This quote expired on {q.Date.AddDays(q.ValidDays):d}. Please ask for a new one.");
			if (q.Lines.Count == 0) return X.Fail("This quote has no items that can be ordered.");
			if (x.Cust.PORequired && string.IsNullOrWhiteSpace(m.PONumber)) return X.Fail("A PO number is required.");
			var o = new Order
			{
				No = "SO-" + st.NextId(), Cust = q.Cust, User = x.User.UserName, Date = DateTime.Now, PO = m.PONumber, ShipTo = q.ShipTo ?? x.Cust.ShipTos.FirstOrDefault()?.ID,
				Instructions = $"From quote {q.No}. {m.Instructions}".Trim(), ShipVia = "Best way", Lines = q.Lines.Select(l => new OLine { Item = l.Item, Qty = l.Qty, Price = l.Price, Note = l.Note }).ToList()
			};
			st.Orders.Add(o);
			q.OrderNo = o.No;
			st.SendMail(x.User.Email, $"Order {o.No} received", $"Your quote {q.No} was ordered as {o.No} (PO {o.PO}).");
			return X.Ok($"Thank you! Quote {q.No} was ordered as {o.No}.", o.No);
		});
		api.On("GET", "MyAccount/Detail/Invoice/{no}", x =>
		{
			var i = st.Invoices.FirstOrDefault(i => i.No.Equals(x.R("no"), StringComparison.OrdinalIgnoreCase));
			var o = i == null ? null : st.Orders.FirstOrDefault(o => o.No == i.Order && o.Cust == x.Cust?.Code);
			if (o == null) return X.None;
			if (!Can(x, Invoices, Statement)) return Denied;
			var cu = st.FindCustomer(o.Cust);
			var (sub, tax, total) = Totals(st, i);
			var h = InvHead(st, i, o);
			return new MyAccountInvoiceViewModel
			{
				CompanyName = st.Settings.CompanyName, CompanyPhone = st.Settings.CompanyPhone, CustCode = o.Cust, CurrentCartNo = Carts.Current(st, x, false)?.No ?? 0,
				StatementAddress = RemitTo(st, cu),
				InvoiceHeader = new InvoiceHeader
				{
					InvNumber = i.No, InvDate = i.Date, OrdNumber = o.No, OrderDate = o.Date, PONumber = o.PO, CustomerID = o.Cust, SubTotal = (double)sub, TaxTotal = (double)tax,
					Freight = (double)i.Freight, TotalDue = (double)(total - Paid(st, i)), AppliedPayment = (double)Paid(st, i), TermsDesc = cu.Terms, NetDueDate = h.NetDueDate,
					DiscDueDate = i.Date.AddDays(10), CarrierName = i.Carrier, TrackingNo = i.Tracking, SalesrepName = st.FindUser(cu.SalesRep)?.FullName, Taker = o.User ?? "Counter",
					DocType = "Invoice", PrintedFlag = "Y", PrintDate = i.Date, DeliveryInstr = o.Instructions, SubInvoices = new(), Bill2Address = new(), Ship2Address = new(),
					FooterList = new() { new FooterItems { Description = "Freight", ItemVal = (double)i.Freight } }
				},
				InvoiceLines = i.Lines.Select((l, n) =>
				{
					var it = st.FindItem(l.Item);
					var ol = o.Lines.FirstOrDefault(ol => ol.Item == l.Item);
					var price = ol?.Price ?? 0;
					return new InvoiceLine
					{
						ItemID = l.Item, ItemDesc = it?.Desc, UOM = it?.Uom, OrdQty = ol?.Qty ?? l.Qty, ShipQty = l.Qty, RemainingQty = Math.Max(0, (ol?.Qty ?? 0) - Shipped(st, o, l.Item)),
						UnitPrice = (double)price, ExtPrice = (double)(price * l.Qty), Pricing = st.Pricing(price, it?.Uom), ExtendedPricing = st.Pricing(price * l.Qty, it?.Uom), OE_Line_UID = n + 1
					};
				}).ToList()
			};
		});
		api.On("GET", "MyAccount/TrackOrder", x =>
		{
			if (!Can(x, Invoices, Orders)) return Denied;
			var id = x.Q("orderIdentifier")?.Trim() ?? "";
			var mine = st.Orders.Where(o => o.Cust == x.Cust.Code).ToList();
			var byInv = st.Invoices.Where(i => i.No.Equals(id, StringComparison.OrdinalIgnoreCase) && mine.Any(o => o.No == i.Order)).ToList();
			var orders = byInv.Count > 0 ? new List<Order>() : mine.Where(o => o.No.Equals(id, StringComparison.OrdinalIgnoreCase) || (o.PO ?? "").Equals(id, StringComparison.OrdinalIgnoreCase)).ToList();
			var invs = byInv.Concat(orders.SelectMany(o => st.Invoices.Where(i => i.Order == o.No))).ToList();
			return invs.Select(i =>
			{
				var o = mine.First(o => o.No == i.Order);
				return new OrderTrackingDataModel { InvDate = i.Date, InvNumber = i.No, Carrier = i.Carrier ?? "", TrackingNumber = i.Tracking, OrderNumber = o.No, PONumber = o.PO, InvoiceAmount = Totals(st, i).Total, CustomerCode = o.Cust };
			}).Concat(orders.Where(o => !st.Invoices.Any(i => i.Order == o.No)).Select(o => new OrderTrackingDataModel { OrderNumber = o.No, PONumber = o.PO, Carrier = "", CustomerCode = o.Cust })).ToList();
		});
		api.On("GET", "MyAccount/CurrentWebStatement", x =>
		{
			if (!Can(x, Statement)) return Denied;
			var cu = x.Cust;
			var lines = st.Invoices.Where(i => st.Orders.Any(o => o.No == i.Order && o.Cust == cu.Code)).Select(i => (i, o: st.Orders.First(o => o.No == i.Order), t: Totals(st, i))).ToList();
			var open = lines.Where(l => l.t.Total - Paid(st, l.i) > 0).OrderBy(l => l.i.Date).ToList();
			decimal Bucket(int from, int to) => open.Where(l => (DateTime.Today - l.i.Date.AddDays(TermDays(cu))).Days is var d && d >= from && d <= to).Sum(l => l.t.Total - Paid(st, l.i));
			return new MyAccountCurrentWebStatementModel
			{
				CompanyName = st.Settings.CompanyName, CompanyPhone = st.Settings.CompanyPhone, CustCode = cu.Code, CustBillInfo = cu.Bill, StatementAddress = RemitTo(st, cu),
				RealTimeStatement = new ApiModels.Statement
				{
					CustomerCode = cu.Code, StatementDate = DateTime.Today, CustomerAddress = new(),
					CurrentAmount = (double)Bucket(int.MinValue, 0), PastDueAmount = (double)Bucket(1, 30), PastDue30Amount = (double)Bucket(31, 60), PastDue60Amount = (double)Bucket(61, int.MaxValue),
					TotalDueAmount = (double)open.Sum(l => l.t.Total - Paid(st, l.i)),
					StatementLines = open.Select(l => new StatementLine { InvNumber = l.i.No, InvDate = l.i.Date, InvAmount = (double)l.t.Total, InvOpenAmount = (double)(l.t.Total - Paid(st, l.i)), PONumber = l.o.PO, NetDueDate = l.i.Date.AddDays(TermDays(cu)), TermsDueDate = l.i.Date.AddDays(10) }).ToList(),
					PaymentLines = lines.Where(l => Paid(st, l.i) > 0).Select(l => new StatementLine { InvNumber = l.i.No, InvDate = l.i.Date, InvAmount = -(double)Paid(st, l.i), PONumber = l.o.PO, NetDueDate = l.i.Date.AddDays(TermDays(cu)) }).ToList()
				}
			};
		});
		api.On("GET", "MyAccount/Backorders", x =>
		{
			if (!Can(x, Backorders)) return Denied;
			return new OpenBackorderViewModel
			{
				ShowBackordersOnly = true, EstimatedArriveDateText = "Estimated arrival", ShowPODueDate = true, POEstimateDaysToAdd = 3, PricingDecimals = st.Settings.PriceDecimals,
				OpenBackorders = st.Orders.Where(o => o.Cust == x.Cust.Code && st.Invoices.Any(i => i.Order == o.No)).OrderByDescending(o => o.Date)
					.SelectMany(o => o.Lines.Select((l, n) => LineModel(st, o, l, n, false))).Where(l => l.Disposition == "B")
					.Select(l => { l.Qty = l.QtyAllocated; l.ExtendedPrice = l.Price * l.Qty; return l; }).ToList()
			};
		});
		api.On("GET", "MyAccount/Detail/Cart/{no:long}", x =>
		{
			var c = st.FindCart(x.RL("no"));
			if (c == null || x.Anonymous || !(c.Owner == x.User.UserName || c.Cust == x.User.Code && Can(x, Orders))) return X.None;
			var lines = c.Lines.Select(l => Carts.Line(st, c, l)).ToList();
			var o = st.Orders.FirstOrDefault(o => o.No == c.OrderNo);
			var sub = lines.Sum(l => l.LineTotal);
			return new CartDetailModel
			{
				CartNo = c.No, CompanyName = st.Settings.CompanyName, CompanyPhone = st.Settings.CompanyPhone, CurrentCartNo = Carts.Current(st, x, false)?.No ?? 0, IsRetail = x.User.Retail,
				ShippingAndHandlingLabelName = "Shipping", CartSubTotal = (double)sub, CartTotal = (double)(sub + (o?.Freight ?? 0)), IsFreeGround = o?.Freight == 0,
				CartHeader = new CartHeadModel { CartNo = c.No, PONumber = c.PO, OrderDate = c.Created, SpecialInstr = o?.Instructions, CreationSource = "Mobile", CompletionSource = c.Status, ShipAddress = CartShipTo(o != null ? ShipAddr(st, o) : c.ShipTo) },
				CartLines = lines.Select(l => new CartLine
				{
					ID = l.ID, CartNo = c.No, ItemID = st.FindItem(l.PartNo)?.Id, PartNo = l.PartNo, PartDesc = l.PartDesc, Description = l.PartDesc, ItemUOM = l.PurchaseUOM, PurchaseUOM = l.PurchaseUOM,
					OrderQty = l.OrderQty, OrigOrdQty = l.OrderQty, Price = (double)l.Price, PriceInCart = (double)l.Price, LineTotal = (double)l.LineTotal, Pricing = l.Pricing, Note = l.Note,
					CustCode = c.Cust, AddedFrom = l.Misc1, LineStatus = c.Status, ItemNotes = new(), SubItems = new()
				}).ToList()
			};
		});
		api.On("POST", "MyAccount/Expedite", x =>
		{
			var m = x.B<ExpediteRequestInfo>();
			if (string.IsNullOrWhiteSpace(m?.OrderNumber)) return X.Fail("Please enter the order number.");
			if (string.IsNullOrWhiteSpace(m.Email) && string.IsNullOrWhiteSpace(m.Phone)) return X.Fail("Please enter an email address or a phone number.");
			var o = st.Orders.FirstOrDefault(o => o.No.Equals(m.OrderNumber.Trim(), StringComparison.OrdinalIgnoreCase) && o.Cust == x.Cust?.Code);
			if (o == null) return X.Fail($"Order {m.OrderNumber} was not found on your account.");
			st.SendMail(st.Settings.CompanyEmail, $"Order status request for {o.No}", $"From {m.Name} <{m.Email}>, {m.Phone}, customer {o.Cust}: {m.Comments} {m.Misc1} {m.Misc2} {m.Misc3}".Trim());
			return X.Ok($"Your request about order {o.No} was sent. We will contact you shortly.");
		});
	}
}
