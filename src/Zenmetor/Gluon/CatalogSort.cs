/*
 * Catalog sort keys, each in ascending and descending form.
 */
namespace zenmetor.Gluon
{
	public enum CatalogSort
	{
		NAME_ASC = 0,
		NAME_DESC = 1,
		PRICE_ASC = 2,
		PRICE_DESC = 3,
		CURRENCY_ASC = 4,
		CURRENCY_DESC = 5,
		CUSTOM_ASC = 6,
		CUSTOM_DESC = 7
	}
}
