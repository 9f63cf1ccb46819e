using System.Collections.Generic;
using ProtoBuf;

namespace Localizations
{
    /// <summary>
    /// The texts of one language by id, with the revision and the data version they belong to
    /// (the content of the localization/lang_CODE files, LZF-compressed protobuf).
    /// </summary>
    [ProtoContract]
    public class LocalizationData
    {
        [ProtoMember(1)]
        public int Revision { get; set; }

        [ProtoMember(2)]
        public string DataVersion { get; set; }

        [ProtoMember(3)]
        public Dictionary<int, string> Entries { get; set; } = new Dictionary<int, string>();
    }
}
