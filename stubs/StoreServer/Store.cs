// Stand-in for the store's server (for the app's tests and the phone program): the data of store.json and the
// state kept in memory while the server runs, with the computations the answers share (prices, stock, SKUs).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ApiModels;
using Newtonsoft.Json;

namespace StoreServer;

/// <summary>The whole store: what store.json holds, and what changes while the server runs.</summary>
public class Store
{
	public Settings Settings { get; set; }
	public List<Style> Styles { get; set; } = new();
	public List<AppFAQModel> Faq { get; set; } = new();
	public List<MobileAppBannerConfigModel> Banners { get; set; } = new();
	public List<Branch> Branches { get; set; } = new();
	public List<Cat> Categories { get; set; } = new();
	public List<FacetDef> Facets { get; set; } = new();
	public List<Item> Items { get; set; } = new();
	public List<User> Users { get; set; } = new();
	public List<Customer> Customers { get; set; } = new();
	public List<Coupon> Coupons { get; set; } = new();
	public List<ShipDef> ShipMethods { get; set; } = new();
	/// <summary>Sales tax rate by state or province code; "*" for any other.</summary>
	public Dictionary<string, decimal> TaxRates { get; set; } = new();
	/// <summary>States whose tax applies to freight too.</summary>
	public List<string> TaxFreightStates { get; set; } = new();
	/// <summary>Known postal codes and city names with their position [lat, lon], for the branch locator.</summary>
	public Dictionary<string, double[]> Places { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	public List<CountryModel> Countries { get; set; } = new();
	public List<CreditCardModel> CreditCards { get; set; } = new();
	public List<Order> Orders { get; set; } = new();
	public List<Invoice> Invoices { get; set; } = new();
	public List<Quote> Quotes { get; set; } = new();
	public List<FavCat> Favorites { get; set; } = new();
	public List<WishList> WishLists { get; set; } = new();
	public List<Template> Templates { get; set; } = new();
	public decimal MinimumOrderValue { get; set; }
	public string CartDisclaimer { get; set; }

	// ---- state made while running ----
	[JsonIgnore] public List<Cart> Carts { get; } = new();
	[JsonIgnore] public List<Mail> Outbox { get; } = new();
	[JsonIgnore] public List<ErrorReport> Errors { get; } = new();
	[JsonIgnore] public List<Registration> Registrations { get; } = new();
	[JsonIgnore] public List<PasswordReset> Resets { get; } = new();
	[JsonIgnore] public List<ApprovalRecord> Approvals { get; } = new();
	/// <summary>Lifetime of access tokens; refresh tokens live 30 days. Tests may shorten it while running.</summary>
	[JsonIgnore] public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
	/// <summary>Access tokens issued before this moment are refused (see <see cref="ExpireAllTokens"/>).</summary>
	[JsonIgnore] public DateTime TokensValidFrom { get; set; } = DateTime.MinValue;
	/// <summary>Refresh tokens issued before this moment are refused.</summary>
	[JsonIgnore] public DateTime RefreshValidFrom { get; set; } = DateTime.MinValue;
	[JsonIgnore] public string TokenKey { get; set; } = "solridex-store-stand-in";
	[JsonIgnore] public Chat Chat { get; } = new();
	long next = 100500;
	public long NextId() => ++next;

	public static Store Load(string file)
	{
		var st = JsonConvert.DeserializeObject<Store>(File.ReadAllText(file), Json.Settings);
		var today = DateTime.Today;
		foreach (var o in st.Orders)
		{
			o.Date = today.AddDays(-o.DaysAgo);
			foreach (var l in o.Lines) if (l.Price == 0 && st.FindItem(l.Item) is Item it) l.Price = st.UnitPrice(it, l.Qty, st.FindCustomer(o.Cust));
			if (o.Cart > 0) st.Carts.Add(new Cart { No = o.Cart, Owner = o.User, Cust = o.Cust, Status = "Ordered", OrderNo = o.No, PO = o.PO, Created = o.Date,
				Lines = o.Lines.Select(l => new CLine { Id = st.NextId(), Item = l.Item, Qty = l.Qty }).ToList() });
		}
		foreach (var i in st.Invoices) i.Date = today.AddDays(-i.DaysAgo);
		foreach (var q in st.Quotes)
		{
			q.Date = today.AddDays(-q.DaysAgo);
			foreach (var l in q.Lines) if (l.Price == 0 && st.FindItem(l.Item) is Item it) l.Price = st.UnitPrice(it, l.Qty, st.FindCustomer(q.Cust));
		}
		foreach (var u in st.Users) u.Code ??= u.Codes.FirstOrDefault();
		return st;
	}

	// ---- look-ups ----
	public Item FindItem(string code) => code == null ? null : Items.FirstOrDefault(i => i.Code.Equals(code.Trim(), StringComparison.OrdinalIgnoreCase));
	public User FindUser(string name) => name == null ? null : Users.FirstOrDefault(u => u.UserName.Equals(name, StringComparison.OrdinalIgnoreCase));
	public Customer FindCustomer(string code) => code == null ? null : Customers.FirstOrDefault(c => c.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
	public Branch FindBranch(string id) => Branches.FirstOrDefault(b => b.Id.Equals(id ?? "", StringComparison.OrdinalIgnoreCase) || b.Uid.ToString() == id) ?? Branches[0];
	public Cart FindCart(long no) => Carts.FirstOrDefault(c => c.No == no);
	public IEnumerable<Cat> Descendants(long id)
	{
		foreach (var c in Categories.Where(c => c.Parent == id)) { yield return c; foreach (var d in Descendants(c.Id)) yield return d; }
	}
	/// <summary>Whether a placeholder image is served under this path (every image the data names).</summary>
	public bool ImageKnown(string path) => (images ??= Items.SelectMany(i => i.ImagePaths()).Concat(Categories.Select(c => c.Image))
		.Concat(Banners.Select(b => b.ImageUrl)).Where(p => p != null).ToHashSet(StringComparer.OrdinalIgnoreCase)).Contains(path);
	HashSet<string> images;
	public decimal Round(decimal v) => Math.Round(v, Settings.PriceDecimals, MidpointRounding.AwayFromZero);
	public string Money(decimal v) => v.ToString("C" + Settings.PriceDecimals, CultureInfo.GetCultureInfo("en-US"));

	public void SendMail(string to, string subject, string body) =>
		Outbox.Add(new Mail { To = to, From = Settings.CompanyEmail, Subject = subject, Body = body, Sent = DateTime.UtcNow });

	// ---- prices ----
	/// <summary>Unit price of an item at a quantity: the last quantity break reached, less the customer's discount.</summary>
	public decimal UnitPrice(Item it, long qty, Customer cu)
	{
		var p = it.Price;
		foreach (var b in it.Breaks.OrderBy(b => b[0])) if (qty >= b[0]) p = b[1];
		if (cu != null && cu.Discount > 0 && !it.Sale) p *= 1 - cu.Discount / 100m;
		return Round(p);
	}

	public PricingObject Pricing(decimal v, string uom) => new()
	{ PriceString = Money(v), CurrencySymbol = "$", PricingDecimals = Settings.PriceDecimals, RawPrice = v, CultureInfoString = "en-US", UOM = uom };

	public PriceDisplay PriceDisplay(Item it, Customer cu, bool anonymous)
	{
		bool show = !it.CallForPrice;
		var starts = it.Breaks.Select(b => (long)b[0]).Where(s => s > 1).Prepend(1L).Distinct().OrderBy(s => s).ToList();
		var breaks = starts.Select((s, i) =>
		{
			var price = UnitPrice(it, s, cu);
			return new PriceBreakDisplay
			{
				StartBreak = s, BreakSize = i + 1 < starts.Count ? starts[i + 1] - s : 999999, Price = (double)price,
				BreakInfoText = i + 1 < starts.Count ? $"{s} - {starts[i + 1] - 1}" : $"{s}+",
				PriceBreakDisplayDetail = new PriceDisplayReturn { PriceText = Money(price), UomText = it.Uom, ShowPrice = show }
			};
		}).ToList();
		var one = UnitPrice(it, 1, cu);
		return new PriceDisplay
		{
			PartNumber = it.Code, ShowPrice = show, QtyOnePrice = show ? (double)one : 0, Pricing = Pricing(one, it.Uom), IsOnSale = it.Sale,
			PriceDecimals = Settings.PriceDecimals.ToString(),
			PriceBreaks = show && breaks.Count > 1 ? breaks.Select(b => new PriceBreaks { Price = b.Price, StartBreak = b.StartBreak, BreakSize = b.BreakSize }).ToList() : new(),
			PriceBreakDisplays = show && breaks.Count > 1 ? breaks : new List<PriceBreakDisplay>(),
			PricingBreaks = show && breaks.Count > 1 ? breaks.Select(b => new PricingBreak { Pricing = Pricing((decimal)b.Price, it.Uom), StartBreak = b.StartBreak, BreakSize = b.BreakSize }).ToList() : new(),
			// With quantity breaks the app shows the break table (detail) or the price range (lists) in its place.
			SinglePriceDisplay = show && breaks.Count > 1 ? null : new PriceDisplayReturn
			{
				ShowPrice = show, PriceText = show ? Money(one) : "", UomText = it.Uom,
				HidePriceText = show ? null : anonymous ? "Please log in for pricing" : "Call for price", HtmlText = show ? Money(one) : "Call for price"
			}
		};
	}

	// ---- stock ----
	public long Stock(Item it) => it.Stock.Values.Sum();
	public string StockText(long qty)
	{
		var max = Settings.MaxInventoryQtyToShow;
		if (qty <= 0) return Settings.InventoryNoStockText;
		return (max > 0 && qty > max ? $"{max}+" : qty.ToString()) + " " + Settings.InventoryInStockText;
	}

	public PickupLocations Pickup(Branch b) => new()
	{
		Uid = b.Uid, BranchID = b.Id, ListName = b.Name, BranchName = b.Name, Address1 = b.Address, City = b.City, State = b.State, Zip = b.Zip,
		Phone = b.Phone, TaxRate = TaxRate(b.State), ChargeTaxOnFreight = TaxFreightStates.Contains(b.State), Latitude = (float)b.Lat,
		Longitude = (float)b.Lon, DisplayOnMap = true, DisplyOnPickup = true, Hours = b.Hours, Info = b.Info, HoursConfig = Hours(b)
	};

	public BranchHoursConfig Hours(Branch b)
	{
		BranchHoursDayConfig D(bool on, string open = "7:00 AM", string close = "5:00 PM") => new() { Enabled = on, OpenTime = on ? open : null, CloseTime = on ? close : null };
		return new BranchHoursConfig
		{
			OpenTime = "7:00 AM", CloseTime = "5:00 PM", Mon = D(true), Tue = D(true), Wed = D(true), Thu = D(true), Fri = D(true),
			Sat = D(b.Saturday, "8:00 AM", "12:00 PM"), Sun = D(false)
		};
	}

	public decimal TaxRate(string state) =>
		TaxRates.TryGetValue((state ?? "").Trim().ToUpperInvariant(), out var r) ? r : TaxRates.GetValueOrDefault("*");

	// ---- SKUs ----
	public List<ImageDetailStructure> Images(Item it) => it.ImagePaths().Select((p, i) => Image(p, it.Desc, i == 0)).ToList();

	public static ImageDetailStructure Image(string path, string alt, bool primary = true)
	{
		var name = Path.GetFileName(path);
		return new ImageDetailStructure
		{
			AltTag = alt, IsPrimary = primary, Name = name, RelativePath = path, LargeImageURL = path, MediumImageURL = path, SmallImageURL = path, ThumbImageURL = path,
			LargeImageNameOnly = name, MediumImageNameOnly = name, SmallImageNameOnly = name, ThumbImageNameOnly = name
		};
	}

	public bool Purchased(Item it, Customer cu) => cu != null && Orders.Any(o => o.Cust == cu.Code && o.Lines.Any(l => l.Item == it.Code));

	public SimpleSku Simple(Item it, Customer cu, int index = 0) => new()
	{
		ItemID = it.Id, PartNo = it.Code, PartDesc = it.Desc, CartDesc = it.Desc, AppDesc = it.Desc, RawPartDesc = it.Desc, ItemIndex = index,
		ImageDetails = Images(it), IsPreviousPurchase = Purchased(it, cu), InStock = Stock(it) > 0,
		UsePurchaseMultiplesValue = it.Multiple > 1, PurchaseMultiplesQty = Math.Max(1, it.Multiple)
	};

	public string CatPath(Cat c) => c.Parent is long p && Categories.FirstOrDefault(x => x.Id == p) is Cat pc ? CatPath(pc) + " > " + c.Name : c.Name;

	public SkuDetailModel Sku(Item it, Customer cu, bool anonymous, Favorite fav)
	{
		var cat = Categories.FirstOrDefault(c => c.Id == it.Cat);
		var home = cu != null ? FindBranch(cu.Branch) : Branches[0];
		var total = Stock(it);
		var hide = Settings.HideInventoryInApp;
		var locs = Branches.Select(b => new LocationInventoryDetail
		{
			Uid = b.Uid, Id = b.Id, Name = b.Name, IsSelected = b == home, Quantity = it.Stock.GetValueOrDefault(b.Id), Status = InventoryStatus.Default,
			PlainInventoryText = StockText(it.Stock.GetValueOrDefault(b.Id)), AdditionalInventoryText = new List<string>()
		}).ToList();
		var text = StockText(total);
		var dueText = it.DueIn.Count > 0 ? new List<string> { $"{it.DueIn.Values.Sum()} due in" } : new List<string>();
		return new SkuDetailModel
		{
			ItemID = it.Id, ItemCode = it.Code, ItemDescription = it.Desc, WebDescription = it.Long ?? it.Desc, CustomDesc = it.Desc,
			CatHeader = cat == null ? null : new CategoryHeader { CatID = cat.Id, CatName = cat.Name, ShortDesc = cat.Name, ProductName = it.Desc, Links = new(), Images = new(), Classes = new(), UOMs = new(), MiscList = new() },
			ItemProps = it.Props.Select(p => new PropMgrDisplayModel { PropertyName = p.Key, FriendlyPropertyName = p.Key, PropertyValue = p.Value, PropNameValueCombo = p.Key + ": " + p.Value }).ToList(),
			InvDispV3 = new InventoryDisplayDetail
			{
				HideInventory = hide, PurchaseEnabled = !it.Discontinued, ShowPrice = !it.CallForPrice, InventoryTotalCount = total, UserSpecificInventoryCount = total,
				MaxQuantityToShow = Settings.MaxInventoryQtyToShow, IsMaxQuantityShown = Settings.MaxInventoryQtyToShow > 0 && total > Settings.MaxInventoryQtyToShow,
				PlainInventoryText = text, InventoryText = text, AdditionalInventoryText = dueText, IsShowingLocation = false, LocationName = home.Name, LocationId = home.Id,
				LocationInventoryQuantity = it.Stock.GetValueOrDefault(home.Id), LocationInventoryDetails = locs, InventoryURL = "/inventory/" + it.Code
			},
			InvDisp = new InventoryDisplay { InventoryText = text, InventoryTotalCount = total, HideInventory = hide, PurchaseEnabled = !it.Discontinued, ShowPrice = !it.CallForPrice, InventoryDetail = new List<object>() },
			DetailedInventoryDisplayCollection = Branches.Select(b => new DetailedInventoryDisplayModel
			{
				LocationId = b.Id, LocationName = b.Name, LocationInventoryQuantity = it.Stock.GetValueOrDefault(b.Id), MaxQuantityToShow = Settings.MaxInventoryQtyToShow,
				PlainInventoryText = StockText(it.Stock.GetValueOrDefault(b.Id)), AdditionalInventoryText = new List<string>()
			}).ToList(),
			InventoryDisplayStringCollection = Branches.Select(b => (IEnumerable<string>)new[] { b.Name, StockText(it.Stock.GetValueOrDefault(b.Id)) }).ToList(),
			PriceDisp = PriceDisplay(it, cu, anonymous),
			PriceDetail = new PriceDetailModel { ShowPrice = !it.CallForPrice, PriceDisplayType = it.CallForPrice ? PriceDisplayOptions.HidePriceDueToClass : PriceDisplayOptions.ShowPrice, QtyOnePrice = (double)UnitPrice(it, 1, cu), IsOnSale = it.Sale, PriceDecimals = Settings.PriceDecimals.ToString(), PriceBreaks = new() },
			DefaultLoc = home.Id, ShipFromLoc = home.Id, BreadCrumbs = cat == null ? "" : CatPath(cat),
			PurchStatus = new PurchaseEnabledStatus { IsDisabled = it.Discontinued, PurchaseStatusReason = it.Discontinued ? "This item is no longer available." : null },
			PurchaseQty = Math.Max(1, it.Multiple), UOMDisplay = it.Uom, DefaultSalesUnit = it.Uom, SkuLinks = it.Links.Select(l => new ItemLink { LinkName = l.Key, LinkLocation = l.Value }).ToList(),
			Favorites = fav, IsAuthenticated = !anonymous, IsAnonymous = anonymous, IsRetail = cu?.Retail ?? true, TotalFreeStock = total, LocationFreeStock = it.Stock.GetValueOrDefault(home.Id),
			MaxInventoryToShow = Settings.MaxInventoryQtyToShow, EnableAccessoryItemDisplay = it.Acc.Count > 0, AccessoryItemsLink = it.Acc.Count > 0 ? "/accessories/" + it.Code : null,
			AccItemsLinkHtml = it.Acc.Count > 0 ? $"<a href=\"/accessories/{it.Code}\">View {it.Acc.Count} accessories</a>" : null,
			NumericSingleCategoryId = it.Cat, NumericFirstCatID = it.Cat, PartNumberNoSpace = it.Code.Replace(" ", ""), SupplierItemXRef = new(),
			ImageDetails = Images(it), ItemWeight = (double)it.Weight, NetWeight = (double)it.Weight, UsePurchaseMultiplesValue = it.Multiple > 1,
			PurchaseMultiplesQty = Math.Max(1, it.Multiple), IsPreviousPurchase = Purchased(it, cu), PageTitle = it.Desc, PageHeadline = it.Desc,
			VendorDetail = new VendorDetail { ExternalLink = null }
		};
	}

	// ---- tokens: self-describing, signed, so they survive a restart ----
	public string Issue(string kind, string sid, string user, TimeSpan life)
	{
		var now = DateTime.UtcNow;
		var payload = $"{kind}|{sid}|{user}|{now.Ticks}|{(now + life).Ticks}";
		var b = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		return b + "." + Sign(b);
	}

	/// <summary>Reads a token of the given kind; null when it is forged, of another kind, expired or revoked.</summary>
	public Session Read(string token, string kind)
	{
		var parts = (token ?? "").Split('.');
		if (parts.Length != 2 || Sign(parts[0]) != parts[1]) return null;
		var s = parts[0].Replace('-', '+').Replace('_', '/');
		var f = Encoding.UTF8.GetString(Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4))).Split('|');
		if (f.Length != 5 || f[0] != kind) return null;
		var issued = new DateTime(long.Parse(f[3]), DateTimeKind.Utc);
		if (DateTime.UtcNow > new DateTime(long.Parse(f[4]), DateTimeKind.Utc) || issued < (kind == "r" ? RefreshValidFrom : TokensValidFrom)) return null;
		var user = f[2] == "" ? null : FindUser(f[2]);
		if (f[2] != "" && user == null) return null;
		return new Session { Sid = f[1], User = user };
	}

