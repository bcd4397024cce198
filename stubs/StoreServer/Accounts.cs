// Stand-in for the store's server (for the app's tests and the phone program): users and accounts — the Users
// controller (user, registration with a PIN, forgotten password) and MyAccount's info, profile, customer code
// and sales-rep parts. PINs and notices go to the outbox (GET /outbox).
using ApiModels;

namespace StoreServer;

public static class Accounts
{
	static readonly Random Rnd = new();
	// Five digits, as the PIN screens say.
	static string Pin() => Rnd.Next(10000, 100000).ToString();

	public static SimpleUser Simple(Store st, X x) => Simple(st, x.User, Carts.Current(st, x, false)?.No ?? 0);

	public static SimpleUser Simple(Store st, User u, long cartNo)
	{
		if (u == null) return new SimpleUser { IsAnonymous = true, IsRetail = true, UserName = "", CartNumber = cartNo };
		var cu = st.FindCustomer(u.Code);
		return new SimpleUser
		{
			UserName = u.UserName, FirstName = u.FirstName, LastName = u.LastName, FullName = u.FullName, Email = u.Email, PhoneNumber = u.Phone,
			CustomerCode = u.Code, DefaultCustomerCode = u.Codes.FirstOrDefault(), CompanyName = cu?.Name, IsRetail = u.Retail || cu?.Retail == true,
			CartNumber = cartNo, SpendingLimitAmount = (long)u.SpendingLimit
		};
	}

