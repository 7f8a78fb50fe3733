/*
 * Finds HUD elements on the primary display by grabbing frames through DXGI Desktop Duplication
 * and searching them with OpenCV. DetectSpellPosition downloads a champion portrait from Data
 * Dragon. It then matches that portrait at several sizes against the lower 60% of a capture on a
 * worker thread, and turns the best match into a screen point. DetectHPBarPositionAsync thresholds
 * green pixels in the bottom fifth of a capture and keeps the widest bar-shaped contour. Both go
 * through CaptureScreen, which holds a lock and lazily builds static DXGI objects that are kept
 * between calls. Detection failures come back as null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using OpenCvSharp;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using Point = System.Windows.Point;
using Device = SharpDX.Direct3D11.Device;

namespace Logiciel_Assistant_LOL.Services
{
    public static class SpellDetectionService
    {
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string? lpClassName, string? lpWindowName);


        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll")]
        private static extern bool BitBlt(IntPtr hDestDC, int x, int y, int width, int height,
                                          IntPtr hSrcDC, int srcX, int srcY, int dwRop);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hDC);

        private const int SRCCOPY = 0x00CC0020;

        // Sérialise les accès aux ressources de capture DXGI
        private static readonly object _captureLock = new object();

        private static async Task<Mat?> GetSpellTemplate(string championKey)
        {
            try
            {
                string version = await LiveGameService.GetVersion();
                string url = $"https://ddragon.leagueoflegends.com/cdn/{version}/data/en_US/champion/{championKey}.json";
                using var http = new HttpClient();
                var json = System.Text.Json.JsonDocument.Parse(await http.GetStringAsync(url)).RootElement;

                // Premier sort de la liste du champion (Q)
                string spellId = json.GetProperty("data").GetProperty(championKey).GetProperty("spells")[0].GetProperty("id").GetString()!;

                string iconUrl = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/spell/{spellId}.png";
                Mat mat = Mat.FromImageData(await http.GetByteArrayAsync(iconUrl), ImreadModes.Color);
                Cv2.Resize(mat, mat, new OpenCvSharp.Size(52, 52));
                return mat;
            }
            catch (Exception ex) 
            {
                return null;
            }
        }

        /// <summary>
        /// The template is downloaded on the calling context, then capture and matching run on the
        /// thread pool. Ownership of the template passes to the core method, which disposes it in
        /// its finally block.
        /// </summary>
        public static async Task<Point?> DetectSpellPosition(string championKey)
        {
            var template = await GetChampionPortraitTemplate(championKey);
            if (template == null) return null;
            return await Task.Run(() => DetectSpellPositionCore(template));
        }

        private static Point? DetectSpellPositionCore(Mat template)
        {
            try
            {
                using var fullScreen = CaptureScreen();
                // Only rows from 40% of the height downward are searched. For example, on a
                // 1440-row frame pY is 576 and the region covers rows 576 to 1439, so match
                // coordinates must have pY added back.
                int pY = fullScreen.Rows * 40 / 100;
                using var bottomHalf = new Mat(fullScreen, new OpenCvSharp.Rect(0, pY, fullScreen.Cols, fullScreen.Rows - pY));

                double  bestConfidence  = 0;
                OpenCvSharp.Point bestLocation = default;

                // The 60x60 portrait is enlarged to each candidate size, and the highest
                // normalized correlation across all sizes wins. Because the comparison is strict,
                // a tie keeps the earlier, smaller size.
                foreach (int iconSize in new int[] { 130, 135, 140, 145, 150 })
                {
                    var resizedIcon = new Mat();
                    Cv2.Resize(template, resizedIcon, new OpenCvSharp.Size(iconSize, iconSize));

                    using var result = new Mat();
                    Cv2.MatchTemplate(bottomHalf, resizedIcon, result, TemplateMatchModes.CCoeffNormed);
                    // With CCoeffNormed the maximum score marks the best match, and loc is the
                    // top-left corner of the placed template within bottomHalf.
                    Cv2.MinMaxLoc(result, out _, out double conf, out _, out OpenCvSharp.Point loc);

                    if (conf > bestConfidence)
                    {
                        bestConfidence = conf;
                        bestLocation = loc;
                    }

                    resizedIcon.Dispose();
                }


                // A best score under 0.5 counts as no match; this includes the case where every
                // size scored 0 or less, since bestConfidence starts at 0.
                if (bestConfidence < 0.5)
                    return null;

                // Fixed offsets are applied whatever size won, and pY converts back to full-screen
                // coordinates. For example, a match at (1000, 300) with pY 576 gives (1085, 866).
                int heroCenterX = bestLocation.X + 85;
                int heroTopY = bestLocation.Y + pY - 10;

                return new Point(heroCenterX, heroTopY);
            }
            catch (Exception) { return null; }
            finally { template.Dispose(); }
        }

        // État Desktop Duplication conservé entre les captures.
        private static Factory1? _factory;
        private static Adapter1? _adapter;
        private static Device? _device;
        private static Output1? _output1;
        private static OutputDuplication? _duplication;
        private static Texture2D? _staging;
        /// <summary>
        /// Width and height of the chosen output's desktop bounds. They size the staging texture
        /// and drive the row copy, so they must equal the duplicated frame's size for CopyResource.
        /// </summary>
        private static int _stagingWidth, _stagingHeight;

        private static void EnsureCaptureResources()
        {
            // Everything is reused once duplication, device and staging all exist; otherwise
            // leftovers from a partial build are released before rebuilding from scratch.
            if (_duplication != null && _device != null && _staging != null) return;
            DisposeCaptureResources();

            _factory = new Factory1();
            Adapter1? chosenAdapter = null;
            Output? chosenOutput = null;
            bool primaryFound = false;
            // Sur les machines multi-GPU, la sortie principale n'est pas forcément dans l'adaptateur par défaut.
            for (int adapterIndex = 0; adapterIndex < _factory.GetAdapterCount1() && !primaryFound; adapterIndex++)
            {
                // Each adapter's outputs are scanned for one whose desktop bounds start at (0,0),
                // the primary display. Until one is found the first output enumerated is kept as a
                // fallback, and finding a primary stops both loops.
                var adapter = _factory.GetAdapter1(adapterIndex);
                for (int outputIndex = 0; outputIndex < adapter.GetOutputCount(); outputIndex++)
                {
                    var output = adapter.GetOutput(outputIndex);
                    var bounds = output.Description.DesktopBounds;
                    bool isPrimary = bounds.Left == 0 && bounds.Top == 0;
                    if (isPrimary || chosenOutput == null)
                    {
                        chosenOutput?.Dispose();
                        // The previous adapter is released only when it is a different object, so
                        // the adapter owning the newly chosen output stays alive.
                        if (chosenAdapter != adapter) chosenAdapter?.Dispose();
                        chosenAdapter = adapter;
                        chosenOutput = output;
                        if (isPrimary) { primaryFound = true; break; }
                    }
                    else
                    {
                        output.Dispose();
                    }
                }
                // An adapter that did not supply the chosen output is disposed at the end of its
                // pass.
                if (chosenAdapter != adapter)
                    adapter.Dispose();
            }

            if (chosenAdapter == null || chosenOutput == null)
                throw new InvalidOperationException("Aucune sortie d'affichage exploitable pour la capture DXGI.");

            _adapter = chosenAdapter;
            _device = new Device(_adapter);
            // Output1 is needed for DuplicateOutput; after the bounds are read, the plain Output
            // reference is no longer needed and is disposed.
            _output1 = chosenOutput.QueryInterface<Output1>();
            var bounds1 = chosenOutput.Description.DesktopBounds;
            _stagingWidth = bounds1.Right - bounds1.Left;
            _stagingHeight = bounds1.Bottom - bounds1.Top;
            chosenOutput.Dispose();

            // CPU-readable copy target in the same B8G8R8A8 layout as duplicated frames, sized to
            // the whole output.
            _staging = new Texture2D(_device, new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.Read,
                BindFlags = BindFlags.None,
                Format = Format.B8G8R8A8_UNorm,
                Width = _stagingWidth, Height = _stagingHeight,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = 1, ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = ResourceUsage.Staging
            });

            _duplication = _output1.DuplicateOutput(_device);
        }

        /// <summary>
        /// Releases in reverse order of creation and nulls every field, so the next
        /// EnsureCaptureResources call rebuilds everything.
        /// </summary>
        private static void DisposeCaptureResources()
        {
            _duplication?.Dispose(); _duplication = null;
            _staging?.Dispose(); _staging = null;
            _output1?.Dispose(); _output1 = null;
            _device?.Dispose(); _device = null;
            _adapter?.Dispose(); _adapter = null;
            _factory?.Dispose(); _factory = null;
        }

        internal static Mat CaptureScreen()
        {
            // DuplicateOutput n'autorise qu'un consommateur par sortie DXGI.
            lock (_captureLock)
            {
                try
                {
                    // On any SharpDXException, including the timeout thrown by the core, resources
                    // are torn down and capture is retried exactly once. A second failure
                    // propagates to the caller.
                    return CaptureScreenCore();
                }
                catch (SharpDX.SharpDXException)
                {
                    DisposeCaptureResources();
                    return CaptureScreenCore();
                }
            }
        }

        private static unsafe Mat CaptureScreenCore()
        {
            EnsureCaptureResources();

            SharpDX.DXGI.Resource? frameResource = null;
            SharpDX.Result lastResult = default;
            // Up to three waits of 200 ms each. Only WaitTimeout leads to another attempt; any
            // other error stops the loop at once, and the check below throws.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try { _duplication!.AcquireNextFrame(200, out _, out frameResource); lastResult = SharpDX.Result.Ok; }
                catch (SharpDX.SharpDXException e) { lastResult = e.ResultCode; }

                if (lastResult.Success)
                    break;

                if (lastResult.Code != SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
                    break;
            }

            if (lastResult.Failure || frameResource == null)
                throw new SharpDX.SharpDXException(lastResult, "TryAcquireNextFrame a échoué.");

            // The frame is copied to the staging texture and its resource released before
            // ReleaseFrame, so the duplication frame is held only for the GPU copy.
            using (frameResource)
            using (var frameTexture = frameResource.QueryInterface<Texture2D>())
                _device!.ImmediateContext.CopyResource(frameTexture, _staging!);

            _duplication!.ReleaseFrame();

            // Mapping exposes the staging texture to the CPU. Rows are copied one at a time
            // because RowPitch may exceed width × 4 and the Mat step may differ; a 2560-wide frame
            // copies 10240 bytes per row.
            var dataBox = _device!.ImmediateContext.MapSubresource(_staging!, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
            try
            {
                var mat = new Mat(_stagingHeight, _stagingWidth, MatType.CV_8UC4);
                long rowBytes = (long)_stagingWidth * 4;
                for (int y = 0; y < _stagingHeight; y++)
                    System.Buffer.MemoryCopy(
                        (byte*)dataBox.DataPointer + (long)y * dataBox.RowPitch,
                        (byte*)mat.DataPointer + y * mat.Step(),
                        rowBytes,
                        rowBytes);
                // Alpha is dropped so the capture has the same three-channel BGR type as the
                // templates loaded with ImreadModes.Color, which MatchTemplate requires.
                Cv2.CvtColor(mat, mat, ColorConversionCodes.BGRA2BGR);
                return mat;
            }
            finally
            {
                // Unmapping in finally keeps the staging texture usable for the next capture even
                // when Mat creation or conversion throws.
                _device!.ImmediateContext.UnmapSubresource(_staging!, 0);
            }
        }

        // Portrait carré du champion, servant de modèle de recherche.
        private static async Task<Mat?> GetChampionPortraitTemplate(string championKey)
        {
            try
            {
                string version = await LiveGameService.GetVersion();
                string url = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/champion/{championKey}.png";
                using var http = new HttpClient();
                var mat = Mat.FromImageData(await http.GetByteArrayAsync(url), ImreadModes.Color);
                // The portrait is normalized to 60x60 here and rescaled to 130–150 pixels by
                // DetectSpellPositionCore.
                Cv2.Resize(mat, mat, new OpenCvSharp.Size(60, 60));
                return mat;
            }
            catch { return null; }
        }

        public static Task<Point?> DetectHPBarPositionAsync()
        {
            return Task.Run(DetectHPBarPositionCore);
        }

        private static Point? DetectHPBarPositionCore()
        {
            try
            {
                using var capture = CaptureScreen();
                // Only the bottom 20% is searched; for example, 1080 rows give bottomY 864 and a
                // region 216 rows high.
                int bottomY = capture.Rows * 80 / 100;
                using var hudRegion = new Mat(capture, new OpenCvSharp.Rect(0, bottomY, capture.Cols, capture.Rows - bottomY));
                using var hsv = new Mat();
                using var greenMask = new Mat();
                Cv2.CvtColor(hudRegion, hsv, ColorConversionCodes.BGR2HSV);
                // OpenCV's 8-bit hue runs from 0 to 179, so 35–85 selects greens, and requiring
                // saturation and value of at least 100 excludes greyish or dark pixels.
                Cv2.InRange(hsv, new Scalar(35, 100, 100), new Scalar(85, 255, 255), greenMask);

                Cv2.FindContours(greenMask, out OpenCvSharp.Point[][] contours,
                    out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

                OpenCvSharp.Rect hpBarRect = default;
                double largestWidth = 0;

                foreach (var contour in contours)
                {
                    var rect = Cv2.BoundingRect(contour);
                    double aspectRatio = (double)rect.Width / rect.Height;

                    // Keeps the widest bounding box that is more than five times wider than tall
                    // and over 100 pixels wide. For example, a 300x20 box (ratio 15) qualifies,
                    // while a 90x10 box fails the width test.
                    if (aspectRatio > 5.0 && rect.Width > 100 && rect.Width > largestWidth)
                    {
                        largestWidth = rect.Width;
                        hpBarRect = rect;
                    }
                }

                // largestWidth remains 0 only when no contour passed the filter.
                if (largestWidth == 0)
                    return null;

                // Returns the bar's top-left corner, with bottomY added back to give full-screen
                // coordinates.
                return new Point(hpBarRect.X, hpBarRect.Y + bottomY);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
