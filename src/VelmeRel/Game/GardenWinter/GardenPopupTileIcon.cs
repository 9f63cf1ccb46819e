/*
 * A pooled icon that plays a chain's sprite frames forward in a loop, and restarts them whenever
 * the object is enabled again after Init.
 */
using VelmeRel.Game.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace VelmeRel.Game.GardenWinter
{
  public class GardenPopupTileIcon : Poolable
  {
    [SerializeField] private ImageAnimate iconAnimate;

    private bool inited = false;

    /// <summary>
    /// Starts the frames with the source transition's animation. It then follows, from state to
    /// state, the first transition with loopTrigger -1 and a chanceTrigger of at least 1, appending
    /// its frames until a state has no such transition or GetState returns null.
    /// </summary>
    public GardenPopupTileIcon Init(GardenChain chain)
    {
      List<Sprite> sprites = new List<Sprite>();
      sprites.AddRange(chain.sourceTransition.animation);

      GardenState state = chain.GetState(chain.sourceTransition.state);
      while (state != null)
      {
        GardenStateTransition loop = null;
        for (int i = 0, l = state.transitions.Count; i < l; i++)
        {
          GardenStateTransition transition = state.transitions[i];
          if (transition == null || transition.loopTrigger != -1 || transition.chanceTrigger < 1)
          {
            continue;
          }

          loop = state.transitions[i];
          break;
        }

        if (loop == null)
        {
          break;
        }

        sprites.AddRange(loop.animation);
        state = chain.GetState(loop.state);
      }

      iconAnimate.Init(sprites.ToArray());
      inited = true;
      Play();
      return this;
    }

    protected override void OnEnable()
    {
      if (inited)
      {
        Play();
      }
      base.OnEnable();
    }

    protected override void OnDisable()
    {
      iconAnimate.Stop(true);
      base.OnDisable();
    }

    public void Play()
    {
      iconAnimate.Play(ImageAnimate.ImageAnimatePlayDirection.FORWARD, ImageAnimate.ImageAnimatePlayLoop.LOOP, null, 1, 2, 30);
    }

    public override void Destroy()
    {
      inited = false;
      iconAnimate.Destroy();
      base.Destroy();
    }
  }
}
