/*
 * Pairs an identifier with a name; ToString returns the name, so lists display it.
 */
namespace telvoTia
{
    /// <summary>
    /// A country entry shown by its name in selection lists.
    /// </summary>
    internal class Country
    {
        public string ID;
        public string Name;

        public Country(string ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
