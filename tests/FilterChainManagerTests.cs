using System;
using System.IO;
using System.Linq;
using System.Threading;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using Xunit;
using C = De.Lantavo.Common.Model.LantavoFilterChain;
using E = De.Lantavo.GraphicsEngine.StandIn.LantavoGraphicsEngineStandIn;
using M = De.DalnoVel.LantavoFilterChainManager;
using P = De.Lantavo.Common.Model.LantavoPrintQualitySetting;
using S = De.Lantavo.Common.Model.LantavoScanSetting;

namespace De.DalnoVel.Tests
{
    public class FilterChainManagerTests : IDisposable, ILantavoColorProfileProvider
    {
        private static readonly LantavoRelativeRectangle All = new LantavoRelativeRectangle(0, 0, 1, 1);
        /// <summary>
        /// Each channel has one count at its lowest and highest value and 99 at two middle values:
        /// red 10, 40, 160, 250; green 20, 50, 170, 240; blue 20, 90, 200, 230. With 200 counts per
        /// channel, the cumulative count first reaches half at 40, 50 and 90.
        /// </summary>
        private static readonly LantavoHistogramRgb Rgb = new LantavoHistogramRgb(Ch(10, 1, 40, 99, 160, 99, 250, 1), Ch(20, 1, 50, 99, 170, 99, 240, 1), Ch(20, 1, 90, 99, 200, 99, 230, 1));
        private readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid());

        public void Dispose() => _dir.Delete(true);

        public string GetProfilePath(string name) => "/icc/" + name;

        [Fact]
        public void ColorPickerCallsBackWithTheAreaHistogram()
        {
            var area = Area(10, 20, 60, 50, 70, 90, 100, 130, 220);
            var done = new ManualResetEventSlim();
            LantavoHistogram got = null;
            // The callback keeps the histogram only when it gets the same area back; the three
            // pixels give red 10, 50, 100, green 20, 70, 130 and blue 60, 90, 220.
            new M(new E(), this).EnqueueColorPickerCalculation(area, All, (h, a) => { got = a == area ? h : null; done.Set(); });
            var p = new P();
            Assert.True(done.Wait(5000));
            M.ApplyColorPickerRgbBlackPoint(got, p);
            // The black point is expected to take the highest value of each channel, 100 130 220,
            // and stop being adaptive, while the white point stays unset at -1.
            Assert.Equal("False 100 130 220|False -1 -1 -1", Of(p.FilterChainRgb));
        }

        [Fact]
        public void LabColorPickerSendsTheIccParameterAndYieldsLabNumbers()
        {
            var area = Area(50, 138, 108, 60, 138, 108);
            var engine = new E();
            string icc = null;
            // Subscribed before the manager is built, so this handler runs ahead of any handler
            // the manager adds to the event, and icc is set before done is signalled.
            engine.ExecutingCommandFinished += (o, e) => icc = ((LantavoGffCommandParameterHistogram)e.Command.CommandParameter).IccParameterImage;
            var done = new ManualResetEventSlim();
            LantavoHistogram got = null;
            var p = new P { IccSetting = { RgbInputProfile = "in.icc" } };
            var m = new M(engine, this);
            m.EnqueueLabColorPickerCalculation(area, p, All, (h, a) => { got = h; done.Set(); });
            Assert.True(done.Wait(5000));
            M.ApplyColorPickerLabColorExchange(got, p);
            // The profile name from IccSetting must reach the engine through GetProfilePath.
            Assert.Contains("/input=\"/icc/in.icc\"", icc);
            // Both pixels give a = 138 - 128 = 10 and b = 108 - 128 = -20; L is expected as 50 and
            // the radius as 5, with source and target alike.
            Assert.Equal("50 10 -20 50 10 -20 5", Of(p.FilterChainLab.ColorExchange));
            // A null print setting is rejected by the Lab picker.
            Assert.Throws<ArgumentNullException>(() => m.EnqueueLabColorPickerCalculation(area, null, All, delegate { }));
        }

