/*
 * Holds a feed group's numeric ID and name, both set by the constructor and left writable.
 */
namespace DorriRo_3.Models
{
    public class FeedGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public FeedGroup(int id, string name)
        {
            this.ID = id;
            this.Name = name;
        }
    }
}
