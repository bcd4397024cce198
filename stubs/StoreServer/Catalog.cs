// Stand-in for the store's server (for the app's tests and the phone program): the catalogue side — Sites, FAQ,
// Search, Suggest, Pricing, Inventory and Location.
using ApiModels;
using Newtonsoft.Json;

namespace StoreServer;

public static class Catalog
{
	public static void Map(IEndpointRouteBuilder api, IEndpointRouteBuilder v3, Store st)
	{
		api.On("GET", "FAQ", x => st.Faq);
		api.On("GET", "Sites/Settings", x => st.Settings);
		api.On("GET", "Sites/Styles", x => st.Styles);
		api.On("GET", "Sites/Banners", x => st.Banners.OrderBy(b => b.DisplayOrder));
		api.On("GET", "Sites/Categories", x =>
		{
			var id = x.QL("categoryId", -1);
			var sort = !"False".Equals(x.Q("sortCats"), StringComparison.OrdinalIgnoreCase);
			return st.Categories.Where(c => id > 0 ? c.Parent == id : c.Parent == null).Select(c => Node(st, c, sort)).Sorted(sort);
		});
		api.On("POST", "Sites/FindItHelp", x =>
		{
			var m = x.B<FindItHelpModel>();
			if (m == null || string.IsNullOrWhiteSpace(m.EmailAddress)) return X.Fail("Please give your email address.");
			st.SendMail(st.Settings.CompanyEmail, "Help me find a part",
				$"From: {m.FirstName} {m.LastName} <{m.EmailAddress}>, phone {m.PhoneNumber}\nPart: {m.PartInfo}\nImage: {(m.ImageData?.Length > 0 ? $"{m.ImageName} ({m.ImageData.Length} bytes)" : "none")}");
			st.SendMail(m.EmailAddress, "We received your request", $"Thank you, {m.FirstName}. Our team will look for: {m.PartInfo}");
			return X.Ok("Thank you. We will be in touch shortly.");
		});

		api.On("POST", "Search", x => Search(st, x, x.B<SearchItemsParams>() ?? new SearchItemsParams()));
		api.On("GET", "Search/Item", x =>
		{
			var it = st.FindItem(x.Q("itemNumber"));
			if (it == null) return X.None;
			var fav = x.User == null ? null : st.Favorites.FirstOrDefault(f => f.Owner == x.User.UserName && f.Items.Contains(it.Code));
			return st.Sku(it, x.Cust, x.Anonymous, fav == null ? null : new Favorite { CatID = fav.CatId, CatName = fav.CatName, PartNo = it.Code, UserId = x.User.UserName });
		});
		api.On("GET", "Search/Accessories", x =>
		{
			var it = st.FindItem(x.Q("ItemId")) ?? st.Items.FirstOrDefault(i => i.Id == x.Q("ItemId"));
			return (it?.Acc ?? new()).Select(st.FindItem).Where(a => a != null).Select((a, i) => st.Simple(a, x.Cust, i)).ToList();
		});
		api.On("GET", "Suggest/Preview", x => Suggest(st, x, x.Q("query"), true));
		api.On("GET", "Suggest/AutoComplete", x => Suggest(st, x, x.Q("query"), false));

		api.On("GET", "Pricing/Item", x => st.FindItem(x.Q("itemNumber")) is Item it ? st.PriceDisplay(it, x.Cust, x.Anonymous) : X.None);
		api.On("POST", "Pricing/Items", x => (x.B<List<string>>() ?? new()).Select(code => st.FindItem(code) is Item it ? st.PriceDisplay(it, x.Cust, x.Anonymous)
			: new PriceDisplay { PartNumber = code, ShowPrice = false, PriceBreaks = new(), PriceBreakDisplays = new List<PriceBreakDisplay>(), SinglePriceDisplay = new PriceDisplayReturn { HidePriceText = "Not found" } }).ToList());

		api.On("GET", "Inventory/Detail", x =>
		{
			var it = st.FindItem(x.Q("partNumber")) ?? st.Items.FirstOrDefault(i => i.Id == x.Q("inventoryId"));
			if (it == null) return X.None;
			var due = DateTime.Today.AddDays(7);
			return new InventoryDetailModel
			{
				PartNumber = it.Code, ItemID = it.Id, BaseUOM = it.Uom, SalesUOM = it.Uom, LastUpdate = DateTime.Now.ToString("g"),
				InCart = x.C.Request.Query["cart"] != "0" && Carts.Current(st, x, false)?.Lines.Any(l => l.Item == it.Code) == true,
				InvLines = st.Branches.Select(b => new InventoryDetailLineModel
				{
					Location = b.Name, Avail = it.Stock.GetValueOrDefault(b.Id), DueIn = it.DueIn.GetValueOrDefault(b.Id), Uom = it.Uom, LocDetail = st.Pickup(b),
					Committed = st.Carts.Where(c => c.Status == "Open").SelectMany(c => c.Lines).Where(l => l.Item == it.Code && (l.Location ?? st.Branches[0].Id) == b.Id).Sum(l => l.Qty),
					IsAtMaxDisplay = st.Settings.MaxInventoryQtyToShow > 0 && it.Stock.GetValueOrDefault(b.Id) > st.Settings.MaxInventoryQtyToShow
				}).ToList(),
				POLine = it.DueIn.Select(d => new InventoryPOLinesDetailModel
				{
					PO_Line_Due_Date = due, PO_Line_Required_Date = due, PO_Line_Supplier_Ship_Date = due.AddDays(-3), PO_Line_Last_Modified = DateTime.Today,
					PO_Line_Location_ID = d.Key, PO_Line_PO_Number = "PO-" + (40000 + it.Id.GetHashCode() % 1000 + d.Key.Length), PO_Line_Qty_Open = d.Value, LocDetail = st.Pickup(st.FindBranch(d.Key))
				}).ToList()
			};
		});

		api.On("GET", "Location", x =>
		{
			var pos = Locate(st, x.Q("searchAddress"));
			var max = x.QL("maxDistance", 500);
			if (pos == null) return new List<BranchLocatorModel>();
			return st.Branches.Select(b => (b, d: Miles(pos[0], pos[1], b.Lat, b.Lon))).Where(t => t.d <= max).OrderBy(t => t.d).Select(t => new BranchLocatorModel
			{
				MapID = t.b.Uid, BranchID = t.b.Uid, BranchName = t.b.Name, BranchAddress = t.b.Address, BranchCity = t.b.City, BranchState = t.b.State, BranchZip = t.b.Zip,
				BranchPhone = t.b.Phone, TollFree = t.b.TollFree, BranchHours = t.b.Hours, BranchInfo = t.b.Info, Latitude = (decimal)t.b.Lat, Longitude = (decimal)t.b.Lon,
				DistanceFromAddress = Math.Round((decimal)t.d, 1), ShowOnBranchLocator = true, ShowOnCartPickupLocations = true, ShowOnMobile = true, HoursConfig = st.Hours(t.b)
			}).ToList();
		});
	}

