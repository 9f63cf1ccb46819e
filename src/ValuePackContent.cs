/*
 * A base view component that keeps the last ValuePackData passed to UpdateContent; its other hooks
 * are empty virtual methods for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class ValuePackContent : MonoBehaviour
{
	protected ValuePackData _rawData;
	public ValuePackData RawData => _rawData;

	public RectMask2D mask;
	
	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
	}

	public virtual void UpdateContent(ValuePackData data)
	{
		_rawData = data;
	}

	public virtual void OnDestroy()
	{
	}

	public virtual void StartBuyAnimation(Person person)
	{
	}
}

/// <summary>
/// Keeps the same data again as T, so subclasses can read pack-specific fields.
/// </summary>
public class ValuePackContent<T> : ValuePackContent where T : ValuePackData
{
	protected T _data;
	public T Data => _data;

	public override void UpdateContent(ValuePackData data)
	{
		base.UpdateContent(data);
		// This is null when the data is not a T, while RawData still holds it.
		_data = data as T;
	}
}
