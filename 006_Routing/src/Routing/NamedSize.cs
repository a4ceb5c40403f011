/*
 * Immutable pairing of a name with a 64-bit size; SeriesVersion builds one per entry element it
 * finds.
 */
namespace Routing
{
    public class NamedSize
    {
        private string name;
        private long size;

        public NamedSize(string name, long size)
        {
            Name = name;
            Size = size;
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public long Size
        {
            get { return size; }
            private set { size = value; }
        }
    }
}
