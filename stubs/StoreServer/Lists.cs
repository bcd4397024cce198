// Stand-in for the store's server (for the app's tests and the phone program): the saved lists of a signed-in
// user — Favorites, WishLists, OrderTemplates (lists and detail) and FrequentPurchases. Changes are kept in memory.
using ApiModels;

namespace StoreServer;

public static class Lists
{
	static IEnumerable<FavCat> Cats(Store st, User u) =>
		u == null ? Enumerable.Empty<FavCat>() : st.Favorites.Where(f => f.Owner == u.UserName || f.Company && st.FindUser(f.Owner)?.Codes.FirstOrDefault() == u.Code);

	static FavoriteCategories CatModel(FavCat f) => new() { CatId = f.CatId, CatName = f.CatName, UserID = f.Owner, CompanyCat = f.Company, ItemCount = f.Items.Count, LastUpdateDate = f.Updated };

	static WishListHeader Header(WishList w) => new()
	{ Id = w.Id, Name = w.Name, UserName = w.Owner, AddDate = w.Added, LastUpdateDate = w.Updated, SubmittedOn = w.SubmittedOn, SubmittedBy = w.SubmittedOn == null ? null : w.Owner, Status = w.Status, ERPNumber = w.QuoteNo };

	static WishList Wish(Store st, X x, long id) => st.WishLists.FirstOrDefault(w => w.Id == id && w.Owner == x.User?.UserName);

	/// <summary>Checks and completes a wish-list item (its SKU and description); the error text, or null.</summary>
	static string Fill(Store st, X x, WishListItem i)
	{
		if (i == null || string.IsNullOrWhiteSpace(i.PartNo)) return "The item has no part number or description.";
		if (i.Qty < 0) return $"Please enter a quantity for {i.PartNo}.";
		if (!i.IsCustom)
		{
			var it = st.FindItem(i.PartNo);
			if (it == null) return $"Item {i.PartNo} was not found.";
			i.PartNo = it.Code;
			i.Description = it.Desc;
			i.Sku = st.Simple(it, x.Cust);
		}
		else { i.Description ??= i.PartNo; i.Sku = null; }
		return null;
	}

	/// <summary>The order template the caller may see: the owner's, or one shared with the caller in the same customer.</summary>
	public static Template Template(Store st, X x, long id) => Templates(st, x).FirstOrDefault(t => t.UID == id);

	static IEnumerable<Template> Templates(Store st, X x) => x.User is not User u ? Enumerable.Empty<Template>()
		: st.Templates.Where(t => t.Cust == u.Code && (t.Owner == u.UserName || t.SharedWith.ContainsKey(u.UserName) || t.SharedWith.ContainsKey("*")));

