/*
 * Lays out print tasks into rows on a roll: PlacePrintObjects walks the tasks in order and gives
 * each object a Left/Top position. Objects go left to right until the row is full. A row is full
 * when it reaches the element count limit, when the next object would run past the roll width, or
 * when a taller object pushes past the height limit. Consecutive tasks share a row only in
 * NestTogether mode and when CanNestTogether finds their first objects compatible. Callers either
 * use the static PlacePrintObjects or set both input properties and then call DoNest. The row list
 * is built by DoNest and read through NestedPrintTasks, which stays null until DoNest has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.Model;

namespace De.DalnoVel {
  public class LantavoNester {
    private List<LantavoPrintTask> _nestedPrintTasks;

    public LantavoPrintSetting GlobalNestingSetting { get; set; }

    public IEnumerable<LantavoPrintTask> NestedPrintTasks {
      get {
        return _nestedPrintTasks;
      }
    }

    public IEnumerable<LantavoPrintTask> PrintTasksToNest { get; set; }

    [LantavoTraceEntryExit]
    public static IEnumerable<LantavoPrintTask> PlacePrintObjects(IEnumerable<LantavoPrintTask> printTasks, LantavoPrintSetting globalNestSetting) {
      var nester = new LantavoNester {
        PrintTasksToNest = printTasks,
        GlobalNestingSetting = globalNestSetting
      };
      nester.DoNest();
      return nester.NestedPrintTasks;
    }

    /// <summary>
    /// Fails before any placement if either input is missing, then creates a new result list so
    /// that every run starts from an empty set of rows.
    /// </summary>
    public void DoNest() {
      if(GlobalNestingSetting == null) {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} is null.", "GlobalNestingSetting"));
      }

      if(PrintTasksToNest == null) {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} is null.", "PrintTasksToNest"));
      }

      _nestedPrintTasks = new List<LantavoPrintTask>();
      PlacePrintObjects(PrintTasksToNest);
    }

    [LantavoTraceEntryExit]
    private void PlacePrintObjects(IEnumerable<LantavoPrintTask> printTasks) {
      _nestedPrintTasks.Clear();
      // Starts with the global setting. In PerObject mode it is replaced for each task by the
      // setting of that task's first object.
      var nestSetting = GlobalNestingSetting;

      var currentRowPosition = 0.0d;
      var currentColPosition = 0.0d;
      var currentColHeight = 0.0d;

      // Running layout state shared across all tasks: Left of the next object, Top of the current
      // line, and the tallest height seen on that line.
      var currentRow = new LantavoPrintTask();

      foreach(var printTask in printTasks) {
        // For each object in the print task, try adding it to the currentRow
        var i = 0;
        // Roll width and size come from the task's first object and are used for every object in
        // the task.
        var firstObject = printTask.PrintObjects.First();
        var rollWidth = firstObject.RollWidth;
        var objectSize = firstObject.SizeForNesting;
        if(GlobalNestingSetting.NestingMode == LantavoNestMode.PerObject) {
          nestSetting = printTask.PrintObjects.First().PrintSetting;
        }

        var maxElementCount = nestSetting.EffectiveMaximumCount;
        var maxRowHeight = nestSetting.EffectiveMaximumHeight;

        // A task that may not share the current row flushes that row if it is non-empty and
        // restarts all positions at zero.
        if(nestSetting.NestingMode != LantavoNestMode.NestTogether || !CanNestTogether(currentRow, printTask)) {
          // Add the completed row to the result and start a new row...
          if(currentRow != null && currentRow.PrintObjects.Any()) {
            _nestedPrintTasks.Add(currentRow);
            LantavoTracer.TraceDebug("Nesting: Created row with {0} objects", currentRow.PrintObjects.Count);
          }

          currentRow = new LantavoPrintTask();
          currentRowPosition = 0;
          currentColPosition = 0;
          currentColHeight = 0;
        }

        while(i < printTask.PrintObjects.Count()) {
          var printObject = printTask.PrintObjects.ElementAt(i);
          printObject.PrintPosition.Left = currentRowPosition;
          printObject.PrintPosition.Top = currentColPosition;
          LantavoTracer.TraceDebug("Nesting: Placed object at {0}/{1}", currentRowPosition,currentColPosition);

          // Position of next Element is Size (including gap) of current element left
          // -> width is in the middle of the gap, which is to the right of the element
          currentRowPosition += (objectSize.Width + nestSetting.NestingDistance) * printObject.AdditionalScaleFactorX;

          // save current row height
          var hadRowHeight = currentColHeight > 0 && currentColHeight < objectSize.Height;
          // hadRowHeight is set only when an earlier object already gave a nonzero height and this
          // object is taller. So the height limit ends a line only when an object increases the
          // line height.
          currentColHeight = Math.Max(currentColHeight, objectSize.Height);

          // count objects in result
          var resultObjectCount = currentRow.PrintObjects.Count() + 1 + i;

          // Note that the width test adds the object width to a Left that already includes this
          // object and its gap, so it checks room for one more object.
          if(resultObjectCount >= maxElementCount || currentRowPosition + objectSize.Width > rollWidth
              || (currentColPosition + currentColHeight > maxRowHeight && hadRowHeight)) {
            // Current Row is finished. Add the new LantavoPrintTask to the LantavoPrintSettings

            if(nestSetting.SavePaperCut && resultObjectCount < maxElementCount && currentColPosition + currentColHeight + objectSize.Height <= maxRowHeight) {
              // SavePaperCut: At least 1 more can be fitted -> Start a new line and try again
              currentRowPosition = 0;
              // Moves Top down by the line height plus gap, scaled by the Y factor, while staying
              // in the same row. i still advances, so the next object goes on the new line.
              currentColPosition = currentColPosition + (currentColHeight + nestSetting.NestingDistance) * printObject.AdditionalScaleFactorY;
              i++;
            } else {
              // Moves the task's first i + 1 entries into the finished row. The loop then restarts
              // at i = 0 on the remaining objects with a fresh row.
              for(var j = 0; j <= i; j++) {
                var firstElement = printTask.PrintObjects.First();
                currentRow.PrintObjects.Add(firstElement);
              }

              _nestedPrintTasks.Add(currentRow);
              currentRow = new LantavoPrintTask();

              LantavoTracer.TraceDebug("Nesting: Split off {0} objects, {1} objects remaining in current print task", currentRow.PrintObjects.Count, printTask.PrintObjects.Count);

              // Start a new row
              currentRowPosition = 0;
              currentColPosition = 0;
              currentColHeight = 0;

              i = 0;
            }
          } else {
            i++;
          }
        }

        // The PrintObjects that we could not place are still in printTask. Now append them to a new row so that we have a chance to place them at all
        if(printTask.PrintObjects.Any()) {
          // Puts whatever objects remain in the task into the current row, which may be shared
          // with following compatible tasks.
          while(printTask.PrintObjects.Any()) {
            currentRow.PrintObjects.Add(printTask.PrintObjects.First());
          }
        }
      }

      // the not-yet-complete row still contains elements, complete result
      if(currentRow != null && currentRow.PrintObjects.Any()) {
        _nestedPrintTasks.Add(currentRow);
        LantavoTracer.TraceDebug("Nesting: Created row with {0} objects", currentRow.PrintObjects.Count);
      }

      LantavoTracer.TraceInfo("Nesting: Created {0} rows.", _nestedPrintTasks.Count);
    }

    /// <summary>
    /// An empty row accepts any task. Otherwise only the first objects are compared: roll widths
    /// must match within 0.01, and the media, media version, print mode and its version, exit tray,
    /// feeder, folding program, colorant and media size must all be equal.
    /// </summary>
    private bool CanNestTogether(LantavoPrintTask currentRow, LantavoPrintTask printTask) {
      if(currentRow == null || !currentRow.PrintObjects.Any()) {
        return true;
      }

      var currentPrintCell = currentRow.PrintObjects.First();
      var newPrintCell = printTask.PrintObjects.First();

      return
        LantavoNewToolsPortable.AlmostEquals(currentPrintCell.RollWidth, newPrintCell.RollWidth, 0.01) && currentPrintCell.MediaId == newPrintCell.MediaId
        && currentPrintCell.MediaInfoVersionId == newPrintCell.MediaInfoVersionId && currentPrintCell.PrintModeId == newPrintCell.PrintModeId
        && currentPrintCell.PrintModeVersionId == newPrintCell.PrintModeVersionId && currentPrintCell.ExitTray == newPrintCell.ExitTray
        && currentPrintCell.UsedFeederIndex == newPrintCell.UsedFeederIndex && currentPrintCell.RequestedFeederType == newPrintCell.RequestedFeederType
        && currentPrintCell.FoldingProgram == newPrintCell.FoldingProgram && currentPrintCell.MonochromeColorant == newPrintCell.MonochromeColorant
        && currentPrintCell.MediaSizeId == newPrintCell.MediaSizeId;
    }
  }
}
