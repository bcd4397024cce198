/*
 * Name and code for one state or province inside a CountryModel.
 */
namespace ApiModels
{
    public class StateProvinceModel
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