	static List<CategoryNode> Sorted(this IEnumerable<CategoryNode> nodes, bool sort) => sort ? nodes.OrderBy(n => n.SortOrder).ThenBy(n => n.Name).ToList() : nodes.ToList();

	static CategoryNode Node(Store st, Cat c, bool sort)
	{
		var ids = st.Descendants(c.Id).Select(d => d.Id).Append(c.Id).ToHashSet();
		var kids = st.Categories.Where(k => k.Parent == c.Id).Select(k => Node(st, k, sort)).Sorted(sort);
		var img = new List<ImageDetailStructure> { Store.Image(c.Image, c.Name) };
		return new CategoryNode
		{
			Name = c.Name, UID = c.Id.ToString(), Parent = c.Parent?.ToString(), Level = st.CatPath(c).Split(" > ").Length, Count = st.Items.Count(i => ids.Contains(i.Cat)),
			SortOrder = c.Sort, MasterCategory = c.Parent == null, Children = kids, SubCatImage = img, MasterImage = c.Parent == null ? img : new List<ImageDetailStructure>(),
			Description = c.Description, ShortDescription = c.Description, ItemCategoryID = c.Id.ToString()
		};
	}

	/// <summary>All facets of an item: its properties plus its category's name.</summary>
	public static string Facet(Store st, Item it, FacetDef f) =>
		f.Prop == "@category" ? st.Categories.FirstOrDefault(c => c.Id == it.Cat)?.Name : it.Props.GetValueOrDefault(f.Prop);

	static string Text(Store st, Item it) => string.Join(" ", new[] { it.Code, it.Desc, it.Long, st.Categories.FirstOrDefault(c => c.Id == it.Cat)?.Name }.Concat(it.Props.Values)).ToLowerInvariant();

