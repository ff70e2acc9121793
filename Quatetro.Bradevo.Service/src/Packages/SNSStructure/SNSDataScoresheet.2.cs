/*
 * Holds a game's frames with its game number and maximum score; DatasheetBuilder fills Frames from
 * comma-separated pin and score lists. Because Frames carries XmlElement, each frame is written as
 * its own "Frames" element with no wrapper.
 */
using System.Xml.Serialization;

namespace Quatetro.Bradevo.Service.Packages.SNSStructure
{
    public class SNSDataScoresheet 
        : SNSPackageItem
    {
        [XmlElement(ElementName = "Frames")]
        public SNSScoresheetFrame[] Frames { get; set; }

        [XmlElement(ElementName = "GameNumber")]
        public int GameNumber { get; set; }

        [XmlElement(ElementName = "MaxScore")]
        public int MaxScore { get; set; }
        
        public SNSDataScoresheet()
     : base()
        {
            Frames = new SNSScoresheetFrame[0];
            GameNumber = 0;
            MaxScore = 0;
        }
    }
}
