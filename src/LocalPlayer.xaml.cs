/*
 * Hosts an mpv-backed video page that plays a list of channels and keeps the surrounding controls
 * in step with the player. The constructor copies the channels, wires the player's events and
 * starts the first entry. Player events then drive the UI: a loaded file fills the track menus and
 * shows the title, a finished file resets the page, and the repeat events replay or advance
 * through Entries. Button handlers toggle the playlist panel, the digital clock and recording.
 * Size handlers hide controls as the page narrows and keep the playlist panel at least 100 pixels
 * narrower than the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.Host;
using libmpv.Models;
using libmpv.Player;
using libmpv.Properties;
using libthemes;
using libthemes.Interactivity;
using libthemes.Services;
using Microsoft.Win32;
using belreren.Controls.Epg;
using belreren.Helpers;
using ClipboardHelpers;
using libmpv.Core;
using libthemes.Commands;
using libthemes.Controls;
using libthemes.Controls.Lists;
using libthemes.Controls.TextBlocks;
using libthemes.Helpers;
using LiveTv.Models;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged



    {
        internal readonly MpvPlayer _player;
        /// <summary>
        /// Ticks once a second and copies the current time into the digital clock; it runs only
        /// while that clock is switched on.
        /// </summary>
        private readonly DispatcherTimer _clockTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly Storyboard _sbOpacityDown, _sbOpacityUpRightArrow;
        /// <summary>
        /// Shared by every margin slide of the playlist panel and its show arrow.
        /// </summary>
        private readonly Duration _thicknessDuration = TimeSpan.FromMilliseconds(300);
        /// <summary>
        /// Texts shown through NotificationMessage; the "Playing " text ends in a space so the
        /// media title can follow it directly.
        /// </summary>
        private readonly string _playerPlaylistOffString = "Playlist off", _playerPlaylistOnString = "Playlist on",
            _playbackFinishedString = "Playback finished", _repeatOneString = "Repeat one",
            _repeatAllString = "Repeat all", _playerPlayingString = "Playing ";
        private bool _resizeInProcess;
        private string _notificationMessage;
        private EpgItem _epgItemTemp, _epgNotification;
        private Channel _currentEntry;
        private Visibility _mediaLoadedVisibility = Visibility.Collapsed;

        /// <summary>
        /// Entries is copied into a list, so later changes to the passed sequence do not reach the
        /// page; the player is created on the Media element before its events are wired.
        /// </summary>
        public LocalPlayer(IEnumerable<Channel> entries)
        {
            InitializeComponent();
            DataContext = this;
            Entries = entries.ToList();
            RightPanel.Width = MainWindow.ConfigMng.Instance.PlaylistWidth;
            _sbOpacityDown = GetStoryboardResource<Storyboard>("OpacityDown");
            _sbOpacityUpRightArrow = GetStoryboardResource<Storyboard>("OpacityUp");
            _clockTimer.Tick += delegate
            {
                var now = DateTime.Now;
                DigClock.Hours = now.Hour;
                DigClock.Minutes = now.Minute;
                DigClock.Seconds = now.Second;
            };
            _player = new MpvPlayer(Media);
            _player.MediaLoaded += OnMediaLoaded;
            // Two handlers on the same event run in subscription order, so OnMediaLoaded updates
            // the page state before FillTrackMenus rebuilds the menus.
            _player.MediaLoaded += FillTrackMenus;
            _player.PlaybackFinished += OnPlaybackFinished;
            _player.RepeatOne += OnRepeatOne;
            _player.RepeatAll += OnRepeatAll;
            _player.RecordingEnded += OnRecordingEnded;
            // The returned task is not awaited, so the constructor returns while the first channel
            // is still loading; an empty list starts nothing.
            if (Entries.Count > 0) PlayAsync(Entries[0]);
        }

        public List<Channel> Entries { get; }

        public string NotificationMessage
        {
            get => _notificationMessage;
            // Every assignment runs the change handler, even when the text is the same, so
            // repeating a message shows it again.
            set { _notificationMessage = value; OnNotificationMessageChanged(); }
        }

        public Channel CurrentEntry
        {
            get => _currentEntry;
            set { _currentEntry = value; RaisePropertyChanged(nameof(CurrentEntry)); }
        }

        /// <summary>True while the playlist shows.</summary>
        public bool TogglePlaylist { get; set; } = true;

        /// <summary>The user-info panel is not part of this page, so it is never open.</summary>
        public bool IsUserInfoOpen { get; }

        public Visibility MediaLoadedVisibility
        {
            get => _mediaLoadedVisibility;
            set { _mediaLoadedVisibility = value; RaisePropertyChanged(nameof(MediaLoadedVisibility)); }
        }

        public EpgItem EpgNotification
        {
            get => _epgNotification;
            set { _epgNotification = value; RaisePropertyChanged(nameof(EpgNotification)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void DigitalClockButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ConfigMng.Instance.IsDigitalClock = !MainWindow.ConfigMng.Instance.IsDigitalClock;

            // The flag is flipped first and the branch then follows its new value, so each click
            // alternates between showing and hiding the clock.
            if (MainWindow.ConfigMng.Instance.IsDigitalClock)
            {
          
                if (RecStart.IsChecked)
                {
                    // The clock takes the top-right area, so the recording indicators move 40
                    // pixels lower while it is shown and return to 55 and 120 when it is hidden.
                    RecordingPulse.Margin = new Thickness(0, 95, 30, 0);
                    RecRemaining.Margin = new Thickness(0, 160, 30, 0);
                }

                var dateTime = DateTime.Now;
                // The time is set before the timer starts so the clock is correct during the first
                // second, and opacity starts at 0 for the show storyboard to fade it in.
                DigClock.Opacity = 0;
                DigClock.Hours = dateTime.Hour;
                DigClock.Minutes = dateTime.Minute;
                DigClock.Seconds = dateTime.Second;
                _clockTimer.Start();
                // Resource storyboards are cloned before Begin so each run gets its own copy and
                // the shared resource is left unchanged.
                GetStoryboardResource<Storyboard>("ShowDigitalClock").Clone().Begin(DigClock);
            }
            else
            {
                _clockTimer.Stop();
            GetStoryboardResource<Storyboard>("HideDigitalClock").Clone().Begin(DigClock);
                RecordingPulse.Margin = new Thickness(0, 55, 30, 0);
                RecRemaining.Margin = new Thickness(0, 120, 30, 0);
            }
        }




        async private void ReloadAccountButton_Click(object sender, RoutedEventArgs e)
        {
    
        }

        /// <summary>
        /// Throws if the key is missing from the page resources or the resource is not of type T.
        /// </summary>
        private T GetStoryboardResource<T>(string key) => (T)Resources[key];

        /// <summary>
        /// Updates CurrentEntry and the title text before loading, so the page shows the new
        /// channel while the load is still running.
        /// </summary>
        private Task PlayAsync(Channel entry)
        {
            CurrentEntry = entry;
            FullChannelName.Text = entry.Name;
            return _player.LoadAsync(entry.Url);
        }

        /// <summary>
        /// Wraps at both ends: with 3 entries and the current one at index 2, forward gives (3 + 3)
        /// % 3 = 0, and from index 0 backward gives (-1 + 3) % 3 = 2. The list needs at least one
        /// entry, because the modulo divides by its count.
        /// </summary>
        private void MoveCurrent(bool forward)
        {
            var index = Entries.IndexOf(CurrentEntry) + (forward ? 1 : -1);
            PlayAsync(Entries[(index + Entries.Count) % Entries.Count]);
        }

        /// <summary>
        /// Returns the page to its no-media state: stops playback, empties and disables the track
        /// menus, disables recording and subtitle download, and clears both EPG fields.
        /// </summary>
        private void ResetPlayer()
        {
            _player.Stop();
            TrackInfoClear();
            MenuRecording.IsEnabled = false;
            ItemSubDownload.IsEnabled = false;
            MediaLoadedVisibility = Visibility.Collapsed;
            EpgNotification = _epgItemTemp = null;
        }

        private void TrackInfoClear()
        {
            foreach (var menu in new[] { VideoTrackMenu, AudioTrackMenu, SubTrackMenu })
            {
                menu.Items.Clear();
                menu.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets the player flag and mirrors it in the toggle and the two recording indicators; the
        /// stop handler undoes each of these steps.
        /// </summary>
        private void RecordingStart_Click(object sender, RoutedEventArgs e)
        {
            _player.IsRecording = true;
            RecStart.IsChecked = true;
            RecordingPulse.Visibility = RecRemaining.Visibility = Visibility.Visible;
        }

        private void RecordingStop_Click(object sender, RoutedEventArgs e)
        {
            _player.IsRecording = false;
            RecStart.IsChecked = false;
            RecordingPulse.Visibility = RecRemaining.Visibility = Visibility.Collapsed;
        }

        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps through the first three RepeatMode values as integers, so the third click
            // returns to the starting mode.
            _player.Repeat = (RepeatMode)(((int)_player.Repeat + 1) % 3);
            RepeatButton.Content = _player.Repeat;
        }

        private void ShowPlaylist_Click(object sender, RoutedEventArgs e)
        {
            BorderShowList.Visibility = Visibility.Collapsed;
            RightPanel.Visibility = Visibility.Visible;
            // Animating the margin to 0 slides the panel back in from the negative right margin
            // that hiding leaves on it.
            RightPanel.BeginAnimation(MarginProperty, new ThicknessAnimation(new Thickness(0), _thicknessDuration));
            _sbOpacityUpRightArrow.Clone().Begin(RightPanel);
            TogglePlaylist = true;
            NotificationMessage = _playerPlaylistOnString;
        }


        private void HidePlaylist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                                    var sb = _sbOpacityDown.Clone();

                    // The clone gets its own Completed handler, so handlers do not pile up on the
                    // shared storyboard when the panel is hidden again.
                    sb.Completed += delegate
                    {
                        RightPanel.Visibility = Visibility.Collapsed;
                        TogglePlaylist = false;
                        // The show arrow appears only while the bottom bar is visible, so a hidden
                        // control bar keeps the arrow hidden as well.
                        if (BottomBar.Opacity>0)
                        {
                            BorderShowList.Visibility = Visibility.Visible;
                            _sbOpacityUpRightArrow.Clone().Begin(BorderShowList);

                            BorderShowList.BeginAnimation(MarginProperty, new ThicknessAnimation(new Thickness(0), _thicknessDuration));
                        }
                    };

                    sb.Begin(RightPanel);

                    var width = MainWindow.ConfigMng.Instance.PlaylistWidth;
                    // A right margin of minus the saved width pushes the panel off the right edge
                    // while it fades, and it is collapsed only after the fade completes.
                    RightPanel.BeginAnimation(MarginProperty, new ThicknessAnimation(new Thickness(0, 0, -width, 0), _thicknessDuration));
                


                
                









                NotificationMessage = _playerPlaylistOffString;
                // Focus returns to the page, since the button that hid the playlist is no longer
                // shown.
                PlayerPage.Focus();
            }
            catch
            {
                // ignored
            }
        }

        private void LocalPlayer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var width = e.NewSize.Width;
            // Below 770 pixels the play controls get a right margin of one tenth of the width; at
            // 600 pixels that margin is 60.
            PlayStackPanel.Margin= width < 770 ? new Thickness(0, 0, width/10, 10) : new Thickness(0, 0, 0, 10);
            // Each control has its own cut-off, so the page sheds controls one by one as it
            // narrows; at 600 pixels the timetable, repeat and record buttons are hidden while
            // mute and volume stay.
            TimeTableButton.Visibility = width<700 ? Visibility.Collapsed : Visibility.Visible;
            RepeatButton.Visibility = width<640 ? Visibility.Collapsed : Visibility.Visible;
            RecButton.Visibility = width<555 ? Visibility.Collapsed : Visibility.Visible;
            EqualizerButton.Visibility= width<475 ? Visibility.Collapsed : Visibility.Visible;
            AlwaysTopIcon.Visibility = width<395 ? Visibility.Collapsed : Visibility.Visible;
            FullscreenButton.Visibility = width<305 ? Visibility.Collapsed : Visibility.Visible;
            MuteButton.Visibility = width < 590 ? Visibility.Collapsed : Visibility.Visible;
            VolumeSlider.Visibility = width<495 ? Visibility.Collapsed : Visibility.Visible;
            
            // Keeps the playlist at least 100 pixels narrower than the page and saves the reduced
            // width; on an 800 pixel page a 750 pixel panel becomes 700.
            if (RightPanel.Width > ActualWidth-100)
            {
                var newWidth = ActualWidth-100;
                RightPanel.Width = newWidth;
                MainWindow.ConfigMng.Instance.PlaylistWidth = newWidth;
            }

        }

        private void LeftSizeGrip_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // Dragging the grip left gives a negative change, which widens the panel; the
                // result is clamped to the panel's MinWidth and MaxWidth.
                var desiredWidth = Math.Min(Math.Max(RightPanel.MinWidth, RightPanel.ActualWidth - e.HorizontalChange), RightPanel.MaxWidth);

               
                // A width that would leave less than 100 pixels of page is dropped instead of
                // clamped, so the panel stays at its last accepted width.
                if (desiredWidth>ActualWidth - 100) return;
              

                
                RightPanel.Width = desiredWidth;
                // The width is saved on every accepted drag step, so the constructor restores it
                // the next time the page opens.
                MainWindow.ConfigMng.Instance.PlaylistWidth = desiredWidth;
            }
            catch {
            }
        }

        #region Return

        /// <summary>Releases the player; the finalizer calls it, so it runs on any thread.</summary>
        private void Return()
        {
            _player?.Dispose();
        }

        ~LocalPlayer()


        {
            Return();
        }

        #endregion



        /// <summary>
        /// Capturing the mouse keeps move events arriving on the grip while the pointer runs
        /// outside it during the resize.
        /// </summary>
        private void GridResizeGrip_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid resizeGrip)
            {
                _resizeInProcess = true;
                resizeGrip.CaptureMouse();
            }
        }

        private void GridResizeGrip_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid resizeGrip)
            {
                _resizeInProcess = false;
                resizeGrip.ReleaseMouseCapture();
            }
        }

        private void GridResizeGrip_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_resizeInProcess)
            {
                if (sender is Grid resizeGrip)
                {
                    // The pointer position relative to the main window becomes the new window
                    // size, plus 5 pixels so the grip stays under the pointer.
                    var position = e.GetPosition(MainWindow.Instance);
                    var width = position.X;
                    var height = position.Y;

                    resizeGrip.CaptureMouse();

                    width = width + 5;
                    // Sizes of 5 or less, which come from positions at or left of the window's
                    // top-left corner, are skipped.
                    if (width > 5)
                    MainWindow.Instance.Width = width;

                    height = height + 5;
                    if (height > 5)
                    MainWindow.Instance.Height = height;
                }
            }
        }

        private void OnNotificationMessageChanged()
        {
            // A null or empty message hides the notification at once instead of starting a
            // storyboard.
            if (string.IsNullOrEmpty(_notificationMessage))
            {
                NotificationPlayerInfo.Opacity = 0;
                return;
            }

            if (IsUserInfoOpen)
                GetStoryboardResource<Storyboard>("").Begin(NotificationPlayerInfo);
            else
                GetStoryboardResource<Storyboard>("").Begin(NotificationPlayerInfo);

            RaisePropertyChanged("");
        }

        private void FillTrackMenus()
        {
            TrackInfoClear();
            var trackList = _player.TrackList;
            // Clearing first means that media without a track list leaves every track menu empty
            // and disabled.
            if (trackList == null || trackList.Count <= 0) return;

            // A menu is filled and enabled only when there are at least two tracks of its type,
            // since one track leaves nothing to choose from.
            if (trackList.TryGetValue(TrackType.Video, out var videoTracks) && videoTracks != null && videoTracks.Count > 1)
            {
                var videoBuilder = new VideoTrackMenuBuilder();
                videoBuilder.Page = this;
                videoBuilder.SelectedTrack = _player.VideoTrack;
                // The builder marks the player's current track as selected while it adds each
                // track as a menu item.
                videoTracks.ForEachEnumerable(videoBuilder.AddItem, CancellationToken.None);
                VideoTrackMenu.IsEnabled = true;
            }

            if (trackList.TryGetValue(TrackType.Audio, out var audioTracks) && audioTracks != null && audioTracks.Count > 1)
            {
                var audioBuilder = new AudioTrackMenuBuilder();
                audioBuilder.Page = this;
                audioBuilder.SelectedTrack = _player.AudioTrack;
                audioTracks.ForEachEnumerable(audioBuilder.AddItem, CancellationToken.None);
                AudioTrackMenu.IsEnabled = true;
            }

            if (trackList.TryGetValue(TrackType.Subtitle, out var subtitleTracks) && subtitleTracks != null && subtitleTracks.Count > 1)
            {
                var subtitleBuilder = new SubtitleTrackMenuBuilder();
                subtitleBuilder.Page = this;
                subtitleBuilder.SelectedTrack = _player.SubtitleTrack;
                subtitleTracks.ForEachEnumerable(subtitleBuilder.AddItem, CancellationToken.None);
                SubTrackMenu.IsEnabled = true;
            }
        }

        private void OnPlaybackFinished()
        {
            // The title is cleared before ResetPlayer runs, which does not touch it.
            FullChannelName.Text = string.Empty;
            NotificationMessage = _playbackFinishedString;
            MainWindow.Log.Write("");
            ResetPlayer();
        }

        private void OnRepeatOne()
        {
            ItemSubDownload.IsEnabled = false;
            // Reloads the current channel from its URL rather than seeking back, so the page runs
            // through the loaded event again.
            PlayAsync(CurrentEntry);
            NotificationMessage = _repeatOneString;
        }

        private void OnRepeatAll()
        {
            ItemSubDownload.IsEnabled = false;
            // Advances with wrap-around, so after the last entry playback returns to the first.
            MoveCurrent(true);
            NotificationMessage = _repeatAllString;
        }

        private void OnMediaLoaded()
        {
            MenuRecording.IsEnabled = true;
            MediaLoadedVisibility = Visibility.Visible;
            // A pending EPG item is shown only once media has loaded; ResetPlayer clears both
            // fields, so it never carries over to the next channel.
            if (_epgItemTemp != null)
            {
                EpgNotification = _epgItemTemp;
            }

            NotificationMessage = _playerPlayingString + "" + _player.MediaTitle;
            // Subtitle download is enabled only here and is disabled by ResetPlayer and both
            // repeat handlers, so it is available only while a file is loaded.
            ItemSubDownload.IsEnabled = true;
            MainWindow.Log.Write("" + _player.MediaTitle + "" + _player.CurrentUrl + "");
        }

        private void OnRecordingEnded()
        {
            MainWindow.Log.Write("");
            // Reuses the stop handler so the player flag, toggle and indicators are reset
            // together; the handler does not read its sender, so null is accepted.
            RecordingStop_Click(null, new RoutedEventArgs());
        }
    }

}
