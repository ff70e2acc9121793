/*
 * One scoresheet frame with its balls and frame score; Balls starts as an empty array, not null,
 * so a frame without ball elements can still be iterated.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSScoresheetFrame : SNSPackageItem
    {
        [XmlElement("Balls")]
        public SNSScoresheetBall[] Balls { get; set; }

        [XmlElement("FrameScore")]
        public int FrameScore { get; set; }

        public SNSScoresheetFrame()
        {
            Balls = new SNSScoresheetBall[] { };
            FrameScore = 0;
        }
    }
}
