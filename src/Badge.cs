using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// バッジ.
/// </summary>
public class Badge : MonoBehaviour 
{
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake () 
	{
		// Setting Count here hides the badge from the start, whatever the prefab's state.
		Count = 0;
	}

	/// <summary>
	/// Gets or sets the count.
	/// </summary>
	/// <value>The count.</value>
	public int Count 
	{
		set 
		{
			badgeCnt = value;
			// Zero or negative hides the badge and leaves the old text in place. The text is
			// written only while the badge is shown.
			var flag = value > 0;
			
			badgeBase.SetActive (flag);
			
			if (flag) 
			{
				badgeText.text = value.ToString();
			}
		}
		get 
		{
			return badgeCnt;
		}
	}


	public void SetPos(float x, float y) 
	{
		gameObject.GetComponent<RectTransform> ().SetAnchoredPosition (x, y);
	}

	[SerializeField] private GameObject badgeBase;
	[SerializeField] private Text       badgeText;
	private int                         badgeCnt;
}