	string Sign(string s) => Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(TokenKey), Encoding.UTF8.GetBytes(s))).TrimEnd('=').Replace('+', '-').Replace('/', '_');

	/// <summary>Refuses every access token issued so far: the app's next call gets 401 and goes through its refresh
	/// path. With <paramref name="refresh"/>, refresh tokens too, so the app must sign in again.</summary>
	public void ExpireAllTokens(bool refresh = false)
	{
		TokensValidFrom = DateTime.UtcNow.AddTicks(1);
		if (refresh) RefreshValidFrom = TokensValidFrom;
	}
}

public class Session
{
	public string Sid { get; set; }
	public User User { get; set; }
}

public class Branch
{
	public string Id { get; set; }
	public long Uid { get; set; }
	public string Name { get; set; }
	public string Address { get; set; }
	public string City { get; set; }
	public string State { get; set; }
	public string Zip { get; set; }
	public string Phone { get; set; }
	public string TollFree { get; set; }
	public double Lat { get; set; }
	public double Lon { get; set; }
	public string Hours { get; set; }
	public string Info { get; set; }
	public bool Saturday { get; set; }
}

public class Cat
{
	public long Id { get; set; }
	public string Name { get; set; }
	public long? Parent { get; set; }
	public int Sort { get; set; }
	public string Description { get; set; }
	public string Image => $"/images/cats/{Id}.png";
}

