/*
 * A serializable UnityEvent whose listeners receive a MissingInfo argument.
 */
using System;


[Serializable]
public class MissingEvent : UnityEngine.Events.UnityEvent<MissingInfo> { }