        [Fact]
        public void AdaptiveRequestGoesOutOnceWhileQueuedAndAfterAnError()
        {
            var area = Area();
            var engine = new E();
            var m = new M(engine, this);
            var ended = new SemaphoreSlim(0);
            var gate = new ManualResetEventSlim();
            // The callback waits on gate, keeping the second request open while the third enqueue
            // is made.
            Action enqueue = () => m.EnqueueAdaptiveBlackWhitePointCalculation(area, (h, a) => gate.Wait(5000));
            engine.ExecutingCommandError += (o, a) => ended.Release();
            engine.ExecutingCommandFinished += (o, a) => ended.Release();
            enqueue();
            Assert.True(ended.Wait(5000));
            // Three bytes make one pixel, so the next request can succeed.
            File.WriteAllBytes(area.JobPage.JobFile.OriginalFileName, new byte[3]);
            enqueue();
            enqueue();
            gate.Set();
            // Exactly one more command ends: the third enqueue, made while the second was open, is
            // expected to send no duplicate.
            Assert.True(ended.Wait(5000));
            Assert.False(ended.Wait(1000));
        }

        [Fact]
        public void PickerRulesChangeACopyForTheirKindOnly()
        {
            // L has one count each at 0 and 255; a and b have two counts at 138 and 108.
            var lab = new LantavoHistogramLab(Ch(0, 1, 255, 1), Ch(138, 2), Ch(108, 2));
            var (p, s) = Settings();
            var old = p.FilterChainRgb;
            // Each rule gets the Lab histogram, then the RGB one, then a null setting, which must
            // not throw; only the matching histogram kind may change the setting.
            foreach (var apply in new Action<LantavoHistogram, P>[] { M.ApplyColorPickerRgbBlackPoint, M.ApplyColorPickerRgbWhitePoint, M.ApplyColorPickerGrayBlackPoint, M.ApplyColorPickerGrayWhitePoint, M.ApplyColorPickerGrayCorrection, M.ApplyColorPickerLabColorExchange })
            {
                apply(lab, p);
                apply(Rgb, p);
                apply(Rgb, null);
                apply(lab, null);
            }
            foreach (var apply in new Action<LantavoHistogram, S>[] { M.ApplyColorPickerRgbBlackPoint, M.ApplyColorPickerRgbWhitePoint, M.ApplyColorPickerGrayBlackPoint, M.ApplyColorPickerGrayWhitePoint, M.ApplyColorPickerGrayCorrection })
            {
                apply(Rgb, s);
            }
            // The print RGB chain is expected to end with a black point of 240 in every channel
            // and a white point of the lowest values 10 20 20, neither adaptive any more.
            Assert.Equal("False 240 240 240|False 10 20 20", Of(p.FilterChainRgb));
            // The gray print chain and both scan chains are expected to get the highest value of
            // each channel, 250 240 230, as their black point.
            Assert.All(new C[] { p.FilterChainGray, s.FilterChainColor, s.FilterChainMono }, c => Assert.Equal("False 250 240 230|False 10 20 20", Of(c)));
            // The grey correction holds one entry with the per-channel medians 40 50 90.
            Assert.All(new[] { p.FilterChainRgb.GreyCorrection, s.FilterChainColor.GreyCorrection }, g => Assert.Equal("40 50 90", Of(g.GreyCorrections.Single().Value)));
            // old still shows the original adaptive, unset points, so the rules replace
            // FilterChainRgb with a changed copy instead of editing it.
            Assert.Equal("True -1 -1 -1|True -1 -1 -1", Of(old));
            // Only the Lab histogram sets the exchange: L 0, a 138 - 128 = 10, b 108 - 128 = -20,
            // radius 100.
            Assert.Equal("0 10 -20 0 10 -20 100", Of(p.FilterChainLab.ColorExchange));
        }

