/*
 * Holds the user, bill-to name, role names, and a flag with CustCodeOption entries for accounts
 * with multiple codes.
 */
using System.Collections.Generic;

namespace ApiModels
{
	public class MyAccountInfo
	{
        public bool AllowMultipleCodes { get; set; }
        public IEnumerable<CustCodeOption> MultipleCustCodes { get; set; }
        public SimpleUser User { get; set; }
        public string BillToName { get; set; }
        public IEnumerable<string> Roles { get; set; }
    }
}
