/*
 * Defines the data class and the type binder used when reading the older binary achievements file.
 * The class writes and reads a single value under the key "data". The binder only lets through
 * types on a short list, which limits what Deserialize can create.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

using DriftwoodIsland;

///<summary>
///Achievement serializer class.
/// </summary>
[Serializable]
public class AchievementsData : ISerializable
{
	//error flag
	public bool error = false;

	public List<AchievementData> data;

	//standard constructor
	public AchievementsData(List<AchievementData> DATA)
	{
		this.data = DATA;
	}

	//serializable constructor
	public AchievementsData(SerializationInfo info, StreamingContext ctxt)
	{
		try
		{
			// On failure the exception is logged, error is set and data stays null.
			data = (List<AchievementData>)info.GetValue("data", typeof(List<AchievementData>));
		}
		catch (Exception EXCEPTION)
		{
			Debug.LogException(EXCEPTION);
			error = true;
		}
	}

	//IMPLEMENTATION: ISerializable
	public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
	{
		info.AddValue("data", data);
	}
}

public sealed class VersionDeserializationBinder : SerializationBinder 
{		
	public override Type BindToType( string assemblyName, string typeName )
	{ 
		if ( !string.IsNullOrEmpty( assemblyName ) && !string.IsNullOrEmpty( typeName ) ) 
		{
			// The type is first looked up in the running assembly, then in the assembly named in
			// the stream.
			Type type = System.Type.GetType (String.Format ("{0}, {1}", typeName, System.Reflection.Assembly.GetExecutingAssembly().FullName)); 
			if (type == null)
			{
				type = System.Type.GetType (String.Format ("{0}, {1}", typeName, assemblyName));
			}
			// Both a found type and membership in the allowed list are needed; anything else
			// throws, which ends the whole Deserialize call.
			if (type != null && IsAllowedType(type))
			{
				return type;
			}
		} 
		throw new SerializationException("Unexpected type in achievements data: " + typeName);
	} 

	private static bool IsAllowedType(Type type)
	{
		// Primitives and string cover the achievement fields, such as counters and flags.
		return type == typeof(AchievementsData)
			|| type == typeof(AchievementData)
			|| type == typeof(AchievementData[])
			|| type == typeof(List<AchievementData>)
			|| type == typeof(string)
			|| type.IsPrimitive;
	}
}