        [Fact]
        public void AdaptiveRuleSetsOnlyAdaptivePoints()
        {
            var (p, s) = Settings();
            var lab = Settings().Item1;
            // A Lab colour space is expected to leave the RGB chain as it was.
            lab.ColorManagementColorSpace = LantavoColorManagementColorSpace.Lab;
            foreach (var mode in new[] { LantavoColorMode.GrayScale, LantavoColorMode.ColorRgb })
            {
                M.ApplyAdaptiveBlackWhitePoint(Rgb, p, mode);
                M.ApplyAdaptiveBlackWhitePoint(Rgb, s, mode);
            }
            M.ApplyAdaptiveBlackWhitePoint(Rgb, lab, LantavoColorMode.ColorRgb);
            Assert.Equal("True -1 -1 -1|True -1 -1 -1", Of(lab.FilterChainRgb));
            // Gray chains get 60 in the first channel of their adaptive black point only; the
            // white point, not adaptive, stays unset.
            Assert.All(new C[] { p.FilterChainGray, s.FilterChainMono }, c => Assert.Equal("True 60 -1 -1|False -1 -1 -1", Of(c)));
            // Colour chains keep both points adaptive: black takes the per-channel medians 40 50
            // 90, white takes 176 in every channel.
            Assert.All(new C[] { p.FilterChainRgb, s.FilterChainColor }, c => Assert.Equal("True 40 50 90|True 176 176 176", Of(c)));
        }

        private LantavoJobArea Area(params byte[] samples)
        {
            // All areas of one test share a.raw; with no samples nothing is written, so an earlier
            // file stays and a first call leaves none.
            string path = Path.Combine(_dir.FullName, "a.raw");
            if (samples.Length > 0)
            {
                File.WriteAllBytes(path, samples);
            }
            var area = new LantavoJobArea();
            // The job file only links the area; the adaptive test reaches the file through
            // area.JobPage.JobFile, so these initializers must set the parent links.
            new LantavoJobFile { FileDetail = { OriginalFileName = path }, JobPages = { new LantavoJobPage { JobAreas = { area } } } };
            return area;
        }

        private static int[] Ch(params int[] pairs)
        {
            var c = new int[256];
            for (int i = 0; i < pairs.Length; i += 2)
            {
                // Counts add up, so a value given twice gets both counts.
                c[pairs[i]] += pairs[i + 1];
            }
            return c;
        }

        /// <summary>
        /// The black point is adaptive and colorized; the white point is adaptive only when white
        /// is true.
        /// </summary>
        private static LantavoFilterBlackWhitePoint Bw(bool white) => new LantavoFilterBlackWhitePoint { BlackPoint = { IsAdaptive = true, IsColorized = true }, WhitePoint = { IsAdaptive = white } };

        private static (P, S) Settings() => (new P { FilterChainRgb = { BlackWhitePoint = Bw(true) }, FilterChainGray = { BlackWhitePoint = Bw(false) } }, new S { FilterChainColor = new LantavoScanFilterChainColor { BlackWhitePoint = Bw(true) }, FilterChainMono = new LantavoScanFilterChainMono { BlackWhitePoint = Bw(false) } });

        /// <summary>
        /// Prints IsAdaptive and the three values of the black point, then of the white point,
        /// split by |.
        /// </summary>
        private static string Of(C c) => string.Join("|", new[] { c.BlackWhitePoint.BlackPoint, c.BlackWhitePoint.WhitePoint }.Select(x => $"{x.IsAdaptive} {Of(x.Value)}"));

        private static string Of(LantavoFilterValue v) => $"{v.Value0} {v.Value1} {v.Value2}";

        /// <summary>
        /// Each exchange prints source L a b, target L a b and the radius.
        /// </summary>
        private static string Of(LantavoFilterColorExchange e) => string.Join("|", e.ColorExchanges.Select(x => string.Join(" ", new[] { x.SourceColor, x.TargetColor }.SelectMany(c => new[] { c.ValueL, c.ValueA, c.ValueB })) + " " + x.ExchangeRadius));
    }
}
