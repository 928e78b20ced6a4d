// Stand-in for the LiveTv library's models: only the playlist entry that the player page uses.
namespace LiveTv.Models
{
    public class Channel
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
