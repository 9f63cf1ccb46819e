using System;
using System.IO;
using ProtoBuf.Meta;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The save serializer: the protobuf model of the game's data, made from the [ProtoContract] attributes of
	/// the data classes (CookBook, CookBookVersion, GameData and all they hold). Objects met twice (an object in
	/// its group and by its id, a location and its assignment) are written once and read back as one object.
	/// </summary>
	public class DriftwoodIslandSerializer
	{
		private readonly RuntimeTypeModel model;

		public DriftwoodIslandSerializer()
		{
			model = RuntimeTypeModel.Create();
			model.Add(typeof(CookBookVersion), true);
			model.Add(typeof(CookBook), true);
			model.Add(typeof(GameData), true);
		}

		// Resolves the type names written for members of a dynamic type (a slot's owner).
		public event TypeFormatEventHandler DynamicTypeFormatting
		{
			add { model.DynamicTypeFormatting += value; }
			remove { model.DynamicTypeFormatting -= value; }
		}

		public void Serialize(Stream dest, object value)
		{
			model.Serialize(dest, value);
		}

		public object Deserialize(Stream source, object value, Type type)
		{
			return model.Deserialize(source, value, type);
		}

		public object DeepClone(object value)
		{
			return model.DeepClone(value);
		}
	}
}