/// <summary>A search facet: the item property it counts, under the field name the app sends back.</summary>
public class FacetDef
{
	public string Field { get; set; }
	public string Name { get; set; }
	public string Prop { get; set; }
}

public class Item
{
	public string Code { get; set; }
	public string Id => "I" + Math.Abs(Code.Aggregate(17, (h, c) => h * 31 + c) % 100000);
	public string Desc { get; set; }
	public string Long { get; set; }
	public long Cat { get; set; }
	public string Uom { get; set; } = "EA";
	public decimal Price { get; set; }
	/// <summary>Quantity breaks: [from quantity, unit price].</summary>
	public List<decimal[]> Breaks { get; set; } = new();
	public int Multiple { get; set; } = 1;
	public Dictionary<string, long> Stock { get; set; } = new();
	public Dictionary<string, long> DueIn { get; set; } = new();
	public Dictionary<string, string> Props { get; set; } = new();
	public Dictionary<string, string> Links { get; set; } = new();
	public List<string> Acc { get; set; } = new();
	public decimal Weight { get; set; }
	public bool Sale { get; set; }
	public bool CallForPrice { get; set; }
	public bool Discontinued { get; set; }
	public int Images { get; set; } = 1;
	public string Brand => Props.GetValueOrDefault("Brand");
	public IEnumerable<string> ImagePaths() => Enumerable.Range(1, Math.Max(1, Images)).Select(i => $"/images/items/{Code.ToLowerInvariant()}{(i == 1 ? "" : "-" + i)}.png");
}

