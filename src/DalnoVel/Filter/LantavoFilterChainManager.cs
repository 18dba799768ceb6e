/*
 * Requests histogram calculations for job areas from a shared graphics command manager, then turns
 * finished histograms into black point, white point, grey correction and Lab colour exchange
 * values in print or scan settings. The three Enqueue methods add a queue item under a lock and
 * call InitiateHistogram, which builds the histogram command parameter (rectangle, resolution, ICC
 * parameters) and submits it with the item attached. When the command manager raises its finished
 * or error event, the handlers find the item again through CommandParameter.Tag and remove it from
 * the queue; on success the caller's callback gets the histogram. Callers can then pass that
 * histogram to the static Apply methods, which each write a modified deep copy of a filter chain
 * back into the setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using Ninject;

namespace De.DalnoVel
{
	public class LantavoFilterChainManager : ILantavoFilterChainManager
	{
		/// <summary>
		/// Fallback DPI for non-raster pages when the histogram comes from an adaptive (not picked)
		/// request.
		/// </summary>
		private const double LOW_RESOLUTION = 75.0;

		/// <summary>
		/// Fallback DPI for non-raster pages when the histogram comes from a colour picker request.
		/// </summary>
		private const double HIGH_RESOLUTION = 600.0;

		/// <summary>
		/// Shared command manager; this class submits histogram commands to it and listens to its
		/// finished and error events.
		/// </summary>
		private readonly ILantavoGraphicsCoreCommandManager _commandManager;

		private readonly ILantavoColorProfileProvider _colorProfileProvider;

		/// <summary>
		/// Items whose histogram command has been submitted but has not yet finished or failed,
		/// shared by the caller threads and the event handlers.
		/// </summary>
		private readonly List<LantavoFilterChainManagerQueueItem> _queue = new List<LantavoFilterChainManagerQueueItem>();

		/// <summary>
		/// Guards every read and write of _queue; the adaptive request path holds it in upgradeable
		/// read mode so its duplicate check and insert happen as one step.
		/// </summary>
		private readonly ReaderWriterLockSlim _queueLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Both dependencies are required; the event subscriptions are made here, so every command
		/// this instance submits later reports back to the two handlers below.
		/// </summary>
		[LantavoTraceEntryExit]
		[Inject]
		public LantavoFilterChainManager(ILantavoGraphicsCoreCommandManager commandManager, ILantavoColorProfileProvider colorProfileProvider)
		{
			if (commandManager == null)
			{
				throw new ArgumentNullException("commandManager");
			}
			if (colorProfileProvider == null)
			{
				throw new ArgumentNullException("colorProfileProvider");
			}
			_commandManager = commandManager;
			_colorProfileProvider = colorProfileProvider;
			// Both events may carry commands submitted by other users of the same command manager;
			// the handlers ignore any command whose tag is not a queue item.
			_commandManager.ExecutingCommandFinished += CommandManagerFinished;
			_commandManager.ExecutingCommandError += CommandManagerError;
		}

		[LantavoTraceEntryExit]
		private void CommandManagerFinished(object sender, LantavoExecutingCommandEventArgs e)
		{
			// Exceptions, including those thrown by the caller's callback, are traced and not
			// passed back to the command manager that raised the event.
			try
			{
				// Only histogram commands are handled; every other command type passes through
				// without effect.
				switch (e.Command.CommandType)
				{
				case LantavoGffCommandType.CalculateImageHistogram:
				{
					LantavoFilterChainManagerQueueItem lantavoFilterChainManagerQueueItem = e.Command.CommandParameter.Tag as LantavoFilterChainManagerQueueItem;
					if (lantavoFilterChainManagerQueueItem != null)
					{
						LantavoTracer.TraceInfo("Finished GffCommand '{0}'. ReferenceId={1}", e.Command.CommandType, e.Command.ReferenceId);
						// The direct cast throws InvalidCastException if the result is not a
						// histogram; the catch below traces it, and the item then stays in the
						// queue.
						LantavoHistogram histogram = (LantavoHistogram)e.Result;
						// The item leaves the queue before the callback runs, so a callback that
						// asks for a new adaptive calculation on the same area is not dropped by
						// the duplicate check.
						_queueLock.EnterWriteLock();
						try
						{
							_queue.Remove(lantavoFilterChainManagerQueueItem);
						}
						finally
						{
							_queueLock.ExitWriteLock();
						}
						// Runs on whatever thread raised the event, outside the queue lock.
						lantavoFilterChainManagerQueueItem.FinishCallback(histogram, lantavoFilterChainManagerQueueItem.JobArea);
					}
					break;
				}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		[LantavoTraceEntryExit]
		private void CommandManagerError(object sender, LantavoExecutingCommandEventArgs e)
		{
			try
			{
				// Null-conditional chain so an event with a missing command, parameter or tag is
				// ignored and does not throw.
				LantavoFilterChainManagerQueueItem lantavoFilterChainManagerQueueItem = e?.Command?.CommandParameter?.Tag as LantavoFilterChainManagerQueueItem;
				if (lantavoFilterChainManagerQueueItem != null)
				{
					// A failed item is only removed; its callback is never invoked, so the caller
					// gets no histogram and no error notice for it.
					_queueLock.EnterWriteLock();
					try
					{
						_queue.Remove(lantavoFilterChainManagerQueueItem);
					}
					finally
					{
						_queueLock.ExitWriteLock();
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Builds the histogram command for one queued item and submits it at high priority; the
		/// caller must already have added the item to _queue. A null printQualitySetting falls back
		/// to the job area's own setting, and isPicked only chooses between the two fallback
		/// resolutions for non-raster pages.
		/// </summary>
		private void InitiateHistogram(LantavoFilterChainManagerQueueItem queueItem, LantavoPrintQualitySetting printQualitySetting, LantavoColorManagementColorSpace colorSpace, bool isPicked)
		{
			if (printQualitySetting == null)
			{
				printQualitySetting = queueItem.JobArea.PrintQualitySetting;
			}
			LantavoResolution lantavoResolution;
			// Raster pages keep their native resolution; all other page kinds are rendered at a
			// fixed DPI chosen by isPicked.
			LantavoRasterPageDetail lantavoRasterPageDetail = queueItem.JobArea.JobPage.PageDetail as LantavoRasterPageDetail;
			if (lantavoRasterPageDetail != null)
			{
				lantavoResolution = lantavoRasterPageDetail.Resolution;
			}
			else
			{
				lantavoResolution = new LantavoResolution(isPicked ? HIGH_RESOLUTION : LOW_RESOLUTION);
			}
			LantavoFileDetail fileDetail = queueItem.JobArea.JobPage.JobFile.FileDetail;
			LantavoPageDetail pageDetail = queueItem.JobArea.JobPage.PageDetail;
			LantavoMillimeterRectangle lantavoMillimeterRectangle = queueItem.JobArea.SourceRectangle;
			// The relative rectangle narrows the area's source rectangle; adaptive requests use
			// the full 0,0,1,1 rectangle.
			if (queueItem.Rectangle != null)
			{
				lantavoMillimeterRectangle.ApplyRelativeRectangle(queueItem.Rectangle);
			}
			// A zero area (width or height of 0) is widened so the histogram always covers at
			// least something; Math.Max leaves a dimension that is already non-zero as it is.
			if (lantavoMillimeterRectangle.Size.Area == 0.0)
			{
				if (lantavoRasterPageDetail != null)
				{
					// For raster pages the minimum is one pixel in each direction, converted to
					// millimetres at the page's own horizontal and vertical DPI.
					lantavoMillimeterRectangle.Size.Width = Math.Max(1L.FromPixelToMillimeter(lantavoResolution.HorizontalDpi), lantavoMillimeterRectangle.Size.Width);
					lantavoMillimeterRectangle.Size.Height = Math.Max(1L.FromPixelToMillimeter(lantavoResolution.VerticalDpi), lantavoMillimeterRectangle.Size.Height);
				}
				else
				{
					// For non-raster pages the minimum is 1 millimetre in each direction. Example:
					// a 0 x 12.5 mm rectangle becomes 1 x 12.5 mm.
					lantavoMillimeterRectangle.Size.Width = Math.Max(1.0, lantavoMillimeterRectangle.Size.Width);
					lantavoMillimeterRectangle.Size.Height = Math.Max(1.0, lantavoMillimeterRectangle.Size.Height);
				}
			}
			// The downloaded copy of the file is preferred; the original file name is used only
			// when the download path is null, empty or whitespace.
			string fileName = (string.IsNullOrWhiteSpace(fileDetail.DownloadFilePath) ? fileDetail.OriginalFileName : fileDetail.DownloadFilePath);
			// Both ICC parameters stay empty for RGB histograms; only Lab histograms get a colour
			// conversion parameter.
			string iccParameterPostscript = string.Empty;
			string iccParameterImage = string.Empty;
			if (colorSpace == LantavoColorManagementColorSpace.Lab)
			{
				bool fixShowpageProblem = false;
				bool doubleBuffer = false;
				// PDF and PostScript pages get a PostScript ICC parameter built with a fixed sRGB
				// profile name and Lab as the target space.
				if (pageDetail is LantavoPdfPageDetail || pageDetail is LantavoPostscriptPageDetail)
				{
					string profileName = "sRGB_IEC61966-2-1_noBPC.icc";
					iccParameterPostscript = LantavoGraphicsEngineParameterConverter.GetIccParameterForPostscript(printQualitySetting.ColorManagementColorSpace, printQualitySetting.IccSetting, fixShowpageProblem, doubleBuffer, profileName, LantavoColorManagementColorSpace.Lab, _colorProfileProvider);
				}
				else if (lantavoRasterPageDetail == null || (lantavoRasterPageDetail.ColorMode == LantavoColorMode.ColorRgb && lantavoRasterPageDetail.BitsPerSample >= 8))
				{
					// Other pages get a raster ICC parameter when they are non-raster or RGB
					// rasters with at least 8 bits per sample; any other raster (for example
					// grayscale, or RGB below 8 bits) leaves both parameters empty.
					iccParameterImage = LantavoGraphicsEngineParameterConverter.GetIccParameterForRaster(printQualitySetting.ColorManagementColorSpace, printQualitySetting.IccSetting, fixShowpageProblem, doubleBuffer, _colorProfileProvider);
				}
			}
			// The queue item is passed in with the parameter; the event handlers expect to get it
			// back as CommandParameter.Tag to match the result with its item.
			LantavoGffCommandParameterHistogram lantavoGffCommandParameterHistogram = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.High, fileName, fileDetail.FileType, fileDetail.ImageDataFormat, queueItem.JobArea.JobPage.PageIndex, lantavoMillimeterRectangle, queueItem, lantavoResolution, colorSpace, iccParameterPostscript, iccParameterImage, null);
			LantavoTracer.TraceInfo("Enqueuing histogram calculation for area {0}", queueItem.JobArea.Id);
			_commandManager.AddCommandFromParameter(lantavoGffCommandParameterHistogram);
		}

		/// <summary>
		/// Turns adaptive black and white points on the filter into fixed values taken from
		/// blackAndWhitePoint; a point that is already fixed is left unchanged. Each channel goes
		/// through Convert.ToByte, which throws OverflowException for a value outside 0 to 255.
		/// </summary>
		internal static void SetBlackWhiteOnFilter(LantavoFilterBlackWhitePoint filter, LantavoBlackWhitePoint blackAndWhitePoint)
		{
			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}
			if (blackAndWhitePoint == null)
			{
				throw new ArgumentNullException("blackAndWhitePoint");
			}
			if (filter.BlackPoint.IsAdaptive)
			{
				filter.BlackPoint.IsAdaptive = false;
				filter.BlackPoint.Value.Value0 = Convert.ToByte(blackAndWhitePoint.BlackPoint.ValueR);
				filter.BlackPoint.Value.Value1 = Convert.ToByte(blackAndWhitePoint.BlackPoint.ValueG);
				filter.BlackPoint.Value.Value2 = Convert.ToByte(blackAndWhitePoint.BlackPoint.ValueB);
			}
			if (filter.WhitePoint.IsAdaptive)
			{
				filter.WhitePoint.IsAdaptive = false;
				filter.WhitePoint.Value.Value0 = Convert.ToByte(blackAndWhitePoint.WhitePoint.ValueR);
				filter.WhitePoint.Value.Value1 = Convert.ToByte(blackAndWhitePoint.WhitePoint.ValueG);
				filter.WhitePoint.Value.Value2 = Convert.ToByte(blackAndWhitePoint.WhitePoint.ValueB);
			}
		}

		/// <summary>
		/// Queues an RGB histogram for the picked rectangle of the job area; the callback receives
		/// the histogram and the same job area once the command finishes. There is no duplicate
		/// check, so repeated picks on one area each get their own command and callback.
		/// </summary>
		public void EnqueueColorPickerCalculation(LantavoJobArea jobArea, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback)
		{
			if (jobArea == null)
			{
				throw new ArgumentNullException("jobArea");
			}
			if (rectangle == null)
			{
				throw new ArgumentNullException("rectangle");
			}
			if (finishCallback == null)
			{
				throw new ArgumentNullException("finishCallback");
			}
			LantavoFilterChainManagerQueueItem lantavoFilterChainManagerQueueItem = new LantavoFilterChainManagerQueueItem(jobArea, rectangle, finishCallback);
			// The item is in the queue before the command is submitted, so a finish event can
			// always find and remove it.
			_queueLock.EnterWriteLock();
			try
			{
				_queue.Add(lantavoFilterChainManagerQueueItem);
			}
			finally
			{
				_queueLock.ExitWriteLock();
			}
			// Passing null makes InitiateHistogram use the job area's own print quality setting.
			InitiateHistogram(lantavoFilterChainManagerQueueItem, null, LantavoColorManagementColorSpace.ColorRgb, isPicked: true);
		}

		/// <summary>
		/// Same as EnqueueColorPickerCalculation, but the histogram is computed in Lab space and
		/// the ICC parameters are taken from the given print quality setting, which is therefore
		/// required here.
		/// </summary>
		public void EnqueueLabColorPickerCalculation(LantavoJobArea jobArea, LantavoPrintQualitySetting printQualitySetting, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback)
		{
			if (jobArea == null)
			{
				throw new ArgumentNullException("jobArea");
			}
			if (rectangle == null)
			{
				throw new ArgumentNullException("rectangle");
			}
			if (printQualitySetting == null)
			{
				throw new ArgumentNullException("printQualitySetting");
			}
			if (finishCallback == null)
			{
				throw new ArgumentNullException("finishCallback");
			}
			LantavoFilterChainManagerQueueItem lantavoFilterChainManagerQueueItem = new LantavoFilterChainManagerQueueItem(jobArea, rectangle, finishCallback);
			_queueLock.EnterWriteLock();
			try
			{
				_queue.Add(lantavoFilterChainManagerQueueItem);
			}
			finally
			{
				_queueLock.ExitWriteLock();
			}
			InitiateHistogram(lantavoFilterChainManagerQueueItem, printQualitySetting, LantavoColorManagementColorSpace.Lab, isPicked: true);
		}

		/// <summary>
		/// Queues a full-area RGB histogram used for adaptive black and white points, at most one
		/// per job area Id at a time. When any item for that Id is still pending, including a
		/// picker request, the call does nothing and this callback is never invoked.
		/// </summary>
		public void EnqueueAdaptiveBlackWhitePointCalculation(LantavoJobArea jobArea, Action<LantavoHistogram, LantavoJobArea> finishCallback)
		{
			if (jobArea == null)
			{
				throw new ArgumentNullException("jobArea");
			}
			if (finishCallback == null)
			{
				throw new ArgumentNullException("finishCallback");
			}
			// Upgradeable read mode lets only one thread at a time run this check-then-insert,
			// while other readers can still proceed; it is upgraded to write mode just for the
			// Add.
			_queueLock.EnterUpgradeableReadLock();
			try
			{
				if (!_queue.Any(x => x.JobArea.Id == jobArea.Id))
				{
					LantavoFilterChainManagerQueueItem lantavoFilterChainManagerQueueItem = new LantavoFilterChainManagerQueueItem(jobArea, new LantavoRelativeRectangle(0.0, 0.0, 1.0, 1.0), finishCallback);
					_queueLock.EnterWriteLock();
					try
					{
						_queue.Add(lantavoFilterChainManagerQueueItem);
					}
					finally
					{
						_queueLock.ExitWriteLock();
					}
					// Submitted while the upgradeable lock is still held, so a second request for
					// the same area cannot slip in between the insert and the submission.
					InitiateHistogram(lantavoFilterChainManagerQueueItem, null, LantavoColorManagementColorSpace.ColorRgb, isPicked: false);
				}
			}
			finally
			{
				_queueLock.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Sets a fixed RGB black point in the print setting from the picked area's histogram; a
		/// non-RGB histogram or a null setting makes it return without changes. The chain is
		/// deep-cloned, changed and assigned back, so the setting's current chain object is never
		/// modified in place.
		/// </summary>
		public static void ApplyColorPickerRgbBlackPoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || printQualitySetting == null)
			{
				return;
			}
			LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePointsForPicker();
			LantavoPrintFilterChainRgb lantavoPrintFilterChainRgb = LantavoNewTools.DeepClone(printQualitySetting.FilterChainRgb);
			lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.IsAdaptive = false;
			// A colorized black point gets the integer average of the three channels on all
			// channels. Example: R=10, G=20, B=31 gives 61 / 3 = 20 for each channel.
			if (lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.IsColorized)
			{
				int average = (lantavoBlackWhitePoint.BlackPoint.ValueR + lantavoBlackWhitePoint.BlackPoint.ValueG + lantavoBlackWhitePoint.BlackPoint.ValueB) / 3;
				lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(average);
				lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value1 = Convert.ToByte(average);
				lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value2 = Convert.ToByte(average);
			}
			else
			{
				// Otherwise each channel keeps its own picked value; Convert.ToByte throws
				// OverflowException for anything outside 0 to 255.
				lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueR);
				lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueG);
				lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueB);
			}
			printQualitySetting.FilterChainRgb = lantavoPrintFilterChainRgb;
		}

		/// <summary>
		/// White point counterpart of the method above: clears IsAdaptive on the white point and
		/// stores either the channel average (when colorized) or the three picked channels.
		/// </summary>
		public static void ApplyColorPickerRgbWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || printQualitySetting == null)
			{
				return;
			}
			LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePointsForPicker();
			LantavoPrintFilterChainRgb lantavoPrintFilterChainRgb = LantavoNewTools.DeepClone(printQualitySetting.FilterChainRgb);
			lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.IsAdaptive = false;
			if (lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.IsColorized)
			{
				int average = (lantavoBlackWhitePoint.WhitePoint.ValueR + lantavoBlackWhitePoint.WhitePoint.ValueG + lantavoBlackWhitePoint.WhitePoint.ValueB) / 3;
				lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(average);
				lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value1 = Convert.ToByte(average);
				lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value2 = Convert.ToByte(average);
			}
			else
			{
				lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueR);
				lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueG);
				lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueB);
			}
			printQualitySetting.FilterChainRgb = lantavoPrintFilterChainRgb;
		}

		/// <summary>
		/// Scan version of the RGB black point picker: the colour scan chain has no averaging step,
		/// so the three picked channels are always copied as they are.
		/// </summary>
		public static void ApplyColorPickerRgbBlackPoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || scanSetting == null)
			{
				return;
			}
			LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePointsForPicker();
			LantavoScanFilterChainColor lantavoScanFilterChainColor = LantavoNewTools.DeepClone(scanSetting.FilterChainColor);
			lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.IsAdaptive = false;
			lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueR);
			lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueG);
			lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueB);
			scanSetting.FilterChainColor = lantavoScanFilterChainColor;
		}

		/// <summary>
		/// Scan version of the RGB white point picker; like the scan black point, it copies the
		/// three picked channels without averaging.
		/// </summary>
		public static void ApplyColorPickerRgbWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || scanSetting == null)
			{
				return;
			}
			LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePointsForPicker();
			LantavoScanFilterChainColor lantavoScanFilterChainColor = LantavoNewTools.DeepClone(scanSetting.FilterChainColor);
			lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.IsAdaptive = false;
			lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueR);
			lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueG);
			lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueB);
			scanSetting.FilterChainColor = lantavoScanFilterChainColor;
		}

		/// <summary>
		/// Sets a fixed black point in the gray print chain, still read from the RGB histogram
		/// type; all three picked channels are copied without averaging.
		/// </summary>
		public static void ApplyColorPickerGrayBlackPoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || printQualitySetting == null)
			{
				return;
			}
			LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePointsForPicker();
			LantavoPrintFilterChainGray lantavoPrintFilterChainGray = LantavoNewTools.DeepClone(printQualitySetting.FilterChainGray);
			lantavoPrintFilterChainGray.BlackWhitePoint.BlackPoint.IsAdaptive = false;
			lantavoPrintFilterChainGray.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueR);
			lantavoPrintFilterChainGray.BlackWhitePoint.BlackPoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueG);
			lantavoPrintFilterChainGray.BlackWhitePoint.BlackPoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueB);
			printQualitySetting.FilterChainGray = lantavoPrintFilterChainGray;
		}

		/// <summary>
		/// Gray print chain counterpart for the white point, copying all three picked channels into
		/// the gray chain's white point.
		/// </summary>
		public static void ApplyColorPickerGrayWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || printQualitySetting == null)
			{
				return;
			}
			LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePointsForPicker();
			LantavoPrintFilterChainGray lantavoPrintFilterChainGray = LantavoNewTools.DeepClone(printQualitySetting.FilterChainGray);
			lantavoPrintFilterChainGray.BlackWhitePoint.WhitePoint.IsAdaptive = false;
			lantavoPrintFilterChainGray.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueR);
			lantavoPrintFilterChainGray.BlackWhitePoint.WhitePoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueG);
			lantavoPrintFilterChainGray.BlackWhitePoint.WhitePoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueB);
			printQualitySetting.FilterChainGray = lantavoPrintFilterChainGray;
		}

		/// <summary>
		/// Gray (mono) scan chain version of the black point picker, with the same copy-and-replace
		/// pattern.
		/// </summary>
		public static void ApplyColorPickerGrayBlackPoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || scanSetting == null)
			{
				return;
			}
			LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePointsForPicker();
			LantavoScanFilterChainMono lantavoScanFilterChainMono = LantavoNewTools.DeepClone(scanSetting.FilterChainMono);
			lantavoScanFilterChainMono.BlackWhitePoint.BlackPoint.IsAdaptive = false;
			lantavoScanFilterChainMono.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueR);
			lantavoScanFilterChainMono.BlackWhitePoint.BlackPoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueG);
			lantavoScanFilterChainMono.BlackWhitePoint.BlackPoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueB);
			scanSetting.FilterChainMono = lantavoScanFilterChainMono;
		}

		/// <summary>
		/// Gray (mono) scan chain version of the white point picker.
		/// </summary>
		public static void ApplyColorPickerGrayWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || scanSetting == null)
			{
				return;
			}
			LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePointsForPicker();
			LantavoScanFilterChainMono lantavoScanFilterChainMono = LantavoNewTools.DeepClone(scanSetting.FilterChainMono);
			lantavoScanFilterChainMono.BlackWhitePoint.WhitePoint.IsAdaptive = false;
			lantavoScanFilterChainMono.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueR);
			lantavoScanFilterChainMono.BlackWhitePoint.WhitePoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueG);
			lantavoScanFilterChainMono.BlackWhitePoint.WhitePoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueB);
			scanSetting.FilterChainMono = lantavoScanFilterChainMono;
		}

		/// <summary>
		/// Fills in values for the points that are marked adaptive, leaving IsAdaptive set, from a
		/// histogram computed over the whole area. Points that are not adaptive keep their values,
		/// and colour modes other than GrayScale and ColorRgb change nothing.
		/// </summary>
		public static void ApplyAdaptiveBlackWhitePoint(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting, LantavoColorMode colorMode)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || printQualitySetting == null)
			{
				return;
			}
			switch (colorMode)
			{
			case LantavoColorMode.GrayScale:
			{
				LantavoPrintFilterChainGray lantavoPrintFilterChainGray = LantavoNewTools.DeepClone(printQualitySetting.FilterChainGray);
				// Gray chains always request non-colorized points and use only the R channel; the
				// other two channels are set to -1 and not taken from the histogram.
				LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePoints(false, false);
				if (lantavoPrintFilterChainGray.BlackWhitePoint.BlackPoint.IsAdaptive)
				{
					lantavoPrintFilterChainGray.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueR);
					lantavoPrintFilterChainGray.BlackWhitePoint.BlackPoint.Value.Value1 = -1;
					lantavoPrintFilterChainGray.BlackWhitePoint.BlackPoint.Value.Value2 = -1;
				}
				if (lantavoPrintFilterChainGray.BlackWhitePoint.WhitePoint.IsAdaptive)
				{
					lantavoPrintFilterChainGray.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueR);
					lantavoPrintFilterChainGray.BlackWhitePoint.WhitePoint.Value.Value1 = -1;
					lantavoPrintFilterChainGray.BlackWhitePoint.WhitePoint.Value.Value2 = -1;
				}
				printQualitySetting.FilterChainGray = lantavoPrintFilterChainGray;
				break;
			}
			case LantavoColorMode.ColorRgb:
				// RGB chains are updated only when the setting's colour management space is
				// ColorRgb; in Lab or any other space the call leaves the setting unchanged.
				if (printQualitySetting.ColorManagementColorSpace == LantavoColorManagementColorSpace.ColorRgb)
				{
					LantavoPrintFilterChainRgb lantavoPrintFilterChainRgb = LantavoNewTools.DeepClone(printQualitySetting.FilterChainRgb);
					// The colorized flags of the current chain decide how the histogram computes
					// the black and white points.
					LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePoints(lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.IsColorized, lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.IsColorized);
					if (lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.IsAdaptive)
					{
						lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueR);
						lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueG);
						lantavoPrintFilterChainRgb.BlackWhitePoint.BlackPoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueB);
					}
					if (lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.IsAdaptive)
					{
						lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueR);
						lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueG);
						lantavoPrintFilterChainRgb.BlackWhitePoint.WhitePoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueB);
					}
					printQualitySetting.FilterChainRgb = lantavoPrintFilterChainRgb;
				}
				break;
			}
		}

		/// <summary>
		/// Scan counterpart of the adaptive update; unlike the print version, the ColorRgb case
		/// does not depend on a colour management space.
		/// </summary>
		public static void ApplyAdaptiveBlackWhitePoint(LantavoHistogram histogram, LantavoScanSetting scanSetting, LantavoColorMode colorMode)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || scanSetting == null)
			{
				return;
			}
			switch (colorMode)
			{
			case LantavoColorMode.GrayScale:
			{
				LantavoScanFilterChainMono lantavoScanFilterChainMono = LantavoNewTools.DeepClone(scanSetting.FilterChainMono);
				// As in the print gray case, only R comes from the histogram and the other two
				// channels are set to -1.
				LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePoints(false, false);
				if (lantavoScanFilterChainMono.BlackWhitePoint.BlackPoint.IsAdaptive)
				{
					lantavoScanFilterChainMono.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueR);
					lantavoScanFilterChainMono.BlackWhitePoint.BlackPoint.Value.Value1 = -1;
					lantavoScanFilterChainMono.BlackWhitePoint.BlackPoint.Value.Value2 = -1;
				}
				if (lantavoScanFilterChainMono.BlackWhitePoint.WhitePoint.IsAdaptive)
				{
					lantavoScanFilterChainMono.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueR);
					lantavoScanFilterChainMono.BlackWhitePoint.WhitePoint.Value.Value1 = -1;
					lantavoScanFilterChainMono.BlackWhitePoint.WhitePoint.Value.Value2 = -1;
				}
				scanSetting.FilterChainMono = lantavoScanFilterChainMono;
				break;
			}
			case LantavoColorMode.ColorRgb:
			{
				LantavoScanFilterChainColor lantavoScanFilterChainColor = LantavoNewTools.DeepClone(scanSetting.FilterChainColor);
				// The colorized flags of the colour scan chain are passed on to the black and
				// white point calculation.
				LantavoBlackWhitePoint lantavoBlackWhitePoint = lantavoHistogramRgb.CalculateBlackWhitePoints(lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.IsColorized, lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.IsColorized);
				if (lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.IsAdaptive)
				{
					lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueR);
					lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueG);
					lantavoScanFilterChainColor.BlackWhitePoint.BlackPoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.BlackPoint.ValueB);
				}
				if (lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.IsAdaptive)
				{
					lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.Value.Value0 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueR);
					lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.Value.Value1 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueG);
					lantavoScanFilterChainColor.BlackWhitePoint.WhitePoint.Value.Value2 = Convert.ToByte(lantavoBlackWhitePoint.WhitePoint.ValueB);
				}
				scanSetting.FilterChainColor = lantavoScanFilterChainColor;
				break;
			}
			}
		}

		/// <summary>
		/// Appends a grey correction entry set to the median colour of the picked area; earlier
		/// entries are kept, so each pick adds one more entry to the list.
		/// </summary>
		public static void ApplyColorPickerGrayCorrection(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || printQualitySetting == null)
			{
				return;
			}
			LantavoRgbColorValue lantavoRgbColorValue = lantavoHistogramRgb.CalculateMedianColor();
			LantavoPrintFilterChainRgb lantavoPrintFilterChainRgb = LantavoNewTools.DeepClone(printQualitySetting.FilterChainRgb);
			LantavoGreyCorrection greyCorrection = new LantavoGreyCorrection
			{
				Value = 
				{
					Value0 = Convert.ToByte(lantavoRgbColorValue.ValueR),
					Value1 = Convert.ToByte(lantavoRgbColorValue.ValueG),
					Value2 = Convert.ToByte(lantavoRgbColorValue.ValueB)
				}
			};
			lantavoPrintFilterChainRgb.GreyCorrection.GreyCorrections.Add(greyCorrection);
			printQualitySetting.FilterChainRgb = lantavoPrintFilterChainRgb;
		}

		/// <summary>
		/// Scan counterpart: appends the median colour as a grey correction to the colour scan
		/// chain, keeping the existing entries.
		/// </summary>
		public static void ApplyColorPickerGrayCorrection(LantavoHistogram histogram, LantavoScanSetting scanSetting)
		{
			if (!(histogram is LantavoHistogramRgb lantavoHistogramRgb) || scanSetting == null)
			{
				return;
			}
			LantavoRgbColorValue lantavoRgbColorValue = lantavoHistogramRgb.CalculateMedianColor();
			LantavoScanFilterChainColor lantavoScanFilterChainColor = LantavoNewTools.DeepClone(scanSetting.FilterChainColor);
			LantavoGreyCorrection greyCorrection = new LantavoGreyCorrection
			{
				Value = 
				{
					Value0 = Convert.ToByte(lantavoRgbColorValue.ValueR),
					Value1 = Convert.ToByte(lantavoRgbColorValue.ValueG),
					Value2 = Convert.ToByte(lantavoRgbColorValue.ValueB)
				}
			};
			lantavoScanFilterChainColor.GreyCorrection.GreyCorrections.Add(greyCorrection);
			scanSetting.FilterChainColor = lantavoScanFilterChainColor;
		}

		/// <summary>
		/// Appends a Lab colour exchange centred on the median colour of a Lab histogram; an RGB
		/// histogram or a null setting makes it return without changes.
		/// </summary>
		public static void ApplyColorPickerLabColorExchange(LantavoHistogram histogram, LantavoPrintQualitySetting printQualitySetting)
		{
			if (!(histogram is LantavoHistogramLab lantavoHistogramLab) || printQualitySetting == null)
			{
				return;
			}
			LantavoLabColorValue lantavoLabColorValue = lantavoHistogramLab.CalculateMedianColor();
			double radius = lantavoHistogramLab.CalculateRadius();
			LantavoPrintFilterChainLab lantavoPrintFilterChainLab = LantavoNewTools.DeepClone(printQualitySetting.FilterChainLab);
			// L goes through Convert.ToByte and throws OverflowException outside 0 to 255, while A
			// and B are copied unchanged.
			LantavoColorExchange colorExchange = new LantavoColorExchange
			{
				SourceColor = 
				{
					ValueL = Convert.ToByte(lantavoLabColorValue.ValueL),
					ValueA = lantavoLabColorValue.ValueA,
					ValueB = lantavoLabColorValue.ValueB
				}
			};
			// The target starts as a copy of the source, so the new entry maps the colour onto
			// itself until it is edited elsewhere.
			colorExchange.TargetColor.CopyContent(colorExchange.SourceColor);
			// The histogram radius is rounded (midpoint to even) and capped at 100. Example: 37.6
			// gives 38 and 142.3 gives 100.
			colorExchange.ExchangeRadius = Convert.ToInt16(Math.Min(100.0, Math.Round(radius)));
			lantavoPrintFilterChainLab.ColorExchange.ColorExchanges.Add(colorExchange);
			printQualitySetting.FilterChainLab = lantavoPrintFilterChainLab;
		}
	}
}
