/*
 * Holds the data for one thrown ball, serialized as XML elements named after each property. The
 * pin mask and scores are plain integers and the flags are independent booleans; nothing here
 * checks that they agree, for example that a ball is not marked both strike and spare.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSDataBall.
    /// </summary>
    public class SNSDataBall : SNSPackageItem
    {
        [XmlElement("PinMask")]
        public int PinMask { get; set; }

        [XmlElement("FrameNumber")]
        public int FrameNumber { get; set; }

        [XmlElement("BallNumber")]
        public int BallNumber { get; set; }

        [XmlElement("IsFoul")]
        public bool IsFoul { get; set; }

        [XmlElement("IsStrike")]
        public bool IsStrike { get; set; }

        [XmlElement("IsSpare")]
        public bool IsSpare { get; set; }

        [XmlElement("IsSplit")]
        public bool IsSplit { get; set; }

        [XmlElement("IsSplitConversion")]
        public bool IsSplitConversion { get; set; }

        [XmlElement("IsOpen")]
        public bool IsOpen { get; set; }

        [XmlElement("IsGutter")]
        public bool IsGutter { get; set; }

        [XmlElement("IsRHPWin")]
        public bool IsRHPWin { get; set; }

        [XmlElement("BallScore")]
        public int BallScore { get; set; }

        [XmlElement("ConsecutiveStrikes")]
        public int ConsecutiveStrikes { get; set; }

        [XmlElement("IsUnsequencedBall")]
        public bool IsUnsequencedBall { get; set; }

        [XmlElement("IsWarmUpBall")]
        public bool IsWarmUpBall { get; set; }

        /// <summary>
        /// Sets the same values the runtime would assign, so a new ball serializes with pin mask 0,
        /// frame and ball number 0 and every flag false.
        /// </summary>
        public SNSDataBall()
        {
            PinMask = 0;
            FrameNumber = 0;
            BallNumber = 0;
            IsFoul = false;
            IsStrike = false;
            IsSpare = false;
            IsSplit = false;
            IsSplitConversion = false;
            IsOpen = false;
            IsGutter = false;
            IsRHPWin = false;
            BallScore = 0;
            ConsecutiveStrikes = 0;
            IsUnsequencedBall = false;
            IsWarmUpBall = false;
        }
    }
}
