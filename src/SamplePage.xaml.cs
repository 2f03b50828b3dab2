/*
 * Plays an MP3 from a local file or an HTTP URL through a RawMP3MediaStreamSource, lets the user
 * pick an effect that rewrites the raw PCM bytes before playback, and draws a chosen visual of the
 * decoded samples into a WriteableBitmap. On Loaded, Initialise builds the timer, dialogs and
 * bitmap, then the default file is requested, and HttpResponseCallback or the local-file button
 * hands a stream to InitialiseMedia, which creates the source and gives it to the MediaElement.
 * The source raises SampleReady with interleaved stereo shorts, which is posted to the UI thread
 * and passed to whichever render delegate SetVisualType last chose. Effects and visuals are
 * switched by swapping delegates from the combo box handlers. The render methods share the scan
 * column and the peak arrays, and the effects read the slider value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Browser;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Schulte.Silverlight.Graphics;
using Renlarix.MediaKit.Sample.Utilities;
using Mike.Rules;
using Renlarix.MediaKit.IO;
using Renlarix.MediaKit.Delegates;


namespace Renlarix.MediaKit.Sample
{
    public partial class SamplePage : UserControl
    {
        /// <summary>
        /// Replaced on every load by InitialiseMedia and null until the first load finishes. The
        /// effect handler pushes the current pre-processor to it only when it is not null.
        /// </summary>
        private RawMP3MediaStreamSource _mediaStreamSource = null;
        private SeekableStream _seekableStream = null;
        private WriteableBitmap _outputWriteableBitmap = null;
        private DispatcherTimer _timer = null;

        /// <summary>
        /// Packed colour values built once and passed straight to the bitmap drawing calls. The
        /// alternate primary colour is used only for every other band in the band scan.
        /// </summary>
        private int _primaryColour = Utilities.Colour.BuildColour(255, 0, 127, 255);
        private int _alternatePrimaryColour = Utilities.Colour.BuildColour(255, 0, 111, 207);
        private int _secondaryColour = Utilities.Colour.BuildColour(255, 0, 255, 0);
        private int _clearColour = Utilities.Colour.BuildColour(255, 0, 0, 0);

        private int _pixelStride = 0;
        /// <summary>
        /// Holds one int per bitmap pixel, each set to the clear colour, so that ClearOutputBitmap
        /// can blank the image with a single array copy. Its length must match the bitmap's Pixels
        /// array.
        /// </summary>
        private int[] _clearBuffer;
        private OpenFileDialog _openFileDialog = null;
        private WebInputWindow _webInputWindow = null;
        
        /// <summary>
        /// Per-band y positions for the peak meter, where 0 is the top and 255 the bottom. The band
        /// scan reuses _maximumPeaks as smoothed band heights, which is why SetVisualType
        /// reinitialises these arrays on every switch.
        /// </summary>
        private int[] _lastPeaks = null;
        private int[] _maximumPeaks = null;

        /// <summary>
        /// Signature shared by every render method. The array holds interleaved stereo samples:
        /// even indexes are channel 0 and odd indexes are channel 1.
        /// </summary>
        private delegate void RenderVisualsDelegate(short[] sample);

        /// <summary>
        /// Null while the None visual is selected. It is swapped and invoked only inside
        /// _visualLock.
        /// </summary>
        private RenderVisualsDelegate _currentRenderVisuals = null;
        /// <summary>
        /// Handed to the stream source through SetAudioPreProcessor. A null value is stored when
        /// the None effect is chosen.
        /// </summary>
        private AudioPreProcessorDelegate _currentAudioPreProcessor = null;
        
        private ObservableCollection<VisualDescription> _visualDescriptions;
        private ObservableCollection<EffectDescription> _effectDescriptions;

        private Rectangle _clearShape;

        /// <summary>
        /// Current drawing column shared by Scan and Band Scan. It starts at _marginLeft and wraps
        /// back there once it reaches _widthWithoutMarginRight.
        /// </summary>
        private int _xRunningScanCounter = 0;
        private int _marginLeft = 29;
        private int _widthWithoutMarginRight = 0;

        /// <summary>
        /// Last effect slider value. MapEffectRange treats it as lying between -100 and 100, and
        /// Pan uses its sign and magnitude.
        /// </summary>
        private double _effectAffectValue = 0.0;

        private object _visualLock = new object();

        private Random _randomGenerator = null;

        /// <summary>
        /// Holds unmodified copies of recent buffers for the echo effect. It is cleared, and
        /// _echoCounter reset to 1, whenever Echo is selected.
        /// </summary>
        private Queue<byte[]> _echoBuffer = new Queue<byte[]>();
        private int _echoCounter = 1;
        /// <summary>
        /// With a threshold of 5, the first four buffers only fill the queue. From the fifth call
        /// on, each buffer is mixed with the one queued four calls earlier.
        /// </summary>
        private readonly int _echoThreshold = 5;

        private int _samplesPerSecond = 0;

        private bool _clearEffectIsEnabled = false;

        /// <summary>
        /// Set by SetVisualType so that the next scan render clears the bitmap and restarts at the
        /// left margin, after which the render resets the flag.
        /// </summary>
        private bool _scanIsCleared = false;
        private bool _fftScanIsCleared = false;

        /// <summary>
        /// Nineteen meter bands. The length sizes _lastPeaks and _maximumPeaks, and the array is
        /// passed to FourierTransform.SetMeterFrequencies when the peak meter is chosen. Nineteen
        /// bars at 25 px spacing from x = 60 put the last bar at x = 510.
        /// </summary>
        private int[] _peakMeterFrequencies = new int[19]
        {
            30, 55, 80, 120, 155, 195, 250, 375, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 12000, 16000
        };

        /// <summary>
        /// Ten bands for the band scan, drawn 39 px apart, so the lowest band's baseline is at y =
        /// 390.
        /// </summary>
        private int[] _fftScanFrequencies = new int[10]
        {
            30, 80, 155, 250, 375, 500, 750, 1000, 4000, 8000
        };

        /// <summary>
        /// Combo box item that pairs a display label with the visual type that SetVisualType
        /// switches on.
        /// </summary>
        public class VisualDescription
        {
            public enum VisualTypeEnumeration
            {
                None = 0,
                PeakMeter = 1,
                Oscilloscope = 2,
                Scope = 3,
                Scan = 4,
                FFTScan = 5
            }

            public string Description
            {
                get;
                set;
            }

            public VisualTypeEnumeration VisualType
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Combo box item that pairs a display label with the effect type that
        /// effectsComboBox_SelectionChanged switches on.
        /// </summary>
        public class EffectDescription
        {
            public enum EffectTypeEnumeration
            {
                None = 0,
                Pan = 1,
                Noise = 2,
                Echo = 3,
                PitchShift = 4,
                Duet = 5
            }

            public string Description
            {
                get;
                set;
            }

            public EffectTypeEnumeration EffectType
            {
                get;
                set;
            }
        }

        public SamplePage()
        {
            // The description collections are built before InitializeComponent, so they already
            // exist when the page's elements are created. DataContext is only set later, in
            // Initialise.
            InitialiseDescriptions();
            InitializeComponent();
        }

        /// <summary>
        /// The fill value is a byte, so arrays can start at 0 to 255 only. The peak code uses 255
        /// for an empty bar and 0 for a flat band.
        /// </summary>
        private int[] InitialiseArray(int size, byte initialValue)
        {
            int[] values = new int[size];
            for (int index = 0; index < size; index++)
            {
                values[index] = initialValue;
            }

            return values;
        }

        /// <summary>
        /// Called from UserControl_Loaded. It must run before any media is loaded, because
        /// InitialiseMedia, the render methods and the state handlers all use the timer, bitmap and
        /// buffers created here.
        /// </summary>
        private void Initialise()
        {
            _randomGenerator = new Random();

            _currentRenderVisuals = new RenderVisualsDelegate(RenderPeakMeter);
            _currentAudioPreProcessor = new AudioPreProcessorDelegate(PanAudioPreProcessor);

            _openFileDialog = new OpenFileDialog();
            _openFileDialog.Filter = "MP3 files (*.mp3)|*.mp3";

            _webInputWindow = new WebInputWindow();
            // Prefills the URL dialog with dts.mp3 resolved against the application's source URI,
            // the same file that UserControl_Loaded loads by default.
            _webInputWindow.URL = new Uri(Application.Current.Host.Source, "dts.mp3").ToString();
            _webInputWindow.Closed += new EventHandler(_webInputWindow_Closed);

            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(timer_Tick);
            // Refreshes the position slider and elapsed time five times a second. The media state
            // handlers start and stop it.
            _timer.Interval = TimeSpan.FromMilliseconds(200);

            _outputWriteableBitmap = new WriteableBitmap((int)outputImage.Width, (int)outputImage.Height);
            outputImage.Source = _outputWriteableBitmap;
            _pixelStride = _outputWriteableBitmap.PixelWidth;

            // A translucent black rectangle. Rendering it over the bitmap darkens each pixel by
            // about 32/255 per frame, so old drawing fades into trails instead of being erased.
            _clearShape = new Rectangle
            {
                Width = _outputWriteableBitmap.PixelWidth,
                Height = _outputWriteableBitmap.PixelHeight,
                Fill = new SolidColorBrush(Color.FromArgb(32, 0, 0, 0))
            };

            _clearBuffer = Utilities.Array.Instantiate(_outputWriteableBitmap.Pixels.Length, _clearColour);

            _lastPeaks = InitialiseArray(_peakMeterFrequencies.Length, 255);
            _maximumPeaks = InitialiseArray(_peakMeterFrequencies.Length, 255);

            // Right limit for the scan visuals: the image width minus the 29 px left margin. For
            // example, a 600 px image gives a limit of 571.
            _widthWithoutMarginRight = Convert.ToInt32(outputImage.Width - _marginLeft);

            DataContext = this;

            // Index 1 is Peak Meter and Pan, matching the delegates assigned earlier in this
            // method.
            visualComboBox.SelectedItem = VisualDescriptions[1];
            effectsComboBox.SelectedItem = EffectDescriptions[1];

            DetermineVersions();
        }

        /// <summary>
        /// The order of these entries matters, because Initialise selects index 1 of each list by
        /// position.
        /// </summary>
        private void InitialiseDescriptions()
        {
            _visualDescriptions = new ObservableCollection<VisualDescription>();
            _visualDescriptions.Add(new VisualDescription { Description = "None", VisualType = VisualDescription.VisualTypeEnumeration.None });
            _visualDescriptions.Add(new VisualDescription { Description = "Peak Meter", VisualType = VisualDescription.VisualTypeEnumeration.PeakMeter });
            _visualDescriptions.Add(new VisualDescription { Description = "Oscilloscope", VisualType = VisualDescription.VisualTypeEnumeration.Oscilloscope });
            _visualDescriptions.Add(new VisualDescription { Description = "Scope", VisualType = VisualDescription.VisualTypeEnumeration.Scope });
            _visualDescriptions.Add(new VisualDescription { Description = "Scan", VisualType = VisualDescription.VisualTypeEnumeration.Scan });
            _visualDescriptions.Add(new VisualDescription { Description = "Band Scan", VisualType = VisualDescription.VisualTypeEnumeration.FFTScan });

            _effectDescriptions = new ObservableCollection<EffectDescription>();
            _effectDescriptions.Add(new EffectDescription { Description = "None", EffectType = EffectDescription.EffectTypeEnumeration.None });
            _effectDescriptions.Add(new EffectDescription { Description = "Pan", EffectType = EffectDescription.EffectTypeEnumeration.Pan });
            _effectDescriptions.Add(new EffectDescription { Description = "Noise", EffectType = EffectDescription.EffectTypeEnumeration.Noise });
            _effectDescriptions.Add(new EffectDescription { Description = "Echo", EffectType = EffectDescription.EffectTypeEnumeration.Echo });
            _effectDescriptions.Add(new EffectDescription { Description = "Pitch Shift", EffectType = EffectDescription.EffectTypeEnumeration.PitchShift });
            _effectDescriptions.Add(new EffectDescription { Description = "Duet", EffectType = EffectDescription.EffectTypeEnumeration.Duet });
        }

        private string GetAssemblyVersion(System.Reflection.Assembly assembly)
        {
            string version = String.Empty;

            if (!String.IsNullOrEmpty(assembly.FullName))
            {
                string[] values = assembly.FullName.Split(',');
                version = values[1].Replace("Version=", "");
            }

            return version;
        }

        private void DetermineVersions()
        {
            // Reports two versions: the assembly containing this page and the assembly that
            // defines IRawMediaStreamSource.
            System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            Type mediaKitInterface = typeof(IRawMediaStreamSource);

            string demoVersion = GetAssemblyVersion(entryAssembly);
            string mediaKitVersion = GetAssemblyVersion(mediaKitInterface.Assembly);

            versionTextBlock.Text = String.Format("demo: {0} | mediakit: {1}", demoVersion, mediaKitVersion);
        }

        /// <summary>
        /// Can run on a background thread when called from HttpResponseCallback, so every touch of
        /// UI elements is posted through the Dispatcher. The old source is unhooked and disposed at
        /// once, while stopping the player and clearing its source happen later on the UI thread.
        /// </summary>
        private void InitialiseMedia(Stream mediaStream, string name, long mediaLength)
        {
            if (_mediaStreamSource != null)
            {
                Dispatcher.BeginInvoke(
                    () =>
                    {
                        _timer.Stop();
                        mediaElement.Stop();
                        mediaElement.Source = null;
                    });

                // Unsubscribing stops the disposed source's SampleReady events from driving the
                // render delegates. Removing a newly built delegate works because delegate
                // equality compares the target and the method.
                _mediaStreamSource.SampleReady -= 
                    new SampleReadyDelegate(mediaStreamSource_SampleReady);
                _mediaStreamSource.Dispose();
                _mediaStreamSource = null;
            }

            _seekableStream = new SeekableStream(mediaStream, mediaLength);
            _mediaStreamSource = new RawMP3MediaStreamSource(_seekableStream);
            _mediaStreamSource.DownloadProgressChanged += 
                new DownloadProgressChangedDelegate(mediaStreamSource_DownloadProgressChanged);
            // Applies the effect chosen before this load, since the combo box handler only updates
            // a source that already exists.
            _mediaStreamSource.SetAudioPreProcessor(_currentAudioPreProcessor);

            _mediaStreamSource.SampleReady += new SampleReadyDelegate(mediaStreamSource_SampleReady);

            // SetSource must run on the UI thread. The source is fully configured with its events
            // and pre-processor before it is handed to the player.
            Dispatcher.BeginInvoke(() =>
                {
                    mediaElement.SetSource(_mediaStreamSource);
                    nameTextBlock.Text = name;
                });
        }

        private bool IsURLValid(string url)
        {
            return true;
        }

        /// <summary>
        /// Sends an asynchronous GET on the client HTTP stack. The response arrives in
        /// HttpResponseCallback on a background thread.
        /// </summary>
        private void InitialiseInternetMedia(string url)
        {
            if (IsURLValid(url))
            {
                Uri requestUri = new Uri(url);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequestCreator.ClientHttp.Create(requestUri);
                httpWebRequest.Method = "GET";
                // Turning off read buffering lets the response stream be handed over before the
                // whole body has downloaded, so playback and the download progress events can run
                // while data still arrives.
                httpWebRequest.AllowReadStreamBuffering = false;
                httpWebRequest.BeginGetResponse(new AsyncCallback(HttpResponseCallback), httpWebRequest);
            }
        }

        private void HttpResponseCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)asynchronousResult.AsyncState;
            HttpWebResponse httpWebResponse;
            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.EndGetResponse(asynchronousResult);
            }
            catch (WebException)
            {
                // An error status or an unreachable host leaves the current media as it is; thrown
                // here, on a background thread, it would end the application.
                return;
            }
            // The shown name is the file part of the final response URI. ContentLength is passed
            // as the stream length.
            Stream streamResponse = httpWebResponse.GetResponseStream();
            InitialiseMedia(streamResponse, System.IO.Path.GetFileName(httpWebResponse.ResponseUri.LocalPath), httpWebResponse.ContentLength);
        }

        /// <summary>
        /// Shows only the minutes and seconds components, so a duration of 1:05:03 displays as
        /// 05:03.
        /// </summary>
        private string FormatTimeSpan(TimeSpan timeSpan)
        {
            return String.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
        }

        /// <summary>
        /// MapEffectRange linearly maps the effect slider from +100 to -100, onto the specified range.
        /// </summary>
        private float MapEffectRange(float mapStart, float mapEnd)
        {
            float sliderSpan = 200.0F;
            float range = mapEnd - mapStart;
            float shiftedEffectValue = Convert.ToSingle(_effectAffectValue + 100.0);
            // With a range of 0.5 to 2.0: a slider value of -100 gives 0.5, 0 gives 100/200 × 1.5
            // + 0.5 = 1.25, and 100 gives 2.0.
            return ((shiftedEffectValue / sliderSpan) * range) + mapStart;
        }

        private void ClearOutputBitmap()
        {
            // Overwrites every pixel from the precomputed buffer. FlushOutputBitmap is still
            // needed before the change is shown.
            _clearBuffer.CopyTo(_outputWriteableBitmap.Pixels, 0);
        }

        private void RunClearEffect()
        {
            // Alpha-blends _clearShape over the current pixels, leaving fading trails. Callers
            // invalidate the bitmap afterwards.
            _outputWriteableBitmap.Render(_clearShape, new MatrixTransform() );
        }

        private void FlushOutputBitmap()
        {
            _outputWriteableBitmap.Invalidate();
        }

        /// <summary>
        /// Draws two line traces, channel 0 centred at y = 128 and channel 1 at y = 256. The
        /// drawing itself is queued to the UI thread, so it runs after the SampleReady handler
        /// returns.
        /// </summary>
        private void RenderOscilloscope(short[] samples)
        {
            Dispatcher.BeginInvoke(() => 
                {
                    int y = 0, x = 0;
                    int xStart = 10;
                    const int halfChannelHeight = 128;
                    int frameWidth = samples.Length;
                    int xChannel0Last = xStart;
                    int yChannel0Last = halfChannelHeight;
                    int xChannel1Last = xStart;
                    int yChannel1Last = 2 * halfChannelHeight;

                    // Without the fade effect each frame starts from a blank bitmap. With it, the
                    // old frame stays and is darkened after the new lines are drawn.
                    if (!_clearEffectIsEnabled)
                    {
                        ClearOutputBitmap();
                    }
                    
                    // The step of 8 shorts skips four stereo frames. x = frameCounter / 4 + 10
                    // then advances 2 px per step, so 4096 shorts span x = 10 to about 1032.
                    for (int frameCounter = 0; frameCounter < frameWidth; frameCounter += 2 << 2)
                    {
                        x = (frameCounter >> 2) + xStart;

                        // An arithmetic shift by 8 scales a sample to the range -128 to 127.
                        // Adding 128 keeps channel 0 within 0 to 255, for example -32768 gives 0
                        // and 32767 gives 255.
                        y = (samples[frameCounter] >> 8) + halfChannelHeight;
                        _outputWriteableBitmap.DrawLine(xChannel0Last, yChannel0Last, x, y, _primaryColour);
                        xChannel0Last = x;
                        yChannel0Last = y;

                        // The odd index is the channel 1 sample of the same frame. Every read of
                        // frameCounter + 1 assumes the array length is even.
                        y = (samples[frameCounter + 1] >> 8) + 2 * halfChannelHeight;
                        _outputWriteableBitmap.DrawLine(xChannel1Last, yChannel1Last, x, y, _secondaryColour);
                        xChannel1Last = x;
                        yChannel1Last = y;
                    }

                    if (_clearEffectIsEnabled)
                    {
                        RunClearEffect();
                    }
                    FlushOutputBitmap();
                });
        }

        /// <summary>
        /// Draws vertical bars whose half-length is the sample magnitude. Channel 0 bars are
        /// centred on y = 128 and channel 1 bars on y = 256, one column per two frames.
        /// </summary>
        private void RenderScope(short[] samples)
        {
            Dispatcher.BeginInvoke(() => 
                {
                    int halfBarLength = 0;
                    int x = 10;
                    const int halfChannelHeight = 128;
                    int frameWidth = samples.Length;
                    
                    if (!_clearEffectIsEnabled)
                    {
                        ClearOutputBitmap();
                    }

                    // The step of 4 shorts is two stereo frames, and x advances one pixel per
                    // step. For example, 4096 shorts give 1024 columns from x = 10.
                    for (int frameCounter = 0; frameCounter < frameWidth; frameCounter += 2 << 1)
                    {
                        // The magnitude is at most 128, since -32768 >> 8 is -128. A bar therefore
                        // never exceeds 256 px in total.
                        halfBarLength = System.Math.Abs(samples[frameCounter] >> 8);
                        _outputWriteableBitmap.DrawLine(x, halfChannelHeight - halfBarLength, x, halfBarLength + halfChannelHeight, _primaryColour);

                        halfBarLength = System.Math.Abs(samples[frameCounter + 1] >> 8);
                        _outputWriteableBitmap.DrawLine(x, 2 * halfChannelHeight - halfBarLength, x, halfBarLength + 2 * halfChannelHeight, _secondaryColour);

                        x++;
                    }

                    if (_clearEffectIsEnabled)
                    {
                        RunClearEffect();
                    }
                    FlushOutputBitmap();
                });
        }

        /// <summary>
        /// Draws one column per call. Each pixel row is the averaged loudness of two frames, with
        /// one row per 4 shorts, and the column moves right by one on each call.
        /// </summary>
        private void RenderScan(short[] samples)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    byte intensity = 0;
                    int height = (int)outputImage.Height;
                    int frameWidth = samples.Length;
                    int yDraw = 0;

                    // Set by SetVisualType, so the first render after switching to Scan starts on
                    // a blank bitmap at the left margin.
                    if (_scanIsCleared)
                    {
                        ClearOutputBitmap();
                        _xRunningScanCounter = _marginLeft;
                        _scanIsCleared = false;
                    }

                    for (int frameCounter = 0; frameCounter < frameWidth; frameCounter += 2 << 1)
                    {
                        // Each channel's sample is shifted right by 7 to give a value up to about
                        // 255. The two magnitudes are then averaged, for example 16000 and 8000
                        // become 125 and 62, averaging 93.
                        intensity = (byte)System.Math.Abs(samples[frameCounter] >> 7);
                        intensity = (byte)((intensity + System.Math.Abs(samples[frameCounter + 1] >> 7)) >> 1);

                        // Writes the pixel from the intensity, using the component overload of
                        // SetPixel.
                        _outputWriteableBitmap.SetPixel(_xRunningScanCounter, yDraw, 0, intensity, 0);

                        yDraw++;

                        // Stops once the image height is filled, so any samples beyond height × 4
                        // shorts are not drawn.
                        if (yDraw >= height)
                        {
                            break;
                        }
                    }

                    // Draws a marker line just right of the new column, which the next call's
                    // pixels overwrite.
                    _outputWriteableBitmap.DrawLine(_xRunningScanCounter + 1, 0, _xRunningScanCounter + 1, height, _primaryColour);
                    _xRunningScanCounter++;

                    // On wrapping, the marker at the right edge is erased with the clear colour
                    // before the column returns to the left margin.
                    if (_xRunningScanCounter >= _widthWithoutMarginRight)
                    {
                        _outputWriteableBitmap.DrawLine(_xRunningScanCounter, 0, _xRunningScanCounter, height, _clearColour);
                        _xRunningScanCounter = _marginLeft;
                    }

                    FlushOutputBitmap();
                });
        }

        /// <summary>
        /// Moves a bar position toward a new target. A rising bar (smaller y) jumps halfway there
        /// at once, while a falling bar drops by only speed pixels per call, up to cutOff. For
        /// example, current 100 and target 40 give 70, and current 100 and target 200 give 102 at
        /// speed 2. Equal values stay put.
        /// </summary>
        private int CalculatePeakDelay(int currentValue, int comparisonValue, int speed, int cutOff)
        {
            int interpolation = (currentValue + comparisonValue) >> 1;
            int smallestValue = System.Math.Min(currentValue, interpolation);

            if (smallestValue < interpolation)
            {
                smallestValue += speed;

                if (smallestValue > cutOff)
                {
                    smallestValue = cutOff;
                }
            }
            else
            {
                smallestValue = interpolation;
            }

            return smallestValue;
        }

        /// <summary>
        /// Frequency magnitudes come from Utilities.PeakMeter for the bands last set through
        /// FourierTransform.SetMeterFrequencies. The loop indexes the peak arrays by band, so they
        /// must be at least as long as the returned array.
        /// </summary>
        private void RenderPeakMeter(short[] samples)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    // Bars are 17 px wide on a 25 px pitch starting at x = 60. The peak marker is
                    // one pixel wider than its bar.
                    int space = 25;
                    int width = space - 8;
                    int markerWidth = width + 1;
                    int x = 60;
                    byte[] frequencies = Utilities.PeakMeter.CalculateFrequencies(samples, _mediaStreamSource.SamplesPerSecond);

                    if (!_clearEffectIsEnabled)
                    {
                        ClearOutputBitmap();
                    }

                    int height = 255;
                    int barLeft = 0;
                    int valueHeight = 0;

                    for (int valueCounter = 0; valueCounter < frequencies.Length; valueCounter++)
                    {
                        barLeft = (valueCounter * space) + x;
                        // Converts the magnitude to a y coordinate, so 255 draws from the top and
                        // 0 gives an empty bar at y = 255.
                        valueHeight = height - frequencies[valueCounter];

                        // _lastPeaks uses speed 2 and _maximumPeaks uses speed 1, so the marker
                        // line falls half as fast as the bar and lingers above it.
                        _lastPeaks[valueCounter] = CalculatePeakDelay(_lastPeaks[valueCounter], valueHeight, 2, height);
                        _maximumPeaks[valueCounter] = CalculatePeakDelay(_maximumPeaks[valueCounter], valueHeight, 1, height);

                        _outputWriteableBitmap.DrawFilledRectangle(barLeft, _lastPeaks[valueCounter], barLeft + width, height, _primaryColour);
                        // The marker is hidden while the bar is empty at the bottom.
                        if (_lastPeaks[valueCounter] < height)
                        {
                            _outputWriteableBitmap.DrawLine(barLeft, _maximumPeaks[valueCounter], barLeft + markerWidth, _maximumPeaks[valueCounter], _secondaryColour);
                        }
                    }

                    if (_clearEffectIsEnabled)
                    {
                        RunClearEffect();
                    }
                    FlushOutputBitmap();
                });
        }

        /// <summary>
        /// Draws one column per call, with a vertical segment per band, lowest band at the bottom.
        /// It shares _xRunningScanCounter with Scan and reuses _maximumPeaks as smoothed heights.
        /// </summary>
        private void RenderFFTScan(short[] samples)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    int height = (int) outputImage.Height;
                    int width = (int) outputImage.Width;
                    byte[] frequencies = Utilities.PeakMeter.CalculateFrequencies(samples, _mediaStreamSource.SamplesPerSecond);

                    if (_fftScanIsCleared)
                    {
                        ClearOutputBitmap();
                        _xRunningScanCounter = _marginLeft;
                        _fftScanIsCleared = false;
                    }
                    
                    int y = 0;
                    int endHeight = 0;
                    int valueHeight = 0;
                    int valueCount = frequencies.Length;
                    int colourToUse = _primaryColour;
                    bool useAlternateColour = false;

                    // Blanks the current column first, since the bitmap is not cleared between
                    // calls.
                    _outputWriteableBitmap.DrawLine(_xRunningScanCounter, 0, _xRunningScanCounter, height, _clearColour);

                    for (int valueCounter = 0; valueCounter < valueCount; valueCounter++)
                    {
                        // Halves the magnitude to at most 127, which keeps bands from overlapping
                        // much within their 39 px spacing.
                        valueHeight = frequencies[valueCounter] >> 1;

                        // Band 0 sits at y = 390 and band 9 at y = 39 when there are ten bands.
                        y = (valueCount - valueCounter) * 39;
 
                        // Averages the previous height with the new one, for example 40 and 100
                        // give 70, which smooths the column-to-column changes.
                        _maximumPeaks[valueCounter] = (_maximumPeaks[valueCounter] + valueHeight) >> 1;
                        endHeight = y - _maximumPeaks[valueCounter];

                        if (useAlternateColour)
                        {
                            colourToUse = _alternatePrimaryColour;
                        }
                        else
                        {
                            colourToUse = _primaryColour;
                        }
                        
                        useAlternateColour = !useAlternateColour;
                        
                        // A zero height would draw a degenerate line, so only the baseline pixel
                        // is set.
                        if (endHeight == y)
                        {
                            _outputWriteableBitmap.SetPixel(_xRunningScanCounter, y, colourToUse);
                        }
                        else
                        {
                            _outputWriteableBitmap.DrawLine(_xRunningScanCounter, endHeight, _xRunningScanCounter, y, colourToUse);
                        }
                    }

                    // The same moving-marker and wrap-around scheme as RenderScan, with the marker
                    // in the secondary colour.
                    _outputWriteableBitmap.DrawLine(_xRunningScanCounter + 1, 0, _xRunningScanCounter + 1, height, _secondaryColour);
                    _xRunningScanCounter++;

                    if (_xRunningScanCounter >= _widthWithoutMarginRight)
                    {
                        _outputWriteableBitmap.DrawLine(_xRunningScanCounter, 0, _xRunningScanCounter, height, _clearColour);
                        _xRunningScanCounter = _marginLeft;
                    }

                    FlushOutputBitmap();
                });
        }

        /// <summary>
        /// Overwrites one stereo frame in every 256 bytes, or every 64th frame, with random noise.
        /// Both channels get the same value, and all other bytes are left unchanged.
        /// </summary>
        private void NoiseAudioPreProcessor(byte[] rawSamples)
        {
            for (int sampleCounter = 0; sampleCounter < rawSamples.Length; sampleCounter += 16 << 4)
            {
                // Random.Next excludes the upper bound, so the values range from -16000 to 15999.
                short noiseSampleLeft = (short) _randomGenerator.Next(-16000, 16000);
                byte[] rawSampleLeft = BitConverter.GetBytes(noiseSampleLeft);
                System.Array.Copy(rawSampleLeft, 0, rawSamples, sampleCounter, 2);
                System.Array.Copy(rawSampleLeft, 0, rawSamples, sampleCounter + 2, 2);
            }
        }

        /// <summary>
        /// Attenuates one channel in place, working through 4-byte frames of two 16-bit samples. A
        /// positive slider value scales channel 0 and a negative one scales channel 1, each by 1 -
        /// |value|/100. A value of 0 returns immediately.
        /// </summary>
        private void PanAudioPreProcessor(byte[] rawSamples)
        {
            double value = _effectAffectValue;

            if (value == 0.0)
            {
                return;
            }

            bool leftToRight = value > 0;
            // For example, a slider value of 50 scales channel 0 by 0.5, and -100 silences channel
            // 1.
            value = 1 - System.Math.Abs(value) / 100.0;

            int frameIndex = 0;
            short sample;

            for (int sampleCounter = 0; sampleCounter < rawSamples.Length; sampleCounter += 4)
            {
                frameIndex = sampleCounter;
                if (!leftToRight)
                {
                    frameIndex += 2;
                }

                // The product never exceeds the original magnitude, because the factor lies
                // between 0 and 1, so the conversion back to short stays in range.
                sample = Convert.ToInt16(BitConverter.ToInt16(rawSamples, frameIndex) * value);
                System.Array.Copy(BitConverter.GetBytes(sample), 0, rawSamples, frameIndex, 2);
            }
        }

        /// <summary>
        /// Mixes each buffer with a buffer queued four calls earlier, sample by sample, as their
        /// average. The mixing starts only once the queue has filled.
        /// </summary>
        private void EchoAudioPreProcessor(byte[] rawSamples)
        {
            short sample, delayedSample;
            byte[] rawDelayedSample;

            // The copy is queued before mixing, so later echoes are built from unprocessed audio
            // rather than from output that already contains echoes.
            byte[] rawSamplesCopy = new byte[rawSamples.Length];
            rawSamples.CopyTo(rawSamplesCopy, 0);
            _echoBuffer.Enqueue(rawSamplesCopy);

            // The counter stops at 5 once reached, so every later call both enqueues and dequeues,
            // and the queue stays four buffers deep.
            if (_echoCounter % _echoThreshold == 0)
            {
                rawDelayedSample = _echoBuffer.Dequeue();

                for (int sampleCounter = 0; sampleCounter < rawSamples.Length; sampleCounter += 2)
                {
                    sample = BitConverter.ToInt16(rawSamples, sampleCounter);
                    delayedSample = BitConverter.ToInt16(rawDelayedSample, sampleCounter);

                    // The average is an int, so GetBytes returns four bytes, and only the first
                    // two are copied back as the 16-bit sample.
                    System.Array.Copy(BitConverter.GetBytes((delayedSample + sample) / 2), 0, rawSamples, sampleCounter, 2);
                }
            }
            else
            {
                _echoCounter++;
            }
        }

        /// <summary>
        /// Averages each stereo frame to mono, pitch-shifts it through PitchShifter by the
        /// slider-mapped factor, clamps the result to 16-bit range, and writes the same value to
        /// both channels. The output is therefore always mono.
        /// </summary>
        private void PitchShiftAudioPreProcessor(byte[] rawSamples)
        {
            int sampleCount = rawSamples.Length >> 2; // Divided by 4, because of 2 channels and byte to word conversion.
            float[] convertedSamples = new float[sampleCount];
            byte[] throughputSample;
            // A slider value of 0 maps to 1.25, giving the factor range of 0.5 to 2.0 described at
            // MapEffectRange.
            float pitchShiftValue = MapEffectRange(0.5F, 2.0F);
            float sampleValue;

            // Convert into WORDS, and convert them into floats in the range [-1, 1]
            for (int sampleCounter = 0; sampleCounter < sampleCount; sampleCounter++)
            {
                sampleValue = BitConverter.ToInt16(rawSamples, sampleCounter << 2);
                sampleValue += BitConverter.ToInt16(rawSamples, (sampleCounter << 2) + 2);
                // For example, left 1000 and right 3000 average to 2000, which becomes 2000 /
                // 32768 ≈ 0.061.
                convertedSamples[sampleCounter] = (sampleValue / 2.0F) / 32768.0F;
            }

            // The call passes the converted samples, their count and the stream's sample rate, and
            // the shifted samples are read back from the same array afterwards.
            PitchShifter.PitchShift(pitchShiftValue, sampleCount, 1024, 4, _mediaStreamSource.SamplesPerSecond, convertedSamples);

            // Convert the floats back into bytes, and stick them back in the rawSamples
            for (int sampleCounter = 0; sampleCounter < sampleCount; sampleCounter++)
            {
                sampleValue = convertedSamples[sampleCounter] * 32768.0F;

                // The shifted signal can exceed ±1.0, so it is clamped before the cast to short,
                // which would otherwise wrap.
                if (sampleValue > 32767.0F)
                {
                    sampleValue = 32767.0F;
                }
                else if (sampleValue < -32768.0F)
                {
                    sampleValue = -32768.0F;
                }

                throughputSample = BitConverter.GetBytes((short)sampleValue);
                System.Array.Copy(throughputSample, 0, rawSamples, sampleCounter << 2, 2);
                System.Array.Copy(throughputSample, 0, rawSamples, (sampleCounter << 2) + 2, 2);
            }
        }

        /// <summary>
        /// Runs the same mono pitch shift as PitchShiftAudioPreProcessor, then averages the shifted
        /// signal with the unshifted input. Both channels receive the same mixed sample.
        /// </summary>
        private void DuetAudioPreProcessor(byte[] rawSamples)
        {
            int sampleCount = rawSamples.Length >> 2; // Divided by 4, because of 2 channels and byte to word conversion.
            float[] convertedSamples = new float[sampleCount];
            byte[] throughputSample;
            float pitchShiftValue = MapEffectRange(0.5F, 2.0F);
            float sampleValue;

            // Convert into WORDS, and convert them into floats in the range [-1, 1]
            for (int sampleCounter = 0; sampleCounter < sampleCount; sampleCounter++)
            {
                sampleValue = BitConverter.ToInt16(rawSamples, sampleCounter << 2);
                sampleValue += BitConverter.ToInt16(rawSamples, (sampleCounter << 2) + 2);
                convertedSamples[sampleCounter] = (sampleValue / 2.0F) / 32768.0F;
            }

            PitchShifter.PitchShift(pitchShiftValue, sampleCount, 1024, 4, _mediaStreamSource.SamplesPerSecond, convertedSamples);

            // Mix them together
            for (int sampleCounter = 0; sampleCounter < sampleCount; sampleCounter++)
            {
                // Reads the two channels again from the unmodified bytes. Their sum, not their
                // mean, becomes the dry part of the mix.
                sampleValue = BitConverter.ToInt16(rawSamples, sampleCounter << 2);
                sampleValue += BitConverter.ToInt16(rawSamples, (sampleCounter << 2) + 2);

                // For example, left 1000, right 3000 and a shifted value of 0.05 give (1638.4 +
                // 4000) / 2 ≈ 2819.
                sampleValue = ( (convertedSamples[sampleCounter] * 32768.0F) + sampleValue) / 2.0F;
                
                if (sampleValue > 32767.0F)
                {
                    sampleValue = 32767.0F;
                }
                else if (sampleValue < -32768.0F)
                {
                    sampleValue = -32768.0F;
                }

                throughputSample = BitConverter.GetBytes((short)sampleValue);
                System.Array.Copy(throughputSample, 0, rawSamples, sampleCounter << 2, 2);
                System.Array.Copy(throughputSample, 0, rawSamples, (sampleCounter << 2) + 2, 2);
            }
        }

        /// <summary>
        /// Shows the heads-up overlay that matches the chosen visual, resets the state that visual
        /// depends on, and swaps the render delegate. It all runs under _visualLock, so that
        /// SampleReady never invokes a half-switched delegate.
        /// </summary>
        private void SetVisualType(VisualDescription visualDescription)
        {
            lock (_visualLock)
            {
                if (visualDescription.VisualType == VisualDescription.VisualTypeEnumeration.FFTScan)
                {
                    fftScanHUD.Visibility = Visibility.Visible;
                }
                else
                {
                    fftScanHUD.Visibility = Visibility.Collapsed;
                }

                if (visualDescription.VisualType == VisualDescription.VisualTypeEnumeration.PeakMeter)
                {
                    peakMeterHUD.Visibility = Visibility.Visible;
                }
                else
                {
                    peakMeterHUD.Visibility = Visibility.Collapsed;
                }

                switch (visualDescription.VisualType)
                {
                    case VisualDescription.VisualTypeEnumeration.None:
                        _currentRenderVisuals = null;
                        ClearOutputBitmap();
                        FlushOutputBitmap();
                        break;
                    case VisualDescription.VisualTypeEnumeration.PeakMeter:
                        // Changes the bands that later CalculateFrequencies calls return, and
                        // resets both peak arrays so the bars start empty.
                        FourierTransform.SetMeterFrequencies(_peakMeterFrequencies);
                        _lastPeaks = InitialiseArray(_peakMeterFrequencies.Length, 255);
                        _maximumPeaks = InitialiseArray(_peakMeterFrequencies.Length, 255);
                        _currentRenderVisuals = new RenderVisualsDelegate(RenderPeakMeter);
                        break;
                    case VisualDescription.VisualTypeEnumeration.Oscilloscope:
                        _currentRenderVisuals = new RenderVisualsDelegate(RenderOscilloscope);
                        break;
                    case VisualDescription.VisualTypeEnumeration.Scope:
                        _currentRenderVisuals = new RenderVisualsDelegate(RenderScope);
                        break;
                    case VisualDescription.VisualTypeEnumeration.Scan:
                        _scanIsCleared = true;
                        _currentRenderVisuals = new RenderVisualsDelegate(RenderScan);
                        break;
                    case VisualDescription.VisualTypeEnumeration.FFTScan:
                        FourierTransform.SetMeterFrequencies(_fftScanFrequencies);
                        // Keeps the existing array length but fills it with zeros, so the smoothed
                        // band heights start flat.
                        _maximumPeaks = InitialiseArray(_maximumPeaks.Length, 0);
                        _fftScanIsCleared = true;
                        _currentRenderVisuals = new RenderVisualsDelegate(RenderFFTScan);
                        break;
                }
            }
        }

        /// <summary>
        /// Exposes the visual list so that bindings can reach it once DataContext is set to this
        /// page.
        /// </summary>
        public ObservableCollection<VisualDescription> VisualDescriptions
        {
            get
            {
                return _visualDescriptions;
            }
        }

        public ObservableCollection<EffectDescription> EffectDescriptions
        {
            get
            {
                return _effectDescriptions;
            }
        }

        /// <summary>
        /// Builds the page state first, then requests the default dts.mp3 beside the application.
        /// That file starts playing through the same HTTP path as a URL the user enters.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialise();
            Uri defaultFileUri = new Uri(Application.Current.Host.Source, "dts.mp3");
            InitialiseInternetMedia(defaultFileUri.ToString());
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Reads the position from the stream source rather than the player, and runs only
            // while the timer is started.
            TimeSpan position = _mediaStreamSource.Position;
            positionSlider.Value = position.TotalMilliseconds;
            currentTimeTextBlock.Text = FormatTimeSpan(position);
        }

        /// <summary>
        /// Raised by the stream source with decoded samples and posted to the UI thread. The lock
        /// covers only choosing and calling the delegate, and each render method queues its own
        /// drawing through the Dispatcher.
        /// </summary>
        private void mediaStreamSource_SampleReady(object sender, short[] samples)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    lock (_visualLock)
                    {
                        if (_currentRenderVisuals != null)
                        {
                            _currentRenderVisuals(samples);
                        }
                    }
                });
        }

        private void mediaStreamSource_DownloadProgressChanged(object sender, double downloadProgress)
        {
            // The progress value is posted because the event comes from the stream source, not the
            // UI thread.
            Dispatcher.BeginInvoke(() =>
                {
                    positionSlider.ProgressPercentage = downloadProgress;
                });
        }

        private void _webInputWindow_Closed(object sender, EventArgs e)
        {
            // The dialog's result is null until it is set, so GetValueOrDefault treats a dialog
            // closed without a choice as cancelled.
            if (_webInputWindow.DialogResult.GetValueOrDefault() == true)
            {
                InitialiseInternetMedia(_webInputWindow.URL);
            }
        }

        #region User Interface Events

        private void loadInternetButton_Click(object sender, RoutedEventArgs e)
        {
            _webInputWindow.Show();
        }

        private void loadLocalButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns a nullable bool, so only an explicit true loads the file. The
            // opened stream is handed to InitialiseMedia together with the file's length.
            if (_openFileDialog.ShowDialog() == true)
            {
                InitialiseMedia(
                    _openFileDialog.File.OpenRead(), 
                    _openFileDialog.File.Name, 
                    _openFileDialog.File.Length);
            }
        }

        /// <summary>
        /// States other than Playing, Paused and Stopped, such as opening or buffering, leave the
        /// player as it is.
        /// </summary>
        private void toggleButton_Click(object sender, RoutedEventArgs e)
        {
            switch (mediaElement.CurrentState)
            {
                case MediaElementState.Playing:
                    mediaElement.Pause();
                    break;
                case MediaElementState.Paused:
                case MediaElementState.Stopped:
                    mediaElement.Play();
                    break;
            }
        }

        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            mediaElement.Stop();
        }

        private void mediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            switch (mediaElement.CurrentState)
            {
                case MediaElementState.Playing:
                    // AutoPlay is switched on after the first play, so any media loaded later
                    // starts playing by itself.
                    if (!mediaElement.AutoPlay)
                    {
                        mediaElement.AutoPlay = true;
                    }

                    // The button captions are single glyph characters, with their meanings noted
                    // beside them.
                    toggleButton.Content = ";"; // Pause
                    _timer.Start();
                    break;
                case MediaElementState.Closed:
                case MediaElementState.Paused:
                case MediaElementState.Stopped:
                    toggleButton.Content = "4"; // Play
                    _timer.Stop();
                    break;
            }
        }

        /// <summary>
        /// Sets the slider range in milliseconds to match the position values set by timer_Tick and
        /// positionSlider_Changed. It then reapplies the current visual, which resets the scan
        /// flags and peak arrays for the new media.
        /// </summary>
        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            TimeSpan naturalDuration = mediaElement.NaturalDuration.TimeSpan;
            durationTextBlock.Text = FormatTimeSpan(naturalDuration);
            positionSlider.Maximum = naturalDuration.TotalMilliseconds;

            _samplesPerSecond = _mediaStreamSource.SamplesPerSecond;

            ClearOutputBitmap();
            SetVisualType(visualComboBox.SelectedItem as VisualDescription);
        }

        /// <summary>
        /// Blanks the visual when playback ends, so the last frame does not stay on screen.
        /// </summary>
        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            ClearOutputBitmap();
            FlushOutputBitmap();
        }

        private void mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            _timer.Stop();
        }

        /// <summary>
        /// The timer is paused while the user drags, so timer_Tick does not move the slider under
        /// the pointer.
        /// </summary>
        private void positionSlider_SeekingStart(object sender, EventArgs e)
        {
            _timer.Stop();
        }

        /// <summary>
        /// The timer resumes only if playback is still running, because the state handler starts it
        /// only on entering Playing.
        /// </summary>
        private void positionSlider_SeekingEnd(object sender, EventArgs e)
        {
            if (mediaElement.CurrentState == MediaElementState.Playing)
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// Seeks by setting the stream source's position from the slider value in milliseconds.
        /// </summary>
        private void positionSlider_Changed(object sender, EventArgs e)
        {
            _mediaStreamSource.Position = TimeSpan.FromMilliseconds(positionSlider.Value);
        }

        private void visualComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetVisualType(visualComboBox.SelectedItem as VisualDescription);
        }

        private void effectsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item is cast with as, and its EffectType is read without a null check.
            EffectDescription effectDescription = effectsComboBox.SelectedItem as EffectDescription;

            switch (effectDescription.EffectType)
            {
                case EffectDescription.EffectTypeEnumeration.None:
                    _currentAudioPreProcessor = null;
                    break;
                case EffectDescription.EffectTypeEnumeration.Noise:
                    _currentAudioPreProcessor = new AudioPreProcessorDelegate(NoiseAudioPreProcessor);
                    break;
                case EffectDescription.EffectTypeEnumeration.Pan:
                    _currentAudioPreProcessor = new AudioPreProcessorDelegate(PanAudioPreProcessor);
                    break;
                case EffectDescription.EffectTypeEnumeration.Echo:
                    // Restarts the echo warm-up, so the first four buffers after switching fill
                    // the queue before any mixing.
                    _echoCounter = 1;
                    _echoBuffer.Clear();
                    _currentAudioPreProcessor = new AudioPreProcessorDelegate(EchoAudioPreProcessor);
                    break;
                case EffectDescription.EffectTypeEnumeration.PitchShift:
                    _currentAudioPreProcessor = new AudioPreProcessorDelegate(PitchShiftAudioPreProcessor);
                    break;
                case EffectDescription.EffectTypeEnumeration.Duet:
                    _currentAudioPreProcessor = new AudioPreProcessorDelegate(DuetAudioPreProcessor);
                    break;
            }

            // Only an existing source is updated, and InitialiseMedia applies the stored delegate
            // to any later source.
            if (_mediaStreamSource != null)
            {
                _mediaStreamSource.SetAudioPreProcessor(_currentAudioPreProcessor);
            }
        }

        private void effectSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Takes effect on the next buffer, because the Pan, Pitch Shift and Duet
            // pre-processors read this field each time they run.
            _effectAffectValue = effectSlider.Value;
        }

        private void enableClearEffectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // When set, the render methods keep the previous frame and fade it with RunClearEffect
            // instead of clearing it. Scan and Band Scan do not use this flag.
            _clearEffectIsEnabled = true;
        }

        private void enableClearEffectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _clearEffectIsEnabled = false;
        }

        #endregion
    }
}
