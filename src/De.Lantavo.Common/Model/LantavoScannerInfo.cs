using System.Xml.Serialization;

namespace De.Lantavo.Common.Model
{
    public class LantavoScannerInfo
    {
        public LantavoScannerDescription ScannerDescription { get; set; } = new LantavoScannerDescription();

        public string ResourceDirectory { get; set; }

        public string IccFile { get; set; }

        // set from the registry, not read from the file
        [XmlIgnore]
        public bool Installed { get; set; }
    }
}
