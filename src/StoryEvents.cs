/*
 * Declares serializable UnityEvent types that carry story objects (an interrupt flag, choice,
 * reader, writer, story, page and hunt reward) to listeners, so they can be wired in the Unity
 * inspector.
 */
using UnityEngine.Events;
using DriftwoodIsland;
using DriftwoodIsland.Data;

[System.Serializable]
public class StoryInteruptEvent : UnityEvent<System.Boolean> {}

[System.Serializable]
public class StoryChoiceEvent : UnityEvent<StoryChoice> {}

[System.Serializable]
public class StoryReaderEvent : UnityEvent<StoryReader> {}

[System.Serializable]
public class StoryWriterEvent : UnityEvent<StoryWriter> {}

[System.Serializable]
public class StoryEvent : UnityEvent<Story> {}

[System.Serializable]
public class StoryPageEvent : UnityEvent<StoryPage> {}

[System.Serializable]
public class HuntRewardEvent : UnityEvent<StoryRewardItem> {}
