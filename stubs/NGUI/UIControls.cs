// Replacement for NGUI's interactive widgets (UIWidgetContainer, UIButtonColor, UIButton, UIButtonScale, UIPlaySound, UIToggle, UIInput, UIProgressBar, UISlider, UILocalize): they keep their values and run their EventDelegate lists when changed or clicked.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);

	/// <summary>Whether the control answers clicks: the behaviour is enabled and its collider, if any, too.</summary>
	public virtual bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
		}
	}
}

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick list is running.</summary>
	public static UIButton current;

	public string normalSprite;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try { EventDelegate.Execute(onClick); }
			finally { current = null; }
		}
	}

	public string Describe()
	{
		return isEnabled ? "enabled" : "disabled";
	}
}

public class UIButtonScale : MonoBehaviour
{
}

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1f;
	public float pitch = 1f;

	private void OnClick()
	{
		if (enabled) NGUITools.PlaySound(audioClip, volume, pitch);
	}
}

public class UIToggle : UIWidgetContainer
{
	public static List<UIToggle> list = new List<UIToggle>();

	/// <summary>The toggle whose onChange list is running.</summary>
	public static UIToggle current;

	/// <summary>Toggles sharing a non-zero group are exclusive: turning one on turns the others off.</summary>
	public int group = 0;
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private bool mIsActive = true;
	private bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	private void OnEnable()
	{
		list.Add(this);
	}

	private void OnDisable()
	{
		list.Remove(this);
	}

	private void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	private void OnClick()
	{
		if (enabled) value = !value;
	}

	/// <summary>Sets the state; on a change it turns the group's others off, shows or hides activeSprite and runs onChange.</summary>
	public void Set(bool state)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;

		if (group != 0 && state)
		{
			for (int i = 0; i < list.Count; )
			{
				UIToggle cb = list[i];
				if (cb != this && cb != null && cb.group == group) cb.Set(false);
				if (list.Count != 0 && i < list.Count && list[i] != cb) continue;
				++i;
			}
		}

		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

		if (current == null)
		{
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}

	public string Describe()
	{
		return value ? "on" : "off";
	}
}

public class UIInput : MonoBehaviour
{
	/// <summary>The input whose onChange or onSubmit list is running.</summary>
	public static UIInput current;

	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue;

	/// <summary>The typed text; setting it shows it on the label and runs onChange when it differs.</summary>
	public string value
	{
		get { return mValue ?? string.Empty; }
		set
		{
			if (value == null) value = string.Empty;
			if (mValue == value) return;
			mValue = value;
			if (label != null) label.text = value;
			if (current == null)
			{
				current = this;
				try { EventDelegate.Execute(onChange); }
				finally { current = null; }
			}
		}
	}

	/// <summary>What pressing Enter does: runs onSubmit.</summary>
	public void Submit()
	{
		if (current == null)
		{
			current = this;
			try { EventDelegate.Execute(onSubmit); }
			finally { current = null; }
		}
	}

	private void OnSubmit()
	{
		Submit();
	}

	public string Describe()
	{
		return "\"" + value + "\"";
	}
}

public class UIProgressBar : UIWidgetContainer
{
	/// <summary>The bar whose onChange list is running.</summary>
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	/// <summary>0..1; a change fills the foreground sprite and runs onChange.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			ForceUpdate();
			if (current == null)
			{
				current = this;
				try { EventDelegate.Execute(onChange); }
				finally { current = null; }
			}
		}
	}

	/// <summary>The alpha of the foreground widget.</summary>
	public float alpha
	{
		get { return foregroundWidget != null ? foregroundWidget.alpha : 1f; }
		set { if (foregroundWidget != null) foregroundWidget.alpha = value; }
	}

	private void ForceUpdate()
	{
		UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
		if (sprite != null && sprite.type == UIBasicSprite.Type.Filled) sprite.fillAmount = value;
	}

	public string Describe()
	{
		return value.ToString("0.###");
	}
}

public class UISlider : UIProgressBar
{
}

public class UILocalize : MonoBehaviour
{
	private static readonly List<UILocalize> mLive = new List<UILocalize>();

	public string key;

	private bool mStarted = false;

	/// <summary>Sets the text of the label (or input) on this object.</summary>
	public string value
	{
		set
		{
			if (string.IsNullOrEmpty(value)) return;
			UIInput input = GetComponent<UIInput>();
			if (input != null)
			{
				input.value = value;
				return;
			}
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) lbl.text = value;
		}
	}

	private void OnEnable()
	{
		mLive.Add(this);
		if (mStarted) OnLocalize();
	}

	private void OnDisable()
	{
		mLive.Remove(this);
	}

	private void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	private void OnLocalize()
	{
		if (string.IsNullOrEmpty(key))
		{
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) key = lbl.text;
		}
		if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
	}

	/// <summary>Re-localizes every live UILocalize; called when the language changes.</summary>
	internal static void LocalizeAll()
	{
		UILocalize[] live = mLive.ToArray();
		for (int i = 0; i < live.Length; i++)
			if (live[i] != null && live[i].mStarted) live[i].OnLocalize();
	}
}
