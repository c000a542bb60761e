namespace DorriRo_SDK.Models
{
    public class Video
    {
        public int ID { get; set; }
        public int LikeCount { get; set; }
        public bool Liked { get; set; }
        public bool Deletable { get; set; }
    }
}