	public static void Map(IEndpointRouteBuilder api, Store st)
	{
		api.On("GET", "Users/User", x => Simple(st, x));

		// ---- registration: a PIN by mail, then the details, then the account ----
		api.On("POST", "Users/CreateAccount/v2", x =>
		{
			var m = x.B<CreateAccountModel>();
			var email = m?.EmailAddress?.Trim() ?? "";
			if (!email.Contains('@') || string.IsNullOrWhiteSpace(m.FirstName)) return new CreateAccountResponse { Type = CreateAccountResponseType.ErrorEmailingPassword, ToEmail = email };
			if (st.Users.Any(u => email.Equals(u.Email, StringComparison.OrdinalIgnoreCase) || email.Equals(u.UserName, StringComparison.OrdinalIgnoreCase)))
				return new CreateAccountResponse { Type = CreateAccountResponseType.EmailAddressTaken, ToEmail = email, FullName = $"{m.FirstName} {m.LastName}".Trim() };
			var r = new Registration { Guid = Guid.NewGuid().ToString(), Pin = Pin(), Email = email, FirstName = m.FirstName.Trim(), LastName = m.LastName?.Trim() };
			st.Registrations.Add(r);
			st.SendMail(email, "Your registration PIN", $"Hello {r.FirstName}, your PIN to finish creating your account is {r.Pin}.");
			return new CreateAccountResponse { Type = CreateAccountResponseType.Successful, UserGuid = r.Guid, FullName = $"{r.FirstName} {r.LastName}".Trim(), ToEmail = email, FromEmail = st.Settings.CompanyEmail };
		});
		api.On("GET", "Users/CreateAccount", x =>
		{
			var (r, err) = Registration(st, x.Q("guid"), x.Q("pin"));
			if (r == null) return new ResponseInfo<NewAccountDetails> { ErrorInfo = err };
			return new ResponseInfo<NewAccountDetails>
			{
				IsSuccess = true, Data = new NewAccountDetails
				{
					Email = r.Email, Name = $"{r.FirstName} {r.LastName}".Trim(), RequestedUserName = r.Email, Country = "US",
					Question2 = "How did you hear about us?", AnswerList2 = new[] { "Search engine", "A friend", "Trade show", "Other" },
					Question3 = "What is your trade?", AnswerList3 = new[] { "Contractor", "Electrician", "Plumber", "Homeowner" },
					MiscFields = new[] { new UserMiscFieldConfigViewModel { Uid = 1, FieldName = "Trade license", Label = "Trade license no.", Enabled = true, ControlType = 1, ControlTypeEnum = UserMiscFieldConfig.FieldControlType.TextBox, ControlTypeString = "TextBox", AllowedValuesArray = new List<string>() } }
				}
			};
		});
		api.On("POST", "Users/CreateAccount/finalize", x =>
		{
			var (r, err) = Registration(st, x.Q("guid"), x.Q("pin"));
			var d = x.B<NewAccountDetails>();
			if (r == null) return new ResponseInfo<UserSetupResponse> { ErrorInfo = err };
			if (d == null) return new ResponseInfo<UserSetupResponse> { ErrorInfo = "The account details are missing." };
			var name = string.IsNullOrWhiteSpace(d.RequestedUserName) ? r.Email : d.RequestedUserName.Trim();
			err = string.IsNullOrEmpty(d.Password) || d.Password.Length < 6 ? "The password must have at least 6 characters."
				: d.Password != d.PasswordConfirm ? "The passwords do not match."
				: !d.AcceptTerms ? "Please accept the terms and conditions."
				: st.FindUser(name) != null ? $"The user name {name} is taken." : null;
			if (err != null) return new ResponseInfo<UserSetupResponse> { ErrorInfo = err };
			var company = st.Customers.FirstOrDefault(c => !c.Retail && !string.IsNullOrWhiteSpace(d.CompanyName) && c.Name.Equals(d.CompanyName.Trim(), StringComparison.OrdinalIgnoreCase));
			var parts = (d.Name ?? $"{r.FirstName} {r.LastName}").Trim().Split(' ', 2);
			var u = new User
			{
				UserName = name, Password = d.Password, Email = r.Email, FirstName = parts[0], LastName = parts.Length > 1 ? parts[1] : "", Phone = d.Phone,
				Retail = company == null, Codes = new() { company?.Code ?? st.Customers.First(c => c.Retail).Code }, Roles = company == null ? new() : new() { "AcctRecentOrders" },
				DefaultPayment = company == null ? PaymentTypes.CreditCard : PaymentTypes.OnAccount
			};
			u.Code = u.Codes[0];
			st.Users.Add(u);
			st.Registrations.Remove(r);
			st.SendMail(r.Email, "Welcome", $"Welcome, {u.FirstName}. Your user name is {u.UserName}.");
			return new ResponseInfo<UserSetupResponse> { IsSuccess = true, IDVal = u.UserName, Data = new UserSetupResponse { Name = u.FullName, IsApproved = true, IsContactFound = company != null, IsRetail = u.Retail } };
		});
		api.On("POST", "Users/ResendCreateAccountEmail/v2", x =>
		{
			var m = x.B<ResendCreateAccountEmailModel>();
			var r = st.Registrations.FirstOrDefault(r => r.Guid == m?.Guid);
			if (r == null) return X.Fail("This registration was not found. Please start again.");
			st.SendMail(r.Email, "Your registration PIN", $"Hello {r.FirstName}, your PIN to finish creating your account is {r.Pin}.");
			return X.Ok($"The email was sent again to {r.Email}.");
		});
		api.On("DELETE", "Users/CancelUserRegistration/{guid}", x =>
			st.Registrations.RemoveAll(r => r.Guid == x.R("guid")) > 0 ? X.Ok() : X.Fail("This registration was not found."));

		// ---- forgotten password: a PIN by mail, checked, then the new password ----
		api.On("POST", "Users/ForgotPassword/v2", x =>
		{
			var email = x.Q("email")?.Trim() ?? "";
			var u = st.Users.FirstOrDefault(u => email.Equals(u.Email, StringComparison.OrdinalIgnoreCase) || email.Equals(u.UserName, StringComparison.OrdinalIgnoreCase));
			if (u == null) return X.Fail("No account was found for that email address.");
			var r = new PasswordReset { Guid = Guid.NewGuid().ToString(), Pin = Pin(), User = u.UserName };
			st.Resets.Add(r);
			st.SendMail(u.Email, "Reset your password", $"Hello {u.FirstName}, your PIN to reset your password is {r.Pin}.");
			return X.Ok($"A PIN was sent to {u.Email}.", r.Guid);
		});
		api.On("GET", "Users/ForgotPassword", x =>
		{
			var r = st.Resets.FirstOrDefault(r => r.Guid == x.Q("guid"));
			if (r == null) return X.Fail("This request has expired. Please ask for a new PIN.");
			if (r.Pin != x.Q("pin")?.Trim()) return X.Fail("The PIN is not correct.");
			r.Guid = Guid.NewGuid().ToString();
			r.Verified = true;
			return X.Ok(null, r.Guid);
		});
		api.On("PUT", "Users/ForgotPassword", x =>
		{
			var r = st.Resets.FirstOrDefault(r => r.Guid == x.Q("guid") && r.Verified);
			var pw = x.Q("password") ?? "";
			if (r == null || r.Pin != x.Q("pin")?.Trim()) return X.Fail("This request has expired. Please ask for a new PIN.");
			if (pw.Length < 6) return X.Fail("The password must have at least 6 characters.");
			var u = st.FindUser(r.User);
			u.Password = pw;
			st.Resets.Remove(r);
			st.SendMail(u.Email, "Your password was changed", $"Hello {u.FirstName}, your password was changed.");
			return X.Ok("Your password was changed.");
		});

		// ---- MyAccount: info, profile, customer codes, sales reps ----
		api.On("GET", "MyAccount/Info", x =>
		{
			var u = x.User;
			return new MyAccountInfo
			{
				User = Simple(st, x), BillToName = x.Cust?.Name, Roles = u?.Roles.ToList() ?? new List<string>(), AllowMultipleCodes = u?.Codes.Count > 1,
				MultipleCustCodes = (u?.Codes ?? new()).Select(c => new CustCodeOption { Code = c, Display = $"{c} - {st.FindCustomer(c)?.Name}" }).ToList()
			};
		});
		api.On("GET", "MyAccount/Profile", x =>
		{
			if (x.Anonymous) return Results.StatusCode(403);
			var cu = x.Cust;
			return new MyAccountAcctInfoModel
			{
				UserProfile = Simple(st, x), CompanyName = st.Settings.CompanyName, CompanyPhone = st.Settings.CompanyPhone, SiteAddress = "https://store.api.example",
				DefaultPaymentMethod = ((int)x.User.DefaultPayment).ToString(), PaymentOptions = Carts.Payments(st, x),
				DefaultShipType = x.User.DefaultShipMethod.ToString(), ShippingOptions = st.ShipMethods.Select(m => new ShipCharges { Uid = m.Uid, DisplayText = m.Text, ShipType = m.Type, ShipMethodID = m.Uid.ToString(), OneLineDisplay = m.Text }).ToList(),
				DefaultShipTo = x.User.DefaultShipTo ?? cu?.ShipTos.FirstOrDefault()?.ID, ShipToOptions = cu?.ShipTos ?? new()
			};
		});
		api.On("PUT", "MyAccount/Profile", x =>
		{
			if (x.Anonymous) return X.Fail("Please log in.");
			var m = x.B<MyAccountProfileUpdateModel>();
			var u = x.User;
			var p = m?.UserProfile;
			if (!string.IsNullOrEmpty(m?.DefaultShipTo) && x.Cust?.ShipTos.Any(s => s.ID == m.DefaultShipTo) != true) return X.Fail("That ship-to address is not one of your account's.");
			if (p != null)
			{
				if (!string.IsNullOrWhiteSpace(p.Email) && !p.Email.Contains('@')) return X.Fail("The email address is not valid.");
				if (!string.IsNullOrWhiteSpace(p.Email) && st.Users.Any(o => o != u && p.Email.Equals(o.Email, StringComparison.OrdinalIgnoreCase))) return X.Fail("That email address is used by another account.");
				u.FirstName = string.IsNullOrWhiteSpace(p.FirstName) ? u.FirstName : p.FirstName.Trim();
				u.LastName = string.IsNullOrWhiteSpace(p.LastName) ? u.LastName : p.LastName.Trim();
				u.Email = string.IsNullOrWhiteSpace(p.Email) ? u.Email : p.Email.Trim();
				u.Phone = p.PhoneNumber ?? u.Phone;
			}
			if (int.TryParse(m?.DefaultPaymentMethod, out var pay)) u.DefaultPayment = (PaymentTypes)pay;
			if (long.TryParse(m?.DefaultShipType, out var ship) && st.ShipMethods.Any(s => s.Uid == ship)) u.DefaultShipMethod = ship;
			if (!string.IsNullOrEmpty(m?.DefaultShipTo)) u.DefaultShipTo = m.DefaultShipTo;
			return X.Ok("Your profile was saved.");
		});
		api.On("PUT", "MyAccount/CustomerCode/{code}", x =>
		{
			var code = x.R("code");
			var u = x.User;
			if (u == null) return X.Fail("Please log in.");
			var allowed = u.Codes.Concat(u.RepCustomers).FirstOrDefault(c => c.Equals(code, StringComparison.OrdinalIgnoreCase));
			if (allowed == null) return X.Fail($"You may not act for customer {code}.");
			SwitchCode(st, x, allowed);
			return X.Ok($"You are now acting for {allowed} - {st.FindCustomer(allowed)?.Name}.");
		});
		api.On("GET", "MyAccount/Salesreps", x => x.User?.SalesRepId == null
			? new SalesRepModel { SalesRepCustomerInfo = new List<SalesRepCustomerInfo>() }
			: new SalesRepModel { SalesRepId = x.User.SalesRepId, SalesRepCustomerInfo = x.User.RepCustomers.Select(c => new SalesRepCustomerInfo { CustomerID = c, Name = st.FindCustomer(c)?.Name }).ToList() });
		api.On("PUT", "MyAccount/Salesreps/select", x =>
		{
			var u = x.User;
			var id = x.Q("customerId");
			if (u?.SalesRepId == null || !u.SalesRepId.Equals(x.Q("salesRepId"), StringComparison.OrdinalIgnoreCase)) return X.Fail("You are not that sales rep.");
			// "-1" asks for the rep's own default customer again.
			var code = id == "-1" ? u.Codes[0] : u.RepCustomers.Concat(u.Codes).FirstOrDefault(c => c.Equals(id, StringComparison.OrdinalIgnoreCase));
			if (code == null) return X.Fail($"Customer {id} is not one of your customers.");
			SwitchCode(st, x, code);
			return X.Ok($"You are now acting for {code} - {st.FindCustomer(code)?.Name}.");
		});
	}

	static void SwitchCode(Store st, X x, string code)
	{
		x.User.Code = code;
		var cart = Carts.Current(st, x, false);
		if (cart != null) cart.Cust = code;
	}

	static (Registration, string) Registration(Store st, string guid, string pin)
	{
		var r = st.Registrations.FirstOrDefault(r => r.Guid == guid);
		if (r == null) return (null, "This registration was not found or was cancelled. Please start again.");
		if (r.Pin != pin?.Trim()) return (null, "The PIN is not correct.");
		return (r, null);
	}
}
