/*
 * Holds one ball of a scoresheet: its score, speed, lane, pin mask and whether the score was
 * corrected, each mapped to an XML element of the same name. All numbers start at zero and the
 * flag starts false, so missing elements keep those values.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSScoresheetBall : SNSPackageItem
    {
        [XmlElement("BallScore")]
        public int BallScore { get; set; }

        [XmlElement("BallSpeed")]
        public int BallSpeed { get; set; }

        [XmlElement("IsScoreCorrected")]
        public bool IsScoreCorrected { get; set; }

        [XmlElement("Lane")]
        public int Lane { get; set; }

        [XmlElement("PinMask")]
        public int PinMask { get; set; }

        public SNSScoresheetBall() : base()
        {
            this.BallScore = 0;
            this.BallSpeed = 0;
            this.IsScoreCorrected = false;
            this.Lane = 0;
            this.PinMask = 0;
        }
    }
}
