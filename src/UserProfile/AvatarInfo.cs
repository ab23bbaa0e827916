using System;
using System.IO;
using System.Xml.Serialization;

namespace UserProfile
{
    /// <summary>
    /// The avatar sent to the server (and shown on the leaderboard) as XML.
    /// </summary>
    [Serializable]
    public class AvatarInfo
    {
        public string SelectedCharacterCode;
        public long[] PurchasableIds;

        public string ToXml()
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(AvatarInfo)).Serialize(writer, this);
            return writer.ToString();
        }

        public static AvatarInfo LoadFromXmlString(string xml)
        {
            return (AvatarInfo)new XmlSerializer(typeof(AvatarInfo)).Deserialize(new StringReader(xml));
        }
    }
}
