/*
 * Fills one of a player page's track menus with checkable entries, where each subclass names the
 * menu and the player property that a click sets. Page must be set before AddItem runs, because
 * both are reached through it. A click leaves only the clicked entry checked, then passes its
 * track id on.
 */
using System.Windows.Controls;
using belreren.Pages.VideoPlayer;
using libmpv.Models;

namespace belreren.Helpers
{
    /// <summary>Fills one of the player page's track menus; a click on an item selects that track.</summary>
    public abstract class TrackMenuBuilder
    {
        public LocalPlayer Page { get; set; }

        /// <summary>
        /// Read only as each item is created, so set it before adding items; changing it later
        /// leaves existing checkmarks unchanged.
        /// </summary>
        public int SelectedTrack { get; set; }

        protected abstract MenuItem Menu { get; }

        protected abstract void SelectTrack(int id);

        public void AddItem(Track track)
        {
            var menu = Menu;
            var item = new MenuItem { Header = track.Title, IsCheckable = true, IsChecked = track.Id == SelectedTrack };
            item.Click += delegate
            {
                // The cast needs every entry in the menu to be a MenuItem.
                foreach (MenuItem other in menu.Items) other.IsChecked = other == item;
                SelectTrack(track.Id);
            };
            menu.Items.Add(item);
        }
    }

    public class VideoTrackMenuBuilder : TrackMenuBuilder
    {
        protected override MenuItem Menu => Page.VideoTrackMenu;

        protected override void SelectTrack(int id) => Page._player.VideoTrack = id;
    }

    public class AudioTrackMenuBuilder : TrackMenuBuilder
    {
        protected override MenuItem Menu => Page.AudioTrackMenu;

        protected override void SelectTrack(int id) => Page._player.AudioTrack = id;
    }

    public class SubtitleTrackMenuBuilder : TrackMenuBuilder
    {
        protected override MenuItem Menu => Page.SubTrackMenu;

        protected override void SelectTrack(int id) => Page._player.SubtitleTrack = id;
    }
}