	/// <summary>Items matching a keyword: every word must occur in the code, description, category or a property.</summary>
	public static IEnumerable<Item> Match(Store st, string keyword)
	{
		var words = (keyword ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		return st.Items.Where(i => words.All(w => Text(st, i).Contains(w)));
	}

	static SearchReturnModel Search(Store st, X x, SearchItemsParams p)
	{
		var hits = Match(st, p.Keyword);
		if (p.CategoryId > 0)
		{
			var ids = st.Descendants(p.CategoryId).Select(c => c.Id).Append(p.CategoryId).ToHashSet();
			hits = hits.Where(i => ids.Contains(i.Cat));
		}
		var selected = (p.SelectedFacets ?? Enumerable.Empty<SelectedFacet>()).Where(f => f?.FacetValue?.Any() == true).ToList();
		if (!string.IsNullOrWhiteSpace(p.FacetQuery) && p.FacetQuery.TrimStart().StartsWith("["))
			try { selected.AddRange(JsonConvert.DeserializeObject<string[][]>(p.FacetQuery).Where(a => a.Length > 2).Select(a => new SelectedFacet { FacetName = a[1], FacetValue = new[] { a[2] } })); } catch (JsonException) { }
		foreach (var sf in selected)
		{
			var def = st.Facets.FirstOrDefault(f => f.Field.Equals(sf.FacetName, StringComparison.OrdinalIgnoreCase) || f.Name.Equals(sf.FacetName, StringComparison.OrdinalIgnoreCase));
			if (def != null) hits = hits.Where(i => sf.FacetValue.Contains(Facet(st, i, def), StringComparer.OrdinalIgnoreCase));
		}
		if (p.ViewInStockOnly) hits = hits.Where(i => st.Stock(i) > 0);
		if (p.ViewPreviousPurchaseOnly) hits = hits.Where(i => st.Purchased(i, x.Cust));
		var kw = (p.Keyword ?? "").Trim();
		var desc = "Desc".Equals(p.SortOrder, StringComparison.OrdinalIgnoreCase);
		Func<Item, object> key = (p.SortField ?? "").ToLowerInvariant() switch
		{
			"item_code_slug" => i => i.Code,
			"brand_or_supplier_name_slug" => i => i.Brand ?? "",
			"price" => i => st.UnitPrice(i, 1, x.Cust),
			"description" => i => i.Desc,
			_ => null
		};
		var list = key == null
			? hits.OrderByDescending(i => i.Code.Equals(kw, StringComparison.OrdinalIgnoreCase)).ThenByDescending(i => i.Desc.Contains(kw, StringComparison.OrdinalIgnoreCase)).ThenBy(i => i.Code).ToList()
			: (desc ? hits.OrderByDescending(key) : hits.OrderBy(key)).ThenBy(i => i.Code).ToList();
		var per = p.ResultsPerPage > 0 ? p.ResultsPerPage : 20;
		var page = Math.Max(1, p.PageNumber);
		var facets = st.Facets.Select((f, n) => new SearchFacet
		{
			FacetField = f.Field, FriendlyFacetName = f.Name, SortOrder = n, IsCollapsedInList = n > 1,
			FacetValues = list.Select(i => Facet(st, i, f)).Where(v => v != null).GroupBy(v => v).OrderBy(g => g.Key)
				.Select(g => new SortableFacets { Key = g.Key, Value = g.Count().ToString(), SortableValue = g.Key.ToLowerInvariant() }).ToList()
		}).Where(f => f.FacetValues.Count > 0).ToList();
		var cat = st.Categories.FirstOrDefault(c => c.Id == p.CategoryId);
		return new SearchReturnModel
		{
			SearchReturnType = SearchReturnTypes.Results, SearchParams = p, Facets = facets, Title = cat?.Name ?? kw, PageTitle = cat?.Name ?? kw,
			PageSearchResults = new List<PageSearchInfo>(), ItemsOnly = list.Select(i => i.Code).ToList(),
			SearchResults = new ItemListModel
			{
				SkuDetails = list.Skip((int)((page - 1) * per)).Take((int)per).Select((i, n) => st.Simple(i, x.Cust, (int)((page - 1) * per) + n)).ToList(),
				SearchResultCount = list.Count, PageNo = page, TotalPages = (list.Count + per - 1) / per, Keyword = p.Keyword, Category = cat?.Id.ToString(),
				CategoryName = cat?.Name, CatBreadCrumbs = cat == null ? null : st.CatPath(cat), IsUserAnonymous = x.Anonymous, ShowItems = true, HasFacets = facets.Count > 0,
				PagingData = new(), SiteSearch = new(), FilterArray = new List<KeyValuePair<string, string>>(), PageSectionArray = Array.Empty<string>(),
				SortByConfig = new SearchSortConfig { ShowSort = true, ShowRefPrice = true, RefPriceLabel = "Price", ShowBrand = true, ShowItemCode = true },
				RowViewShowImage = true, RowViewShowDescription = true, RowViewShowPrice = true, RowViewShowInventory = true, RowViewShowAddToCart = true, RowViewShowItemCode = true
			}
		};
	}

	static SearchPreviewModel Suggest(Store st, X x, string query, bool preview)
	{
		var q = (query ?? "").Trim();
		if (q.Length == 0) return new SearchPreviewModel { ShowLinkPreviews = preview, Previews = new List<SearchPreview>() };
		var hits = Match(st, q).ToList();
		var words = hits.SelectMany(i => (i.Desc + " " + i.Code).Split(' ', ',', '/')).Where(w => w.StartsWith(q.Split(' ').Last(), StringComparison.OrdinalIgnoreCase))
			.Select(w => w.ToLowerInvariant()).Distinct().Take(5);
		var previews = new List<SearchPreview>
		{
			new() { Type = "AUTOCOMPLETE", Title = "Suggestions", Items = words.Select(w => new SuggestModelDetail { Text1 = w, Link = "/search/" + Uri.EscapeDataString(w) }).ToList() }
		};
		if (preview)
		{
			string FacetLink(string field, string value) => $"/search?keyword={Uri.EscapeDataString(q)}&facet={Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { new[] { "f", field, value } }))}";
			previews.Add(new() { Type = "ITEMS", Title = "Items", Items = hits.Take(5).Select(i => new SuggestModelDetail { Text1 = i.Code, Text2 = i.Desc, Image = i.ImagePaths().First(), Link = "/itemdetail/" + i.Code, ItemCount = 1 }).ToList() });
			previews.Add(new() { Type = "CATEGORIES", Title = "Categories", Items = hits.GroupBy(i => st.Categories.FirstOrDefault(c => c.Id == i.Cat)?.Name).Where(g => g.Key != null)
				.Select(g => new SuggestModelDetail { Text1 = g.Key, Link = FacetLink("category", g.Key), ItemCount = g.Count() }).ToList() });
			previews.Add(new() { Type = "VENDORS", Title = "Brands", Items = hits.Where(i => i.Brand != null).GroupBy(i => i.Brand)
				.Select(g => new SuggestModelDetail { Text1 = g.Key, Link = FacetLink("brand", g.Key), ItemCount = g.Count() }).ToList() });
		}
		return new SearchPreviewModel { ShowLinkPreviews = preview, Previews = previews.Where(p => p.Items.Any()).ToList() };
	}

	/// <summary>A position for a postal code, a city or "lat,lon"; null when unknown.</summary>
	public static double[] Locate(Store st, string address)
	{
		var a = (address ?? "").Trim();
		if (a.Length == 0) return null;
		var parts = a.Split(',');
		if (parts.Length == 2 && double.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lat)
			&& double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lon)) return new[] { lat, lon };
		if (st.Places.TryGetValue(a, out var p)) return p;
		var b = st.Branches.FirstOrDefault(b => b.Zip == a || a.StartsWith(b.City, StringComparison.OrdinalIgnoreCase));
		if (b != null) return new[] { b.Lat, b.Lon };
		var zip = System.Text.RegularExpressions.Regex.Match(a, @"\b\d{5}\b").Value;
		return zip != "" && st.Places.TryGetValue(zip, out p) ? p : st.Places.FirstOrDefault(kv => a.Contains(kv.Key, StringComparison.OrdinalIgnoreCase)).Value;
	}

	public static double Miles(double lat1, double lon1, double lat2, double lon2)
	{
		double R(double d) => d * Math.PI / 180;
		var h = Math.Pow(Math.Sin(R(lat2 - lat1) / 2), 2) + Math.Cos(R(lat1)) * Math.Cos(R(lat2)) * Math.Pow(Math.Sin(R(lon2 - lon1) / 2), 2);
		return 3958.8 * 2 * Math.Asin(Math.Sqrt(h));
	}
}
