/*
 * Frame-by-frame scoresheet for one game; DatasheetBuilder fills it, and the ball-thrown and
 * score-correction events embed it.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    /// <summary>
    /// Description of SNSDataScoresheet.
    /// </summary>
    public class SNSDataScoresheet : SNSPackageItem
    {
        /// <summary>
        /// XmlElement on an array writes each frame as its own repeated Frames element with no
        /// wrapper, so the empty default writes none.
        /// </summary>
        [XmlElement("Frames")]
        public SNSScoresheetFrame[] Frames { get; set; }

        [XmlElement("GameNumber")]
        public int GameNumber { get; set; }

        [XmlElement("MaxScore")]
        public int MaxScore { get; set; }

        public SNSDataScoresheet()
        {
            Frames = new SNSScoresheetFrame[0];
            GameNumber = 0;
            MaxScore = 0;
        }
    }
}
