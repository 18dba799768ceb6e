/*
 * Holds one queued request: a job area, a relative rectangle, and a callback that later receives a
 * histogram together with that job area. The properties cannot be reassigned from outside the
 * class once the constructor has set them.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.DalnoVel {
  public class LantavoFilterChainManagerQueueItem {
    public LantavoJobArea JobArea { get; private set; }
    public LantavoRelativeRectangle Rectangle { get; private set; }
    public Action<LantavoHistogram, LantavoJobArea> FinishCallback { get; private set; }

    /// <summary>
    /// Throws on any null argument, so every constructed item has all three values and
    /// FinishCallback can be invoked without a null check.
    /// </summary>
    public LantavoFilterChainManagerQueueItem(LantavoJobArea jobArea, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback) {
      if(jobArea == null) {
        throw new ArgumentNullException("jobArea");
      }

      if(rectangle == null) {
        throw new ArgumentNullException("rectangle");
      }

      if(finishCallback == null) {
        throw new ArgumentNullException("finishCallback");
      }

      JobArea = jobArea;
      Rectangle = rectangle;
      FinishCallback = finishCallback;
    }
  }
}
