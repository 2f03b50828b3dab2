// Does the Silverlight plug-in's part: serves the folder it runs from as the application's web site,
// starts the application, runs its UI thread and acts on its page as the user, by typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Renlarix.LiquidPlayer.Controls;
using Renlarix.MediaKit.Sample;

namespace SilverlightHost
{
    public sealed class Plugin : IDisposable
    {
        private const string Commands = "commands: click NAME, select NAME INDEX, set NAME VALUE, drag NAME VALUE, show, quit";

        private readonly Dispatcher _dispatcher = new Dispatcher();
        private readonly HttpListener _listener = new HttpListener();
        private FrameworkElement _page;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (Plugin plugin = new Plugin(port, args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine("http://localhost:" + port + "/ " + Commands);
                string command;
                while ((command = Console.ReadLine()) != null && command != "quit")
                {
                    Console.Write(plugin.Execute(command));
                }
            }
        }

        public Plugin(int port, string audioOutputFile)
        {
            MediaElement.AudioOutputFile = audioOutputFile;
            _listener.Prefixes.Add("http://localhost:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            new Thread(_dispatcher.Run) { IsBackground = true }.Start();
            Invoke(() =>
            {
                // The application class comes straight from the linked assembly and Source is only
                // set; the real plug-in downloads this .xap, unpacks it and starts the class that
                // its manifest names.
                App application = new App();
                application.Host.Source = new Uri("http://localhost:" + port + "/Renlarix.MediaKit.Sample.xap");
                application.OnStartup();
                _page = (FrameworkElement)application.RootVisual;
                _page.OnLoaded();
            });
        }

        public string Execute(string command)
        {
            StringWriter output = new StringWriter();
            Invoke(() => Act(command.Split(' ', 3), output));
            return output.ToString();
        }

        public void Dispose()
        {
            // Unloading the page closes its media, as the plug-in does.
            Invoke(() =>
            {
                foreach (MediaElement mediaElement in NamedElements().Select(element => element.Value).OfType<MediaElement>())
                {
                    mediaElement.Source = null;
                }
            });
            _listener.Stop();
            _dispatcher.Shutdown();
        }

        private void Invoke(Action action)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        private void Act(string[] words, TextWriter output)
        {
            switch (words[0])
            {
                case "click":
                    if (Find(words[1]) is CheckBox checkBox)
                    {
                        // Only IsChecked is set here, with null going to true; a real click on a
                        // CheckBox also raises its Click event.
                        checkBox.IsChecked = checkBox.IsChecked != true;
                    }
                    else
                    {
                        ((Button)Find(words[1])).OnClick();
                    }
                    break;
                case "select":
                    ComboBox comboBox = (ComboBox)Find(words[1]);
                    comboBox.SelectedItem = comboBox.ItemsSource.Cast<object>().ElementAt(int.Parse(words[2]));
                    break;
                case "set":
                    if (Find(words[1]) is TextBox textBox)
                    {
                        textBox.Text = words[2];
                    }
                    else
                    {
                        ((Slider)Find(words[1])).Value = double.Parse(words[2], CultureInfo.InvariantCulture);
                    }
                    break;
                case "drag":
                    Slider slider = (Slider)Find(words[1]);
                    // The value jumps straight to its end between Press and Release; a real drag
                    // by the user moves the thumb through the values in between.
                    slider.Press();
                    slider.Value = double.Parse(words[2], CultureInfo.InvariantCulture);
                    slider.Release();
                    break;
                case "show":
                    foreach (KeyValuePair<string, object> element in NamedElements())
                    {
                        output.WriteLine(element.Key + ": " + Describe(element.Key, (UIElement)element.Value));
                    }
                    break;
                default:
                    output.WriteLine(Commands);
                    break;
            }
        }

        // An open child window's elements come first, as it lies over the page.
        private IEnumerable<KeyValuePair<string, object>> NamedElements()
        {
            return ChildWindow.OpenWindows.SelectMany(window => window.Names).Concat(_page.Names);
        }

        private object Find(string name)
        {
            return NamedElements().First(element => element.Key == name).Value;
        }

        private static string Describe(string name, UIElement element)
        {
            string description = element switch
            {
                TextBlock textBlock => textBlock.Text,
                TextBox textBox => textBox.Text,
                CheckBox checkBox => checkBox.Content + ", checked: " + checkBox.IsChecked,
                ContentControl contentControl => contentControl.Content?.ToString(),
                RenlarixSlider renlarixSlider => String.Format(CultureInfo.InvariantCulture, "{0:0.#} of {1:0.#}, progress {2:0.#}%",
                    renlarixSlider.Value, renlarixSlider.Maximum, renlarixSlider.ProgressPercentage),
                Slider slider => String.Format(CultureInfo.InvariantCulture, "{0:0.#} of {1:0.#}", slider.Value, slider.Maximum),
                ComboBox comboBox => comboBox.SelectedItem?.GetType().GetProperty(comboBox.DisplayMemberPath).GetValue(comboBox.SelectedItem)?.ToString(),
                MediaElement mediaElement => mediaElement.CurrentState.ToString(),
                Image image => WriteImage(name + ".ppm", (WriteableBitmap)image.Source),
                _ => String.Empty
            };
            return element.Visibility == Visibility.Collapsed ? (description + " Collapsed").Trim() : description;
        }

        // The picture goes to a binary PPM file, which image viewers and converters read.
        private static string WriteImage(string fileName, WriteableBitmap bitmap)
        {
            byte[] header = Encoding.ASCII.GetBytes("P6 " + bitmap.PixelWidth + " " + bitmap.PixelHeight + " 255\n");
            byte[] picture = new byte[header.Length + 3 * bitmap.Pixels.Length];
            header.CopyTo(picture, 0);
            for (int pixel = 0; pixel < bitmap.Pixels.Length; pixel++)
            {
                picture[header.Length + 3 * pixel] = (byte)(bitmap.Pixels[pixel] >> 16);
                picture[header.Length + 3 * pixel + 1] = (byte)(bitmap.Pixels[pixel] >> 8);
                picture[header.Length + 3 * pixel + 2] = (byte)bitmap.Pixels[pixel];
            }
            File.WriteAllBytes(fileName, picture);
            return fileName;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(state => Respond(context));
            }
        }

        private static void Respond(HttpListenerContext context)
        {
            string path = Path.Combine(AppContext.BaseDirectory, context.Request.Url.LocalPath.TrimStart('/'));
            using (HttpListenerResponse response = context.Response)
            {
                try
                {
                    if (!File.Exists(path))
                    {
                        response.StatusCode = 404;
                        return;
                    }

                    byte[] content = File.ReadAllBytes(path);
                    response.ContentLength64 = content.Length;
                    response.OutputStream.Write(content);
                }
                catch (HttpListenerException)
                {
                    // The page dropped the download, as it does when another file is opened.
                }
            }
        }
    }
}
