/*
 * Pooled speech bubble that pops in, holds, then shrinks away, following a target RectTransform
 * every frame. Open builds a DOTween sequence whose completion calls Close. Close tweens the scale
 * to zero, then notifies the manager and despawns through Remove.
 */
using DG.Tweening;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class SpeechBubble : BasicView
	{
	    [SerializeField] 
		private TextMeshProUGUI contentText;
	    [SerializeField] 
		private Image arrow;

		
		public BubbleManagerView manager;
		private RectTransform thisRT;
		private RectTransform targetRT;
		private Sequence seq;

		public string Text
		{
			set
			{
				contentText.text = value;
			}
		}

	    public RectTransform Target
	    {
		    set
		    {
			    this.targetRT = value;
		    }
	    }

		protected override void Start()
		{
			thisRT = transform as RectTransform;
		}

		public void Open(float DELAY)
		{
		    transform.localScale = Vector3.zero;
		    seq = DOTween.Sequence();
		    seq.AppendInterval(DELAY);
		    // Timeline: hidden for DELAY seconds, a 0.35 s overshooting grow, then a 2 s hold.
		    // With the manager's 0.3 s delay, closing starts 2.65 s after Open.
		    seq.Append(transform.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutBack));
		    seq.AppendInterval(2f);
		    seq.OnComplete(Close);
		}

	    public void Close()
	    {
		    if (seq != null)
		    {
			    seq.Kill();
			    seq = null;
		    }

		    // Kills leftover scale tweens so the shrink does not compete with the grow.
		    transform.DOKill();
		    transform.DOScale(Vector3.zero, 0.30f).SetEase(Ease.InBack).OnComplete(OnClose);
	    }
	    
	    private void OnClose()
	    {
		    if (manager != null)
		    {
				manager.OnBubbleRemove(this);
		    }
		    
		    Remove();
	    }

	    void Update() 
	    {
		   // For a target whose rect.yMin is -50, the bubble sits 47.5 units above the target's
		   // position.
		   thisRT.anchoredPosition = (Vector2) targetRT.position - new Vector2(0, targetRT.rect.yMin * 0.95f);
	    }
	    
	    public void Remove()
	    {
		    if (seq != null)
		    {
			    seq.Kill();
			    seq = null;
		    }

		    transform.DOKill();

		    manager = null;
		    targetRT = null;
		    
		    PoolManager.Pools["views"].Despawn(this.transform);
	    }
	    
	}
}
