namespace myPBXwrap
{
    /// <summary>
    /// A language offered by the settings dialog: its culture code and its own name.
    /// </summary>
    public class Language
    {
        public string ShortName { get; private set; }
        public string Name { get; private set; }

        public Language(string shortName, string name)
        {
            ShortName = shortName;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
