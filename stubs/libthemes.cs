// Stand-in for the libthemes control library: only the digital clock that the player page shows;
// the other namespaces are imported by the page and used for nothing.
using System.Windows.Controls;

namespace libthemes.Interactivity { }
namespace libthemes.Services { }
namespace libthemes.Commands { }
namespace libthemes.Controls.Lists { }
namespace libthemes.Controls.TextBlocks { }
namespace libthemes.Helpers { }

namespace libthemes.Controls
{
    /// <summary>A text block that shows its Hours, Minutes and Seconds as HH:mm:ss.</summary>
    public class DigitalClock : TextBlock
    {
        private int _hours, _minutes, _seconds;

        public int Hours { get => _hours; set { _hours = value; ShowTime(); } }

        public int Minutes { get => _minutes; set { _minutes = value; ShowTime(); } }

        public int Seconds { get => _seconds; set { _seconds = value; ShowTime(); } }

        private void ShowTime() => Text = $"{_hours:00}:{_minutes:00}:{_seconds:00}";
    }
}
