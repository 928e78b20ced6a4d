// Stand-in for the libmpv player library. mpv decodes, renders and records, and is not rebuilt here:
// this player hands the playing to WPF's MediaElement and keeps recording as a flag only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using libmpv.Models;

namespace libmpv.Host { }
namespace libmpv.Properties { }
namespace libmpv.Core { }

namespace libmpv.Models
{
    public enum TrackType { Video, Audio, Subtitle }

    public enum RepeatMode { None, One, All }

    public class Track
    {
        public int Id { get; set; }

        public string Title { get; set; }
    }
}

namespace libmpv.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEachEnumerable<T>(this IEnumerable<T> items, Action<T> action, CancellationToken token)
        {
            foreach (var item in items)
            {
                if (token.IsCancellationRequested) return;
                action(item);
            }
        }
    }
}

namespace libmpv.Player
{
    public class MpvPlayer : IDisposable
    {
        private readonly MediaElement _media;

        public event Action MediaLoaded, PlaybackFinished, RepeatOne, RepeatAll, RecordingEnded;

        public Dictionary<TrackType, List<Track>> TrackList { get; } = new Dictionary<TrackType, List<Track>>();

        /// <summary>
        /// In this stub, setting VideoTrack, AudioTrack or SubtitleTrack only stores the number and
        /// changes nothing that plays, whereas mpv switches the playing track when its vid, aid or
        /// sid property is set.
        /// </summary>
        public int VideoTrack { get; set; }

        public int AudioTrack { get; set; }

        public int SubtitleTrack { get; set; }

        public string MediaTitle => Path.GetFileName(CurrentUrl);

        public string CurrentUrl { get; private set; }

        public RepeatMode Repeat { get; set; }

        public bool IsRecording { get; set; }

        public MpvPlayer(MediaElement media)
        {
            _media = media;
            media.MediaOpened += (sender, e) =>
            {
                TrackList.Clear();
                // This stub makes at most one Video entry and one Audio entry, each a single track
                // with id 1 titled by the file name and never a Subtitle entry, whereas mpv lists
                // every track of the file, subtitles included.
                if (media.HasVideo) TrackList[TrackType.Video] = new List<Track> { new Track { Id = 1, Title = MediaTitle } };
                if (media.HasAudio) TrackList[TrackType.Audio] = new List<Track> { new Track { Id = 1, Title = MediaTitle } };
                MediaLoaded?.Invoke();
            };
            media.MediaEnded += (sender, e) =>
            {
                if (IsRecording)
                {
                    IsRecording = false;
                    RecordingEnded?.Invoke();
                }

                (Repeat == RepeatMode.One ? RepeatOne : Repeat == RepeatMode.All ? RepeatAll : PlaybackFinished)?.Invoke();
            };
        }

        /// <summary>Opens the address afresh, the same one included, and plays it.</summary>
        public Task LoadAsync(string url)
        {
            CurrentUrl = url;
            _media.Source = null;
            _media.Source = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : new Uri(Path.GetFullPath(url));
            _media.Play();
            return Task.CompletedTask;
        }

        public void Stop() => _media.Stop();

        /// <summary>Closes the media on its own thread, so any thread may call it.</summary>
        public void Dispose() => _media.Dispatcher.BeginInvoke(new Action(_media.Close));
    }
}
