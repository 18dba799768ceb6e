/*
 * Adds scan-specific accounting fields to the base entry, all publicly settable with no
 * validation.
 */
using De.Lantavo.Common.Model;

namespace De.DalnoVel {
  public class LantavoScanAccountingDataEntry : LantavoBaseAccountingDataEntry {
    public int PageCount { get; set; }
    public string FileName { get; set; }
    public LantavoMailboxGroup Destination { get; set; }
    public long FileSize { get; set; }
  }
}
