/*
 * Data for one ball of a scoresheet: score, speed, lane, a correction flag and a pin mask, all
 * zero or false until set or read from XML.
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

        /// <summary>
        /// Kept as a plain int; no bits are read here.
        /// </summary>
        [XmlElement("PinMask")]
        public int PinMask { get; set; }

        public SNSScoresheetBall()
        {
            BallScore = 0;
            BallSpeed = 0;
            IsScoreCorrected = false;
            Lane = 0;
            PinMask = 0;
        }
    }
}
