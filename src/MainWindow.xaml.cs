/*
 * Builds the main window. It stores itself in Instance before the player page is created, so
 * Instance is already set while that page is built. It then shows a LocalPlayer with one Channel
 * per command-line argument after the program's own path, each named by its file name without
 * extension. Nested types hold in-memory settings and append timestamped lines to a log file
 * beside the executable.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using belreren.Pages.VideoPlayer;
using LiveTv.Models;

namespace belreren
{
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            Content = new LocalPlayer(Environment.GetCommandLineArgs().Skip(1)
                .Select(arg => new Channel { Name = Path.GetFileNameWithoutExtension(arg), Url = arg }));
        }

        public class ConfigMng
        {
            public static ConfigMng Instance { get; } = new ConfigMng();

            public bool IsDigitalClock { get; set; }

            public double PlaylistWidth { get; set; } = 300;
        }

        public static class Log
        {
            public static void Write(string message)
            {
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "belreren.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }
    }
}
