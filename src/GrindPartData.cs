using UnityEngine;

/// <summary>
/// Этот файл содержит структуру, описывающую данные для прогресса игрока в задаче-головоломке "Перебор"
/// </summary>
[System.Serializable]
public class GrindPartData
{
	public int seed;
	public int tier;
	public int numberOfTries;
	public int position;
	public int template;
	public int retryCount;
	public bool isComplete;
	public bool active;
	public bool initiated;
	public System.Collections.Generic.List<int> nodePosition = new System.Collections.Generic.List<int>();
	public System.Collections.Generic.List<int> visited = new System.Collections.Generic.List<int>();

	public GrindPartData() { }

	// Deep clone
	public GrindPartData Clone()
	{
		if (!typeof(GrindPartData).IsSerializable)
		{
			throw new System.ArgumentException("The type must be serializable.", "source");
		}

		// Don't copy a null object, simply return the default for that object
		if (object.ReferenceEquals(this, null)) return null;

		// MemberwiseClone copies the int and bool fields but leaves both lists shared with this
		// instance.
		GrindPartData copy = (GrindPartData)MemberwiseClone();
		// New lists stop edits on the copy from changing the original's node positions and visited
		// entries; a null list stays null.
		copy.nodePosition = nodePosition != null ? new System.Collections.Generic.List<int>(nodePosition) : null;
		copy.visited = visited != null ? new System.Collections.Generic.List<int>(visited) : null;
		return copy;
	}
}
