/*
 * Holds the facts about one thrown ball: pin mask, frame and ball number, a set of result flags,
 * ball score and the count of consecutive strikes. As a public, non-sealed SNSPackageItem subclass
 * whose name starts with "SNS", it is among the extra types SNSParser gives its serializer, and
 * SNSEventBallThrown carries one as BallData. Each property maps to an XML element of the same
 * name.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSDataBall 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "PinMask")]
        public int PinMask { get; set; }

        [XmlElement(ElementName = "FrameNumber")]
        public int FrameNumber { get; set; }

        [XmlElement(ElementName = "BallNumber")]
        public int BallNumber { get; set; }

        [XmlElement(ElementName = "IsFoul")]
        public bool IsFoul { get; set; }

        [XmlElement(ElementName = "IsStrike")]
        public bool IsStrike { get; set; }

        [XmlElement(ElementName = "IsSpare")]
        public bool IsSpare { get; set; }

        [XmlElement(ElementName = "IsSplit")]
        public bool IsSplit { get; set; }

        [XmlElement(ElementName = "IsSplitConversion")]
        public bool IsSplitConversion { get; set; }

        [XmlElement(ElementName = "IsOpen")]
        public bool IsOpen { get; set; }

        [XmlElement(ElementName = "IsGutter")]
        public bool IsGutter { get; set; }

        [XmlElement(ElementName = "IsRHPWin")]
        public bool IsRHPWin { get; set; }

        [XmlElement(ElementName = "BallScore")]
        public int BallScore { get; set; }

        [XmlElement(ElementName = "ConsecutiveStrikes")]
        public int ConsecutiveStrikes { get; set; }

        [XmlElement(ElementName = "IsUnsequencedBall")]
        public bool IsUnsequencedBall { get; set; }

        [XmlElement(ElementName = "IsWarmUpBall")]
        public bool IsWarmUpBall { get; set; }
        
        /// <summary>
        /// Every value starts at zero or false, so a ball built with no further setup still
        /// serializes with all fifteen elements present at those values.
        /// </summary>
        public SNSDataBall()
     : base()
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
