/*
 * Groups a frame's balls with its frame score. Balls is written as repeated Balls elements with no
 * wrapper element, and it starts empty.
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

        public SNSScoresheetFrame() : base()
        {
            this.Balls = new SNSScoresheetBall[0];
            this.FrameScore = 0;
        }
    }
}
