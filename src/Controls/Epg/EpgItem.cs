/*
 * A data holder for one entry, carrying only a settable Title string.
 */
namespace belreren.Controls.Epg
{
    public class EpgItem
    {
        public string Title { get; set; }
    }
}
