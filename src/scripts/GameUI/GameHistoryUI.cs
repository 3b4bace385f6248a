/// <summary>
/// History UI を管理するクラスです
/// </summary>
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class GameHistoryUI : GNUIGameComponent {

	[SerializeField]
	private GameObject			m_Content;
	[SerializeField]
	private ScrollRect			m_ScrollRect;	
	
	/// <summary>
	/// Starts hidden: Hide runs right after the base Init.
	/// </summary>
	public override void Init()
	{
		base.Init();
		Hide();
	}
	
	public void Open(Dictionary<string, object> data = null) {
		if (data != null && data.ContainsKey("message")) {
			var message = (string)data["message"];
		}
	}

	/// <summary>
	/// Waits one frame, then turns the scroll view off and on and sets normalizedPosition to (1,0),
	/// the right edge horizontally and the bottom vertically.
	/// </summary>
	IEnumerator ResizeItems() {
		yield return null;
		m_ScrollRect.gameObject.SetActive(false);
		m_ScrollRect.gameObject.SetActive(true);
		m_ScrollRect.normalizedPosition = new Vector2(1f, 0f);
	}

	private void Update() {
	}
}