	public static void Map(IEndpointRouteBuilder api, Store st)
	{
		// ---- Favorites ----
		api.On("GET", "Favorites", x =>
		{
			var cats = Cats(st, x.User).ToList();
			var id = x.QL("categoryId", -1);
			var cat = cats.FirstOrDefault(c => c.CatId == id);
			var items = (cat?.Items ?? new()).Select(st.FindItem).Where(i => i != null).ToList();
			return new FavoritesReturnModel
			{
				FavoritesCategories = cats.Select(CatModel).ToList(), SkuDetails = items.Select((i, n) => st.Simple(i, x.Cust, n)).ToList(),
				Favorites = items.Select(i => new Favorite { CatID = cat.CatId, CatName = cat.CatName, PartNo = i.Code, Desc1 = i.Desc, UserId = cat.Owner, CompanyCat = cat.Company, AddDate = cat.Updated.ToString("d") }).ToList()
			};
		});
		api.On("GET", "Favorites/Items/Cats", x =>
		{
			var code = st.FindItem(x.Q("itemnumber"))?.Code;
			return Cats(st, x.User).Where(c => c.Items.Contains(code)).Select(c => c.CatId.ToString()).ToList();
		});
		api.On("POST", "Favorites", x =>
		{
			var m = x.B<FavoriteCategory>();
			var name = m?.CatName?.Trim();
			if (x.Anonymous) return X.Fail("Please log in.");
			if (string.IsNullOrEmpty(name)) return X.Fail("Please enter a name for the category.");
			if (Cats(st, x.User).Any(c => c.CatName.Equals(name, StringComparison.OrdinalIgnoreCase))) return X.Fail($"You already have a category named {name}.");
			var f = new FavCat { CatId = st.NextId(), CatName = name, Owner = x.User.UserName, Company = m.CompanyCat };
			st.Favorites.Add(f);
			return X.Ok(null, f.CatId.ToString());
		});
		api.On("PUT", "Favorites/{name}", x =>
		{
			var m = x.B<FavoriteCategory>();
			var f = Cats(st, x.User).FirstOrDefault(c => c.Owner == x.User.UserName && (c.CatId == m?.CatId || c.CatName.Equals(x.R("name"), StringComparison.OrdinalIgnoreCase)));
			if (f == null) return X.Fail("That category was not found.");
			if (string.IsNullOrWhiteSpace(m?.CatName)) return X.Fail("Please enter a name for the category.");
			f.CatName = m.CatName.Trim();
			f.Company = m.CompanyCat;
			f.Updated = DateTime.Now;
			return X.Ok(null, f.CatId.ToString());
		});
		api.On("DELETE", "Favorites/{name}/{id:long}", x =>
			st.Favorites.RemoveAll(f => f.CatId == x.RL("id") && f.Owner == x.User?.UserName) > 0 ? X.Ok() : X.Fail("That category was not found."));
		api.On("POST", "Favorites/{id:long}/Items", x =>
		{
			var f = Cats(st, x.User).FirstOrDefault(c => c.CatId == x.RL("id"));
			var it = st.FindItem(x.Q("itemnumber"));
			if (f == null) return X.Fail("That category was not found.");
			if (it == null) return X.Fail($"Item {x.Q("itemnumber")} was not found.");
			if (f.Items.Contains(it.Code)) return X.Fail($"{it.Code} is already in {f.CatName}.");
			f.Items.Add(it.Code);
			f.Updated = DateTime.Now;
			return X.Ok($"{it.Code} was added to {f.CatName}.");
		});
		api.On("DELETE", "Favorites/{id:long}/Items", x =>
		{
			var f = Cats(st, x.User).FirstOrDefault(c => c.CatId == x.RL("id"));
			var code = st.FindItem(x.Q("itemNumber"))?.Code;
			if (f == null || !f.Items.Remove(code)) return X.Fail("That item is not in the category.");
			f.Updated = DateTime.Now;
			return X.Ok($"{code} was removed from {f.CatName}.");
		});

		// ---- WishLists ----
		api.On("GET", "WishLists", x => st.WishLists.Where(w => w.Owner == x.User?.UserName).Select(Header).ToList());
		api.On("GET", "WishLists/ItemSearch", x => Catalog.Match(st, x.Q("keyword")).Take(25).Select((i, n) => st.Simple(i, x.Cust, n)).ToList());
		api.On("GET", "WishLists/{id:long}", x => Wish(st, x, x.RL("id")) is WishList w && w.Items.All(i => Fill(st, x, i) == null || true) ? new WishListModel { Header = Header(w), Items = w.Items } : X.None);
		api.On("POST", "WishLists", x =>
		{
			var m = x.B<WishListModel>();
			var name = m?.Header?.Name?.Trim();
			if (x.Anonymous) return X.Fail("Please log in.");
			if (string.IsNullOrEmpty(name)) return X.Fail("Please enter a name for the wish list.");
			if (st.WishLists.Any(w => w.Owner == x.User.UserName && w.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) return X.Fail($"You already have a wish list named {name}.");
			var items = (m.Items ?? Enumerable.Empty<WishListItem>()).ToList();
			if (items.Select(i => Fill(st, x, i)).FirstOrDefault(e => e != null) is string err) return X.Fail(err);
			foreach (var i in items) i.Id = st.NextId();
			var w = new WishList { Id = st.NextId(), Name = name, Owner = x.User.UserName, Added = DateTime.Now, Updated = DateTime.Now, Items = items };
			st.WishLists.Add(w);
			return X.Ok($"Wish list {name} was created.", w.Id.ToString());
		});
		api.On("PUT", "WishLists", x =>
		{
			var m = x.B<WishListModel>();
			var w = Wish(st, x, m?.Header?.Id ?? 0);
			if (w == null) return X.Fail("That wish list was not found.");
			var items = (m.Items ?? Enumerable.Empty<WishListItem>()).ToList();
			if (items.Select(i => Fill(st, x, i)).FirstOrDefault(e => e != null) is string err) return X.Fail(err);
			foreach (var i in items.Where(i => i.Id <= 0 || !w.Items.Any(o => o.Id == i.Id))) i.Id = st.NextId();
			w.Items = items;
			w.Updated = DateTime.Now;
			return X.Ok("The wish list was saved.", w.Id.ToString());
		});
		api.On("DELETE", "WishLists/{id:long}", x =>
			st.WishLists.RemoveAll(w => w.Id == x.RL("id") && w.Owner == x.User?.UserName) > 0 ? X.Ok("The wish list was deleted.") : X.Fail("That wish list was not found."));
		api.On("PUT", "WishLists/{id:long}/{name?}", x =>
		{
			var w = Wish(st, x, x.RL("id"));
			var name = x.R("name")?.Trim();
			if (w == null) return X.Fail("That wish list was not found.");
			if (string.IsNullOrEmpty(name)) return X.Fail("Please enter a name for the wish list.");
			if (st.WishLists.Any(o => o != w && o.Owner == w.Owner && o.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) return X.Fail($"You already have a wish list named {name}.");
			w.Name = name;
			w.Updated = DateTime.Now;
			return X.Ok($"The wish list was renamed to {name}.");
		});
		api.On("POST", "WishLists/{id:long}/items", x =>
		{
			var w = Wish(st, x, x.RL("id"));
			return (x.B<List<WishListItem>>() ?? new()).Select(i =>
			{
				if (w == null) return X.Fail("That wish list was not found.");
				if (Fill(st, x, i) is string err) return X.Fail(err);
				if (!i.IsCustom && w.Items.Any(o => !o.IsCustom && o.PartNo == i.PartNo)) return X.Fail($"{i.PartNo} is already in {w.Name}.");
				i.Id = st.NextId();
				w.Items.Add(i);
				w.Updated = DateTime.Now;
				return X.Ok($"{i.PartNo} was added to {w.Name}.", i.Id.ToString());
			}).ToList();
		});
		api.On("DELETE", "WishLists/{id:long}/items", x =>
		{
			var w = Wish(st, x, x.RL("id"));
			var ids = x.C.Request.Query["itemIds"].Select(s => long.TryParse(s, out var v) ? v : 0).ToHashSet();
			if (w == null) return X.Fail("That wish list was not found.");
			var n = w.Items.RemoveAll(i => ids.Contains(i.Id));
			w.Updated = DateTime.Now;
			return n > 0 ? X.Ok($"{n} items were removed.") : X.Fail("Those items are not in the wish list.");
		});
		api.On("POST", "WishLists/Quote", x =>
		{
			var m = x.B<WishListQuoteModel>();
			var w = Wish(st, x, m?.Header?.Id ?? 0);
			if (w == null) return X.Fail("That wish list was not found.");
			var items = (m.Items ?? w.Items).ToList();
			if (items.Count == 0) return X.Fail("The wish list is empty.");
			if (w.Status == "PENDING") return X.Fail($"This wish list was already submitted for a quote ({w.QuoteNo}).");
			var q = new Quote
			{
				No = "Q-" + st.NextId(), Cust = x.User.Code, User = x.User.UserName, Date = DateTime.Now, PO = w.Name,
				Lines = items.Where(i => !i.IsCustom && st.FindItem(i.PartNo) != null).Select(i => new OLine { Item = st.FindItem(i.PartNo).Code, Qty = i.Qty, Note = i.Note, Price = st.UnitPrice(st.FindItem(i.PartNo), i.Qty, x.Cust) }).ToList()
			};
			st.Quotes.Add(q);
			w.SubmittedOn = DateTime.Now;
			w.Status = "PENDING";
			w.QuoteNo = q.No;
			st.SendMail(st.Settings.CompanyEmail, $"Quote request {q.No} from {x.User.FullName}",
				$"Wish list {w.Name}: " + string.Join("; ", items.Select(i => $"{i.Qty} x {i.PartNo}{(i.IsCustom ? " (non-stock)" : "")}{(string.IsNullOrEmpty(i.Note) ? "" : " - " + i.Note)}")) + $"\nNote: {m.QuoteNote}");
			st.SendMail(x.User.Email, $"We received your quote request {q.No}", $"Thank you. We will price wish list {w.Name} shortly.");
			return X.Ok($"Your quote request {q.No} was sent.", q.No);
		});

		// ---- OrderTemplates ----
		api.On("GET", "OrderTemplates", x => Templates(st, x).Select(t =>
		{
			var cu = st.FindCustomer(t.Cust);
			var addr = cu?.ShipTos.FirstOrDefault(s => s.ID == t.ShipTo);
			return new OrderTemplateHeader
			{
				UID = t.UID, Name = t.Name, Description = t.Description, DateModified = t.Modified, Owner = t.Owner, CustomerID = t.Cust, DefaultShipMethodId = t.ShipMethod.ToString(),
				DefaultShipToId = t.ShipTo, DefaultPaymentMethodId = ((int)t.Payment).ToString(), DefaultCustomerAddress = addr == null ? null : $"{addr.Address1}, {addr.City}, {addr.State} {addr.Zip}",
				AllowQuickCheckout = t.QuickCheckout && cu?.Retail != true, SelectedShipToAddress = addr,
				TemplateItems = t.Lines.Select((l, n) => new OrderTemplateLine { UID = t.UID * 100 + n, TemplateUID = t.UID, PartNo = l.Item, DefaultOrderQty = (int)l.Qty, AllowQtyChange = true, SortOrder = n, UOM = st.FindItem(l.Item)?.Uom }).ToList()
			};
		}).ToList());
		api.On("GET", "OrderTemplates/Detail/{id:long}/{days:int}", x =>
		{
			var t = Template(st, x, x.RL("id"));
			if (t == null) return X.None;
			var since = DateTime.Today.AddDays(-Math.Max(1, x.RL("days")));
			var orders = st.Orders.Where(o => o.Cust == t.Cust).ToList();
			var cu = st.FindCustomer(t.Cust);
			var mine = t.Owner == x.User.UserName;
			var perm = mine ? UserPermissions.All : t.SharedWith.GetValueOrDefault(x.User.UserName, t.SharedWith.GetValueOrDefault("*"));
			return new OrderTemplateDetailModel
			{
				Lines = t.Lines.Select((l, n) =>
				{
					var it = st.FindItem(l.Item);
					return new OrderTemplateItemDetail
					{
						PartNo = it.Code, PartDescription = it.Desc, DefaultOrderQty = (int)l.Qty, AllowQtyChange = true, SortOrder = n, TemplateUID = t.UID, LineUID = t.UID * 100 + n,
						ShowPrice = !it.CallForPrice, UOM = it.Uom, PricingString = it.CallForPrice ? "Call for price" : st.Money(st.UnitPrice(it, Math.Max(1, l.Qty), cu)), Sku = st.Simple(it, cu, n),
						AnnualUsage = orders.Where(o => o.Date >= DateTime.Today.AddYears(-1)).SelectMany(o => o.Lines).Where(ol => ol.Item == it.Code).Sum(ol => ol.Qty),
						AnnualOrderCount = orders.Count(o => o.Date >= since && o.Lines.Any(ol => ol.Item == it.Code))
					};
				}).ToList(),
				Permissions = t.SharedWith.Select((s, n) => new OrderTemplatePermissionDetailsModel { UID = t.UID * 100 + n + 1, TemplateID = t.UID, PermissionsFor = s.Key, FriendlyName = st.FindUser(s.Key)?.FullName ?? "Everyone", Permissions = s.Value, AllowView = true, AllowEdit = s.Value == UserPermissions.ReadWrite })
					.Prepend(new OrderTemplatePermissionDetailsModel { UID = t.UID * 100, TemplateID = t.UID, PermissionsFor = t.Owner, FriendlyName = st.FindUser(t.Owner)?.FullName, IsOwner = true, AllowView = true, AllowEdit = true, AllowDelete = true, Permissions = UserPermissions.All }).ToList(),
				IsQuickCheckoutPermitted = t.QuickCheckout && cu?.Retail != true && perm is UserPermissions.All or UserPermissions.ReadWrite,
				PreventQuickCheckoutMissingTerms = t.Payment == PaymentTypes.OnAccount && cu?.OnAccount != true
			};
		});

		// ---- FrequentPurchases: what the customer orders most often ----
		api.On("GET", "FrequentPurchases", x => x.Cust == null ? new List<SimpleSku>() : st.Orders.Where(o => o.Cust == x.Cust.Code).SelectMany(o => o.Lines.Select(l => (o.No, l.Item, l.Qty)))
			.GroupBy(t => t.Item).OrderByDescending(g => g.Select(t => t.No).Distinct().Count()).ThenByDescending(g => g.Sum(t => t.Qty)).ThenBy(g => g.Key)
			.Select(g => st.FindItem(g.Key)).Where(i => i != null).Take(20).Select((i, n) => st.Simple(i, x.Cust, n)).ToList());
	}
}
