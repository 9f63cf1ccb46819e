/*
 * Maps only LocalizationData to key 0, and Serialize and Deserialize then write and read that one
 * type field by field. Reading merges into the instance it is given.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;
using Localizations;

/// <summary>
/// The protobuf model of the localization files: reads and writes LocalizationData (field 1 the revision,
/// 2 the data version, 3 the entries as id/text pairs) without building a runtime model.
/// </summary>
public class LocalizationUpdateSerializer : TypeModel
{
    /// <summary>
    /// The single key this model hands out; Serialize and Deserialize receive it but don't check
    /// it, since only one type can reach them.
    /// </summary>
    private const int KEY = 0;

    protected override int GetKeyImpl(Type key)
    {
        // Every other type gets -1, which protobuf-net treats as a type this model does not
        // handle.
        return key == typeof(LocalizationData) ? KEY : -1;
    }

    protected override void Serialize(int key, object value, ProtoWriter dest)
    {
        LocalizationData data = (LocalizationData)value;

        // The revision is written every time, even when it is zero.
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
        ProtoWriter.WriteInt32(data.Revision, dest);

        // A null version is left out, so reading such data keeps whatever DataVersion the target
        // instance already had.
        if (data.DataVersion != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            ProtoWriter.WriteString(data.DataVersion, dest);
        }

        if (data.Entries != null)
        {
            // Each entry becomes its own repeated field 3. An entry with null text is written with
            // its id only and reads back as null text.
            foreach (var entry in data.Entries)
            {
                ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
                // The token must go back to EndSubItem so the writer can close the sub-message's
                // length prefix.
                SubItemToken token = ProtoWriter.StartSubItem(null, dest);

                ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
                ProtoWriter.WriteInt32(entry.Key, dest);

                if (entry.Value != null)
                {
                    ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
                    ProtoWriter.WriteString(entry.Value, dest);
                }

                ProtoWriter.EndSubItem(token, dest);
            }
        }
    }

    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        // Reads into the given instance when there is one, so entries already in it stay unless an
        // incoming id overwrites them.
        LocalizationData data = value as LocalizationData ?? new LocalizationData();
        if (data.Entries == null)
        {
            data.Entries = new System.Collections.Generic.Dictionary<int, string>();
        }

        int field;
        // ReadFieldHeader returns 0 at the end of the current message, which ends the loop.
        while ((field = source.ReadFieldHeader()) > 0)
        {
            switch (field)
            {
                case 1:
                    data.Revision = source.ReadInt32();
                    break;
                case 2:
                    data.DataVersion = source.ReadString();
                    break;
                case 3:
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    // Missing fields keep these defaults, so an entry without field 1 lands under
                    // id 0.
                    int id = 0;
                    string text = null;
                    int entryField;
                    while ((entryField = source.ReadFieldHeader()) > 0)
                    {
                        switch (entryField)
                        {
                            case 1:
                                id = source.ReadInt32();
                                break;
                            case 2:
                                text = source.ReadString();
                                break;
                            default:
                                source.SkipField();
                                break;
                        }
                    }
                    ProtoReader.EndSubItem(token, source);
                    // A duplicate id overwrites the earlier text; the last one read wins.
                    data.Entries[id] = text;
                    break;
                default:
                    // Unknown fields are skipped, so data with extra fields still reads.
                    source.SkipField();
                    break;
            }
        }
        return data;
    }
}