public class User
{
	public string UserName { get; set; }
	public string Password { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
	public string Email { get; set; }
	public string Phone { get; set; }
	public List<string> Roles { get; set; } = new();
	/// <summary>The customer codes the user may act for; the first is the default.</summary>
	public List<string> Codes { get; set; } = new();
	/// <summary>The customer code the user acts for now.</summary>
	public string Code { get; set; }
	public bool Retail { get; set; }
	public decimal SpendingLimit { get; set; }
	public bool Approver { get; set; }
	public string SalesRepId { get; set; }
	public List<string> RepCustomers { get; set; } = new();
	public long DefaultShipMethod { get; set; }
	public string DefaultShipTo { get; set; }
	public PaymentTypes DefaultPayment { get; set; } = PaymentTypes.OnAccount;
	public string FullName => $"{FirstName} {LastName}".Trim();
	[JsonIgnore] public long CartNo { get; set; }
}

public class Customer
{
	public string Code { get; set; }
	public string Name { get; set; }
	public string Phone { get; set; }
	public decimal Discount { get; set; }
	public string Terms { get; set; }
	public bool OnAccount { get; set; }
	public bool PORequired { get; set; }
	public bool Retail { get; set; }
	public bool TaxExempt { get; set; }
	public string Branch { get; set; }
	public string SalesRep { get; set; }
	public AddressInfo Bill { get; set; }
	public List<AddressInfo> ShipTos { get; set; } = new();
}

public class Coupon
{
	public string Code { get; set; }
	public string Text { get; set; }
	public decimal Percent { get; set; }
	public decimal Amount { get; set; }
	public decimal MinSubtotal { get; set; }
	public bool FreeShip { get; set; }
	/// <summary>When set, the discount applies to these items only.</summary>
	public List<string> Items { get; set; } = new();
	public int ExpiredDaysAgo { get; set; }
}

public class ShipDef
{
	public long Uid { get; set; }
	public string Text { get; set; }
	public ShipTypes Type { get; set; }
	public decimal Base { get; set; }
	public decimal PerLb { get; set; }
	public decimal FreeOver { get; set; }
	public bool Pickup { get; set; }
	public decimal Handling { get; set; }
}

public class Order
{
	public string No { get; set; }
	public string Cust { get; set; }
	public string User { get; set; }
	public int DaysAgo { get; set; }
	public string PO { get; set; }
	public string ShipTo { get; set; }
	public string ShipVia { get; set; }
	public string Instructions { get; set; }
	public long Cart { get; set; }
	public decimal Freight { get; set; }
	public string Payment { get; set; }
	public List<OLine> Lines { get; set; } = new();
	[JsonIgnore] public DateTime Date { get; set; }
	[JsonIgnore] public AddressInfo Address { get; set; }
}

public class OLine
{
	public string Item { get; set; }
	public long Qty { get; set; }
	public decimal Price { get; set; }
	public string Note { get; set; }
}

public class Invoice
{
	public string No { get; set; }
	public string Order { get; set; }
	public int DaysAgo { get; set; }
	public string Carrier { get; set; }
	public string Tracking { get; set; }
	public decimal Paid { get; set; }
	public bool PaidInFull { get; set; }
	public decimal Freight { get; set; }
	/// <summary>Shipped lines: [item code, quantity].</summary>
	public List<OLine> Lines { get; set; } = new();
	[JsonIgnore] public DateTime Date { get; set; }
}

public class Quote
{
	public string No { get; set; }
	public string Cust { get; set; }
	public string User { get; set; }
	public int DaysAgo { get; set; }
	public int ValidDays { get; set; } = 30;
	public string PO { get; set; }
	public string ShipTo { get; set; }
	public List<OLine> Lines { get; set; } = new();
	[JsonIgnore] public DateTime Date { get; set; }
	[JsonIgnore] public string OrderNo { get; set; }
}

public class FavCat
{
	public long CatId { get; set; }
	public string CatName { get; set; }
	public string Owner { get; set; }
	public bool Company { get; set; }
	public List<string> Items { get; set; } = new();
	public DateTime Updated { get; set; } = DateTime.Today;
}

public class WishList
{
	public long Id { get; set; }
	public string Name { get; set; }
	public string Owner { get; set; }
	public DateTime Added { get; set; } = DateTime.Today;
	public DateTime Updated { get; set; } = DateTime.Today;
	public DateTime? SubmittedOn { get; set; }
	public string Status { get; set; } = "OPEN";
	public string QuoteNo { get; set; }
	public List<WishListItem> Items { get; set; } = new();
}

public class Template
{
	public long UID { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public string Owner { get; set; }
	public string Cust { get; set; }
	public bool QuickCheckout { get; set; }
	public string ShipTo { get; set; }
	public long ShipMethod { get; set; }
	public PaymentTypes Payment { get; set; } = PaymentTypes.OnAccount;
	/// <summary>Other users of the customer who may see (Read) or change (ReadWrite) the template.</summary>
	public Dictionary<string, UserPermissions> SharedWith { get; set; } = new();
	public List<OLine> Lines { get; set; } = new();
	public DateTime Modified { get; set; } = DateTime.Today;
}

public class Cart
{
	public long No { get; set; }
	/// <summary>User name, or null for an anonymous cart found by the cartno cookie.</summary>
	public string Owner { get; set; }
	public string Cust { get; set; }
	/// <summary>Open, QuickCheckout, PendingApproval, Ordered or Discarded.</summary>
	public string Status { get; set; } = "Open";
	public List<CLine> Lines { get; set; } = new();
	public string Coupon { get; set; }
	public string PO { get; set; }
	public string OrderNo { get; set; }
	public string ShipZip { get; set; }
	public long ShipUid { get; set; }
	public AddressInfo ShipTo { get; set; }
	public string Payment { get; set; }
	public string CardLast4 { get; set; }
	public string Instructions { get; set; }
	public DateTime Created { get; set; } = DateTime.Now;
	public long TemplateId { get; set; }
}

public class CLine
{
	public long Id { get; set; }
	public string Item { get; set; }
	public long Qty { get; set; }
	public string Note { get; set; }
	public string AddedFrom { get; set; }
	public string Location { get; set; }
	public DateTime? ShipDate { get; set; }
}

public class Mail
{
	public string To { get; set; }
	public string From { get; set; }
	public string Subject { get; set; }
	public string Body { get; set; }
	public DateTime Sent { get; set; }
}

public class ErrorReport
{
	public DateTime Received { get; set; }
	public string User { get; set; }
	public string MethodName { get; set; }
	public string Notes { get; set; }
	public string Platform { get; set; }
	public string AppVersion { get; set; }
	public string OSVersion { get; set; }
	public Newtonsoft.Json.Linq.JToken Exception { get; set; }
}

public class Registration
{
	public string Guid { get; set; }
	public string Pin { get; set; }
	public string Email { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
}

public class PasswordReset
{
	public string Guid { get; set; }
	public string Pin { get; set; }
	public string User { get; set; }
	public bool Verified { get; set; }
}

public class ApprovalRecord
{
	public long Cart { get; set; }
	public string User { get; set; }
	public List<string> Approvers { get; set; } = new();
	public string Comments { get; set; }
	public DateTime Sent { get; set; }
}
