/*
 * Declares a contract for queuing histogram calculations on a job area: a colour picker over a
 * relative rectangle, a Lab variant that also takes a print quality setting, and adaptive black
 * and white points.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.DalnoVel
{
    public interface ILantavoFilterChainManager
    {
        /// <summary>
        /// Each callback receives the histogram together with the job area it belongs to, so one
        /// callback can serve several areas.
        /// </summary>
        void EnqueueColorPickerCalculation(LantavoJobArea jobArea, De.Lantavo.Common.Model.LantavoRelativeRectangle rectangle, Action<De.Lantavo.Common.Model.LantavoHistogram, LantavoJobArea> finishCallback);
        void EnqueueLabColorPickerCalculation(LantavoJobArea jobArea, LantavoPrintQualitySetting printQualitySetting, De.Lantavo.Common.Model.LantavoRelativeRectangle rectangle, Action<De.Lantavo.Common.Model.LantavoHistogram, LantavoJobArea> finishCallback);
        void EnqueueAdaptiveBlackWhitePointCalculation(LantavoJobArea jobArea, Action<De.Lantavo.Common.Model.LantavoHistogram, LantavoJobArea> finishCallback);
    }
}
