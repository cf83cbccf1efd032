// Stand-in for the NGUI plug-in: the widgets, containers and tweens the scripts call. There is no
// renderer: widgets hold their text, sprite, colour and size, and the start reads them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public void ResetAnchors()
	{
	}
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public void ResizeCollider()
	{
	}
}

public class UILabel : UIWidget
{
	[SerializeField]
	private string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}
}

public class UI2DSprite : UIWidget
{
	public Sprite sprite2D;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public OnValidate onValidate;
	[SerializeField]
	private string mValue = "";

	public string value
	{
		get { return mValue; }
		set { mValue = value ?? ""; }
	}
}

/// <summary>
/// Reposition orders the children with onCustomSort, as the table lays them out.
/// </summary>
public class UITable : MonoBehaviour
{
	public Comparison<Transform> onCustomSort;

	public void Reposition()
	{
		var children = transform.children.Where(c => c.gameObject.activeSelf).ToList();
		if (onCustomSort != null)
		{
			children.Sort(onCustomSort);
		}
		for (int i = 0; i < children.Count; i++)
		{
			children[i].SetSiblingIndex(i);
			children[i].localPosition = new Vector3(0, -i * 100, 0);
		}
	}
}

public class UIPanel : MonoBehaviour
{
}

public class UIScrollView : MonoBehaviour
{
}

public class UIDragScrollView : MonoBehaviour
{
}

public class UIButton : MonoBehaviour
{
}

/// <summary>
/// Receives the engine's touches; lastWorldPosition is where the last touch hit the world.
/// </summary>
public class UICamera : MonoBehaviour
{
	public static Vector3 lastWorldPosition;
}

/// <summary>
/// Tweens finish at once: there is no rendering to animate.
/// </summary>
public class UITweener : MonoBehaviour
{
	public void Play(bool playForward = true)
	{
		Apply(playForward ? 1 : 0);
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	protected virtual void Apply(float factor)
	{
	}
}

public class TweenAlpha : UITweener
{
	public float from = 0;
	public float to = 1;

	protected override void Apply(float factor)
	{
		var widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.alpha = Mathf.Lerp(from, to, factor);
		}
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void Apply(float factor)
	{
		var widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.color = factor > 0 ? to : from;
		}
	}
}

public static class NGUIMath
{
	/// <summary>
	/// Places a UI object over a world point. Without a renderer both spaces are the same.
	/// </summary>
	public static void OverlayPosition(Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam)
	{
		if (trans != null)
		{
			trans.position = worldPos;
		}
	}
}

public static class NGUITools
{
	public static void DestroyChildren(Transform t)
	{
		foreach (Transform child in t)
		{
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}
}
