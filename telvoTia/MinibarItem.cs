/*
 * Holds a product name and code and shows them as name, a space, then code.
 */
namespace telvoTia
{
	class MinibarItem
	{
		public string prodName;
		public string prodCode;

		public MinibarItem(string name, string code)
		{
			this.prodName = name;
			this.prodCode = code;
		}

		public override string ToString()
		{
			return prodName + " " + prodCode;
		}
	}
}
