/*
 * Declares a scanner list filled by Initialize from a source directory, with a flag reporting
 * whether that has happened.
 */
using System.Collections.Generic;
using De.Lantavo.Common.Model;

namespace De.DalnoVel
{
    public interface ILantavoScannerListManager
    {
        IEnumerable<LantavoScannerInfo> AvailableScanners
        {
            get;
        }

        bool Initialized
        {
            get;
        }

        void Initialize(string sourceDirectory);
    }
}
